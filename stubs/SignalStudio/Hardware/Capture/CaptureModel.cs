// Stand-in for the Signal Studio host framework: the base of the models that capture I/Q from a signal analyzer.
using System.Collections.Generic;

namespace SignalStudio.Hardware.Capture
{
    /// <summary>
    /// A capture hardware configuration: its instrument models, connection and capture settings.
    /// </summary>
    public abstract class CaptureModel : ModelBase
    {
        public abstract bool IsConnected { get; }

        public abstract bool IsScpi { get; }

        public abstract string Address { get; set; }

        public abstract double Frequency { get; set; }

        public abstract long CaptureLength { get; set; }

        public abstract double SampleRate { get; set; }

        public abstract SATriggerSource TriggerSource { get; set; }

        public abstract double TriggerDelay { get; set; }

        public abstract int RefPower { get; set; }

        public abstract AutoManual RefPowerMode { get; set; }

        public abstract bool MirrorSpectrumEnabled { get; set; }

        public abstract IEnumerable<InstrumentModel> SubModels();

        public abstract bool Connect(Connection connection = null);

        public abstract void Disconnect(Connection connection = null);

        /// <summary>Puts the model's instruments into the connection (a new one when null) and returns it.</summary>
        public abstract Connection Build(Connection connection);

        public abstract object CreateViewModel();

        /// <summary>Makes the host's instrument model share this model's settings and driver.</summary>
        public abstract void UpdateToModel(InstrumentModel dest);

        public abstract WaveformCapture CreateIQCapture();

        public abstract bool CanSupportPowerServo();
    }
}
