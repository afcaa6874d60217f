// Stand-in for the Signal Studio host framework: the base of every instrument driver the host loads.
using System;
using System.Linq;
using SignalStudio.Models;

namespace SignalStudio
{
    /// <summary>
    /// An instrument driver: connects to an instrument, limits its model's settings and writes the model to it.
    /// </summary>
    public abstract class Instrument : IDisposable, ICloneable
    {
        protected Instrument()
        {
            Ranges = new Ranges();
        }

        protected Instrument(HardwareResource resource)
            : this()
        {
            HardwareResource = resource;
        }

        public int TimeoutInMS { get; set; }

        /// <summary>The log the driver writes to; handed on by the model that uses the driver.</summary>
        public Log Log { get; set; }

        /// <summary>The limits of this instrument's settings.</summary>
        public Ranges Ranges { get; }

        public virtual HardwareResource HardwareResource { get; set; }

        /// <summary>Clips each of the model's double settings that Ranges has limits for.</summary>
        public void ClipValues(InstrumentModel model)
        {
            foreach (var setting in model.SettingList.OfType<DoubleSetting>())
            {
                Ranges.Clip(setting);
            }
        }

        #region Connection

        public abstract void Connect(string address);

        public abstract void Close();

        public abstract bool IsConnected();

        public virtual bool CheckConnection(string name = "", int timeoutInMS = -1)
        {
            return IsConnected();
        }

        public virtual bool IsMatch(InstrumentModel model, Instrument instrument)
        {
            return false;
        }

        public virtual void Reset()
        {
        }

        #endregion

        #region Commands

        public abstract void Send(string command);

        public abstract string Query(string command);

        public abstract string Query(string command, int timeout);

        public abstract string GetErrors();

        public virtual string CheckErrorQueue()
        {
            return string.Empty;
        }

        public virtual void Trig()
        {
        }

        #endregion

        #region Model

        public abstract void InitializeRanges(InstrumentModel model);

        public abstract void Couple(InstrumentModel model, Setting currentSetting);

        public virtual void UpdateModelToInstrument(InstrumentModel model)
        {
        }

        public abstract void CheckWaveformCapability(WaveformProfile waveformProfile);

        public abstract void CheckReferenceLockedStatus(bool externalReferenceEnabled, double externalReferenceFrequency);

        /// <summary>The number of ACP offset pairs the instrument can measure.</summary>
        public virtual int CheckAcpCapability(AcpParameter acpParameter)
        {
            return 0;
        }

        #endregion

        #region ICloneable, IDisposable

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }

    /// <summary>
    /// Identity, options and licences of a connected instrument.
    /// </summary>
    public class HardwareResource
    {
        public HardwareResource()
        {
            ClearData();
        }

        public string Identity { get; set; }

        public string Manufacturer { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareRevision { get; set; }

        public string Options { get; set; }

        /// <summary>The installed licences (extended options).</summary>
        public string ExtOptions { get; set; }

        public bool Connected { get; set; }

        public void ClearData()
        {
            Identity = string.Empty;
            Manufacturer = string.Empty;
            ModelNumber = string.Empty;
            SerialNumber = string.Empty;
            FirmwareRevision = string.Empty;
            Options = string.Empty;
            ExtOptions = string.Empty;
            Connected = false;
        }

        /// <summary>Reads the identity of the connected instrument; a driver's resource type overrides it.</summary>
        public virtual void UpdateConnection(Instrument instrument)
        {
        }
    }

    /// <summary>
    /// A signal analyzer that captures I/Q and measures power.
    /// </summary>
    public interface ISignalAnalyzer
    {
        double Frequency { get; set; }

        double SampleRate { get; set; }

        double TriggerDelay { get; set; }

        SATriggerSource TriggerSource { get; set; }

        int CaptureLength { get; set; }

        bool ExternalReferenceEnabled { get; set; }

        double ExternalReferenceFrequency { get; set; }

        bool AutoRange(double sampleRate, int numberOfSamples);

        bool AdjustRange(double Power, double papr);

        Complex[] Capture(int numberOfSamples);

        object MeasureIQWaveformPower(double sampleRate, double measureTime);

        void CalculateACP(System.Collections.Generic.Dictionary<double, double> offsets, ref double span, ref double rbw, ref double sweepTime,
            ref double refPower, ref System.Collections.Generic.Dictionary<double, double> result, ref double[] traceData);
    }

    /// <summary>
    /// A signal generator that plays waveform files.
    /// </summary>
    public interface ISignalGenerator
    {
        /// <summary>Downloads the waveform file on the PC into the generator under the instrument file name.</summary>
        void Download(string pcFileName, string instrumentFileName);

        bool SelectWaveform(string instrumentFileName);

        string QuerySelectedFileName();
    }

    /// <summary>
    /// The instruments a job uses.
    /// </summary>
    public class Connection
    {
        public ISignalGenerator SignalGenerator { get; set; }

        public ISignalAnalyzer SignalAnalyzer { get; set; }
    }
}
