// Stand-in for the Signal Studio host framework: the base of the models that play waveforms on a signal generator.
using System.Collections.Generic;
using SignalStudio.Engine;

namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// A playback hardware configuration: its instrument models, connection, download and play.
    /// </summary>
    public abstract class PlaybackModel : ModelBase
    {
        #region Model

        public abstract bool IsConnected { get; }

        public abstract bool IsScpi { get; }

        public abstract string Address { get; }

        public abstract double Frequency { get; set; }

        public abstract double Amplitude { get; set; }

        public abstract double SampleClock { get; set; }

        public abstract bool RFOutputEnabled { get; set; }

        public abstract bool ArbEnabled { get; set; }

        public virtual bool BurstShappingMasking { get; set; }

        /// <summary>The duty cycle of the PA enable signal (0 to 1).</summary>
        public virtual double PAEnableSignalDutyCycle { get; set; }

        public bool MirrorSpectrumEnabled { get; set; }

        public abstract DoubleSetting GetFrequencySetting();

        public abstract IEnumerable<InstrumentModel> SubModels();

        public abstract object CreateViewModel();

        /// <summary>Makes the host's instrument model share this model's settings and driver.</summary>
        public abstract void UpdateToModel(InstrumentModel dest);

        public abstract string GetExtOptions();

        public abstract bool CanSupportPowerServo();

        public abstract bool CanSupportAmplitude();

        public abstract bool CanSupportPowerSweep();

        public abstract bool CanSupportBurstShapeMasking();

        public abstract bool CanSupportEnvelopeTracking();

        #endregion

        #region Hardware

        /// <summary>Puts the model's generator into the connection (a new one when null) and returns it.</summary>
        public abstract Connection Build(Connection connection);

        public abstract bool Connect(Connection connection = null);

        /// <summary>Closes the driver of each instrument model.</summary>
        public virtual void Disconnect(Connection connection = null)
        {
            foreach (var model in SubModels())
            {
                model.Driver.Close();
                model.IsConnected = false;
            }
        }

        /// <summary>
        /// Makes the models agree with their drivers after a connect: whether each is connected, and its identity.
        /// </summary>
        public void UpdateLocalSettings()
        {
            foreach (var model in SubModels())
            {
                model.IsConnected = model.Driver.IsConnected();
                if (model.IsConnected)
                {
                    model.Identity = model.Driver.HardwareResource.Identity;
                }
            }
        }

        public abstract void Prepare(Connection connection);

        public abstract void UpdateModelToInstrument(Connection connection);

        public abstract bool Play(Connection connection, double rms);

        public abstract void SetupForEt();

        public abstract void Trig();

        public abstract IQDownloader CreateDownloader();

        /// <summary>Downloads the instrument file on the PC to the generator and selects it.</summary>
        public virtual bool Download(string pcFileName, string instrumentFileName)
        {
            var generator = Build(null).SignalGenerator;
            generator.Download(pcFileName, instrumentFileName);
            generator.SelectWaveform(instrumentFileName);
            return true;
        }

        /// <summary>Exports the samples, at the sample clock, to an instrument file and downloads it under the name.</summary>
        public virtual bool Download(Complex[] iqWaveform, string iqVariableName)
        {
            var waveform = new Waveform(iqVariableName, iqWaveform, SampleClock);
            waveform.UpdateExportService(Get<ExportServiceBase>());
            return Download(waveform.ExportToTempFile(iqVariableName), iqVariableName);
        }

        public virtual void SelectWaveform(Connection connection, string waveformName)
        {
            (connection ?? Build(null)).SignalGenerator.SelectWaveform(waveformName);
        }

        #endregion
    }
}
