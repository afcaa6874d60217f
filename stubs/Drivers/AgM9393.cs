// Stand-in for the Keysight M9393A IVI-COM driver (Agilent.AgM9393.Interop) and a simulated M9393A module; the
// simulation it shares with the M9391A is PxiSimulation.SimulatedAnalyzer in AgM9391.cs.
using System;
using System.Runtime.InteropServices;
using Ivi.Driver.Interop;
using PxiSimulation;

namespace Agilent.AgM9393.Interop
{
    #region Coclass and interfaces

    [ComImport, Guid("0A693B12-5594-48F1-A442-5635B8CBE3D7"), CoClass(typeof(AgM9393Class))]
    public interface AgM9393 : IAgM9393Ex2
    {
    }

    public interface IAgM9393Ex2 : IIviDriver
    {
        IIviDriverIdentity Identity { get; }
        IIviDriverUtility Utility { get; }
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        bool Initialized { get; }
        void Close();
        void Apply();
        void Arm();
        bool WaitForData(int Timeout);
        void RestoreDefaultProperties();
        IAgM9393System System { get; }
        IAgM9393Modules Modules { get; }
        IAgM9393RF RF { get; }
        AgM9393AcquisitionModeEnum AcquisitionMode { get; set; }
        AgM9393MemoryModeEnum MemoryMode { get; set; }
        IAgM9393IQAcquisition IQAcquisition { get; }
        IAgM9393PowerAcquisition PowerAcquisition { get; }
        IAgM9393SpectrumAcquisition SpectrumAcquisition { get; }
        IAgM9393FFTAcquisition FFTAcquisition { get; }
        IAgM9393Triggers Triggers { get; }
        IAgM9393MultiChannelSync MultiChannelSync { get; }
    }

    public interface IAgM9393System
    {
        string SerialNumber { get; }
        string Options { get; }
        IAgM9393SystemLicensing Licensing { get; }
    }

    public interface IAgM9393SystemLicensing
    {
        string InstalledLicenses { get; }
    }

    public interface IAgM9393Modules
    {
        IAgM9393ModulesReference Reference { get; }
        IAgM9393ModulesDownconverter Downconverter { get; }
    }

    public interface IAgM9393ModulesReference
    {
        bool Locked { get; }
        bool ExternalReferenceEnabled { get; set; }
        double ExternalReferenceFrequency { get; set; }
        bool BackPlaneReferenceEnabled { get; set; }
        void Apply();
    }

    public interface IAgM9393ModulesDownconverter
    {
        IAgM9393ModulesDownconverterRFInput RFInput { get; }
    }

    public interface IAgM9393ModulesDownconverterRFInput
    {
        AgM9393PreamplifierModesEnum PreamplifierMode { get; set; }
    }

    public interface IAgM9393MultiChannelSync
    {
        void InitializeSynchronizationClocks();
    }

    public interface IAgM9393RF
    {
        IAgM9393RFLimits Limits { get; }
        double Frequency { get; set; }
        AgM9393ConversionEnum Conversion { get; set; }
        double Power { get; set; }
        double PeakToAverage { get; set; }
        double IFBandwidth { get; set; }
    }

    public interface IAgM9393RFLimits
    {
        void Frequency(AgM9393ConversionEnum Conversion, ref double Minimum, ref double Maximum);
        void Power(AgM9393PreamplifierModesEnum PreampMode, ref double Minimum, ref double Maximum);
        void IFBandwidth(ref double Minimum, ref double Maximum);
    }

    public interface IAgM9393IQAcquisition
    {
        void ReadIQData(int CaptureID, AgM9393IQUnitsEnum Units, int StartSample, int Samples, ref double[] Data, ref bool Overload);
        AgM9393SampleSizeEnum SampleSize { get; set; }
        int Samples { get; set; }
        double SampleRate { get; set; }
        IAgM9393IQAcquisitionChannelFilter ChannelFilter { get; }
        IAgM9393IQAcquisitionLimits Limits { get; }
    }

    public interface IAgM9393IQAcquisitionChannelFilter
    {
        double Bandwidth { get; set; }
        AgM9393ChannelFilterShapeEnum Shape { get; set; }
    }

    public interface IAgM9393IQAcquisitionLimits
    {
        void SampleRate(ref double Minimum, ref double Maximum);
        void Samples(AgM9393SampleSizeEnum Size, ref int Maximum);
        void OffsetFrequency(ref double Minimum, ref double Maximum);
    }

    public interface IAgM9393PowerAcquisition
    {
        void ReadPower(int CaptureID, AgM9393PowerUnitsEnum Units, ref double Power, ref bool Overload);
        double Bandwidth { get; set; }
        double OffsetFrequency { get; set; }
        IAgM9393PowerAcquisitionLimits Limits { get; }
    }

    public interface IAgM9393PowerAcquisitionLimits
    {
        void Bandwidth(ref double Minimum, ref double Maximum);
        void OffsetFrequency(ref double Minimum, ref double Maximum);
        void Duration(ref double Minimum, ref double Maximum);
    }

    public interface IAgM9393SpectrumAcquisition
    {
        IAgM9393SpectrumAcquisitionLimits Limits { get; }
    }

    public interface IAgM9393SpectrumAcquisitionLimits
    {
        void Span(ref double Minimum, ref double Maximum);
    }

    public interface IAgM9393FFTAcquisition
    {
        void Configure(AgM9393FFTAcquisitionLengthEnum Length, double SampleRate, int AveragingCount, AgM9393FFTWindowShapeEnum WindowShape, double OffsetFrequency);
        void ReadMagnitudeData(int CaptureID, ref double[] Data, ref bool Overload);
        int AveragingCount { get; set; }
        AgM9393FFTAcquisitionLengthEnum Length { get; set; }
        int Samples { get; }
        AgM9393FFTWindowShapeEnum WindowShape { get; set; }
    }

    public interface IAgM9393Triggers
    {
        IAgM9393TriggersAcquisitionTrigger AcquisitionTrigger { get; }
        IAgM9393TriggersExternalTrigger ExternalTrigger { get; }
    }

    public interface IAgM9393TriggersAcquisitionTrigger
    {
        /// <summary>Sets the acquisition trigger at once; holdoff and the magnitude trigger's slope, level and hysteresis included.</summary>
        void Configure(AgM9393AcquisitionTriggerModeEnum Mode, double Delay, double Holdoff, AgM9393TriggerTimeoutModeEnum TimeoutMode,
            int Timeout, AgM9393TriggerSlopeEnum Slope, double Level, double Hysteresis);
        AgM9393AcquisitionTriggerModeEnum Mode { get; set; }
        double Delay { get; set; }
        AgM9393TriggerTimeoutModeEnum TimeoutMode { get; set; }
        int Timeout { get; set; }
    }

    public interface IAgM9393TriggersExternalTrigger
    {
        double Level { get; set; }
        AgM9393TriggerTerminationEnum Termination { get; set; }
        AgM9393TriggerSlopeEnum Slope { get; set; }
        AgM9393TriggerEnum Source { get; set; }
    }

    #endregion

    #region Enums (those the first commit's interop declarations lack)

    public enum AgM9393TriggerEnum
    {
        AgM9393TriggerFrontPanelTrigger1 = 0,
        AgM9393TriggerPXITrigger0 = 1,
        AgM9393TriggerPXITrigger1 = 2,
        AgM9393TriggerPXITrigger2 = 3,
        AgM9393TriggerPXITrigger3 = 4,
        AgM9393TriggerPXITrigger4 = 5,
        AgM9393TriggerPXITrigger5 = 6,
    }

    public enum AgM9393TriggerSlopeEnum
    {
        AgM9393TriggerSlopePositive = 0,
    }

    public enum AgM9393TriggerTerminationEnum
    {
        AgM9393TriggerTermination50Ohm = 0,
    }

    // Numbered as AgM9391TriggerTimeoutModeEnum.
    public enum AgM9393TriggerTimeoutModeEnum
    {
        AgM9393TriggerTimeoutModeWaitInfinite = 0,
        AgM9393TriggerTimeoutModeTimeoutAbort = 1,
    }

    #endregion

    /// <summary>
    /// The simulated M9393A: <c>new AgM9393()</c> creates it. Every sub-interface of the driver is this object.
    /// </summary>
    public class AgM9393Class : AgM9393, IAgM9393System, IAgM9393SystemLicensing, IAgM9393Modules, IAgM9393ModulesReference,
        IAgM9393ModulesDownconverter, IAgM9393ModulesDownconverterRFInput, IAgM9393MultiChannelSync, IAgM9393RF, IAgM9393RFLimits,
        IAgM9393IQAcquisition, IAgM9393IQAcquisitionChannelFilter, IAgM9393IQAcquisitionLimits, IAgM9393PowerAcquisition,
        IAgM9393PowerAcquisitionLimits, IAgM9393SpectrumAcquisition, IAgM9393SpectrumAcquisitionLimits, IAgM9393FFTAcquisition,
        IAgM9393Triggers, IAgM9393TriggersAcquisitionTrigger, IAgM9393TriggersExternalTrigger
    {
        private readonly SimulatedAnalyzer analyzer = new SimulatedAnalyzer("M9393");

        private AgM9393AcquisitionModeEnum acquisitionMode;
        private AgM9393MemoryModeEnum memoryMode;
        private AgM9393ConversionEnum conversion;
        private AgM9393PreamplifierModesEnum preamplifierMode;
        private AgM9393SampleSizeEnum sampleSize;
        private AgM9393ChannelFilterShapeEnum channelFilterShape;
        private AgM9393FFTAcquisitionLengthEnum fftLength;
        private AgM9393FFTWindowShapeEnum fftWindowShape;
        private AgM9393AcquisitionTriggerModeEnum triggerMode;
        private AgM9393TriggerTimeoutModeEnum triggerTimeoutMode;
        private AgM9393TriggerEnum triggerSource;
        private AgM9393TriggerSlopeEnum triggerSlope;
        private AgM9393TriggerTerminationEnum triggerTermination;

        public AgM9393Class()
        {
            analyzer.Session.Resetting += RestoreDefaults;
            RestoreDefaults();
        }

        private void RestoreDefaults()
        {
            analyzer.RestoreDefaults();
            acquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeIQ;
            memoryMode = AgM9393MemoryModeEnum.AgM9393MemoryModeNormal;
            conversion = AgM9393ConversionEnum.AgM9393ConversionAuto;
            preamplifierMode = AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff;
            sampleSize = AgM9393SampleSizeEnum.AgM9393SampleSize64Bits;
            channelFilterShape = AgM9393ChannelFilterShapeEnum.AgM9393ChannelFilterShapeNone;
            fftLength = AgM9393FFTAcquisitionLengthEnum.AgM9393FFTAcquisitionLength_512;
            fftWindowShape = AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeHann;
            triggerMode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeImmediate;
            triggerTimeoutMode = AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeWaitInfinite;
            triggerSource = AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1;
            triggerSlope = AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive;
            triggerTermination = AgM9393TriggerTerminationEnum.AgM9393TriggerTermination50Ohm;
        }

        /// <summary>This object, once the session is checked to be open.</summary>
        private AgM9393Class Open()
        {
            analyzer.Session.Check();
            return this;
        }

        #region IAgM9393Ex2

        IIviDriverIdentity IAgM9393Ex2.Identity => analyzer.Session;
        IIviDriverUtility IAgM9393Ex2.Utility => analyzer.Session;

        /// <summary>
        /// IdQuery and OptionString are ignored in this stub. Under the IVI standard, Initialize
        /// verifies the instrument's identity when IdQuery is true and applies options such as
        /// Simulate from OptionString.
        /// </summary>
        void IAgM9393Ex2.Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            analyzer.Session.Initialize(ResourceName);
            if (Reset)
                analyzer.Session.Reset();
        }

        bool IAgM9393Ex2.Initialized => analyzer.Session.Initialized;
        void IAgM9393Ex2.Close() => analyzer.Close();
        void IAgM9393Ex2.Apply() => analyzer.Apply();
        void IAgM9393Ex2.Arm() => analyzer.Arm();
        bool IAgM9393Ex2.WaitForData(int Timeout) => analyzer.WaitForData();
        void IAgM9393Ex2.RestoreDefaultProperties() => RestoreDefaults();

        IAgM9393System IAgM9393Ex2.System => Open();
        IAgM9393Modules IAgM9393Ex2.Modules => Open();
        IAgM9393RF IAgM9393Ex2.RF => Open();
        IAgM9393IQAcquisition IAgM9393Ex2.IQAcquisition => Open();
        IAgM9393PowerAcquisition IAgM9393Ex2.PowerAcquisition => Open();
        IAgM9393SpectrumAcquisition IAgM9393Ex2.SpectrumAcquisition => Open();
        IAgM9393FFTAcquisition IAgM9393Ex2.FFTAcquisition => Open();
        IAgM9393Triggers IAgM9393Ex2.Triggers => Open();
        IAgM9393MultiChannelSync IAgM9393Ex2.MultiChannelSync => Open();

        AgM9393AcquisitionModeEnum IAgM9393Ex2.AcquisitionMode
        {
            get => acquisitionMode;
            set => acquisitionMode = value;
        }

        AgM9393MemoryModeEnum IAgM9393Ex2.MemoryMode
        {
            get => memoryMode;
            set => memoryMode = value;
        }

        #endregion

        #region System

        string IAgM9393System.SerialNumber => analyzer.Session.SerialNumber;
        string IAgM9393System.Options => analyzer.Session.Options;
        IAgM9393SystemLicensing IAgM9393System.Licensing => this;
        string IAgM9393SystemLicensing.InstalledLicenses => string.Empty;

        #endregion

        #region Modules

        IAgM9393ModulesReference IAgM9393Modules.Reference => this;
        IAgM9393ModulesDownconverter IAgM9393Modules.Downconverter => this;

        bool IAgM9393ModulesReference.Locked => analyzer.Locked;

        bool IAgM9393ModulesReference.ExternalReferenceEnabled
        {
            get => analyzer.ExternalReferenceEnabled;
            set => analyzer.ExternalReferenceEnabled = value;
        }

        double IAgM9393ModulesReference.ExternalReferenceFrequency
        {
            get => analyzer.ExternalReferenceFrequency;
            set => analyzer.ExternalReferenceFrequency = value;
        }

        bool IAgM9393ModulesReference.BackPlaneReferenceEnabled
        {
            get => analyzer.BackPlaneReferenceEnabled;
            set => analyzer.BackPlaneReferenceEnabled = value;
        }

        void IAgM9393ModulesReference.Apply() => analyzer.ApplyReference();

        IAgM9393ModulesDownconverterRFInput IAgM9393ModulesDownconverter.RFInput => this;

        AgM9393PreamplifierModesEnum IAgM9393ModulesDownconverterRFInput.PreamplifierMode
        {
            get => preamplifierMode;
            set => preamplifierMode = value;
        }

        void IAgM9393MultiChannelSync.InitializeSynchronizationClocks() => analyzer.Session.Check();

        #endregion

        #region RF

        IAgM9393RFLimits IAgM9393RF.Limits => this;

        double IAgM9393RF.Frequency
        {
            get => analyzer.Frequency;
            set => analyzer.Frequency = value;
        }

        AgM9393ConversionEnum IAgM9393RF.Conversion
        {
            get => conversion;
            set => conversion = value;
        }

        double IAgM9393RF.Power
        {
            get => analyzer.Power;
            set => analyzer.Power = value;
        }

        double IAgM9393RF.PeakToAverage
        {
            get => analyzer.PeakToAverage;
            set => analyzer.PeakToAverage = value;
        }

        double IAgM9393RF.IFBandwidth
        {
            get => analyzer.IFBandwidth;
            set => analyzer.IFBandwidth = value;
        }

        void IAgM9393RFLimits.Frequency(AgM9393ConversionEnum Conversion, ref double Minimum, ref double Maximum)
        {
            Minimum = analyzer.MinFrequency;
            Maximum = analyzer.MaxFrequency;
        }

        void IAgM9393RFLimits.Power(AgM9393PreamplifierModesEnum PreampMode, ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinPower;
            Maximum = SimulatedAnalyzer.MaxPower;
        }

        void IAgM9393RFLimits.IFBandwidth(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        #endregion

        #region IQ acquisition

        void IAgM9393IQAcquisition.ReadIQData(int CaptureID, AgM9393IQUnitsEnum Units, int StartSample, int Samples, ref double[] Data, ref bool Overload)
        {
            if (Units != AgM9393IQUnitsEnum.AgM9393IQUnitsVolts)
                throw new NotSupportedException("Only I/Q data in volts is simulated.");
            // the M9393A's I/Q reads 3 dB below the M9391A's for the same signal: its callers scale it back by √2
            Data = analyzer.ReadIQData(StartSample, Samples);
            for (int i = 0; i < Data.Length; i++)
                Data[i] /= Math.Sqrt(2);
            Overload = analyzer.Overload;
        }

        AgM9393SampleSizeEnum IAgM9393IQAcquisition.SampleSize
        {
            get => sampleSize;
            set => sampleSize = value;
        }

        int IAgM9393IQAcquisition.Samples
        {
            get => analyzer.Samples;
            set => analyzer.Samples = value;
        }

        double IAgM9393IQAcquisition.SampleRate
        {
            get => analyzer.SampleRate;
            set => analyzer.SampleRate = value;
        }

        IAgM9393IQAcquisitionChannelFilter IAgM9393IQAcquisition.ChannelFilter => this;
        IAgM9393IQAcquisitionLimits IAgM9393IQAcquisition.Limits => this;

        double IAgM9393IQAcquisitionChannelFilter.Bandwidth
        {
            get => analyzer.ChannelFilterBandwidth;
            set => analyzer.ChannelFilterBandwidth = value;
        }

        AgM9393ChannelFilterShapeEnum IAgM9393IQAcquisitionChannelFilter.Shape
        {
            get => channelFilterShape;
            set => channelFilterShape = value;
        }

        void IAgM9393IQAcquisitionLimits.SampleRate(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinSampleRate;
            Maximum = analyzer.MaxSampleRate;
        }

        void IAgM9393IQAcquisitionLimits.Samples(AgM9393SampleSizeEnum Size, ref int Maximum)
        {
            Maximum = SimulatedAnalyzer.MaxSamples(Size == AgM9393SampleSizeEnum.AgM9393SampleSize32Bits ? 32 : 64);
        }

        void IAgM9393IQAcquisitionLimits.OffsetFrequency(ref double Minimum, ref double Maximum)
        {
            Minimum = -analyzer.Bandwidth / 2;
            Maximum = analyzer.Bandwidth / 2;
        }

        #endregion

        #region Power acquisition

        void IAgM9393PowerAcquisition.ReadPower(int CaptureID, AgM9393PowerUnitsEnum Units, ref double Power, ref bool Overload)
        {
            if (Units != AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm)
                throw new NotSupportedException("Only power in dBm is simulated.");
            Power = analyzer.ReadPower();
            Overload = analyzer.Overload;
        }

        double IAgM9393PowerAcquisition.Bandwidth
        {
            get => analyzer.PowerBandwidth;
            set => analyzer.PowerBandwidth = value;
        }

        double IAgM9393PowerAcquisition.OffsetFrequency
        {
            get => analyzer.PowerOffsetFrequency;
            set => analyzer.PowerOffsetFrequency = value;
        }

        IAgM9393PowerAcquisitionLimits IAgM9393PowerAcquisition.Limits => this;

        void IAgM9393PowerAcquisitionLimits.Bandwidth(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        void IAgM9393PowerAcquisitionLimits.OffsetFrequency(ref double Minimum, ref double Maximum)
        {
            Minimum = -analyzer.Bandwidth / 2;
            Maximum = analyzer.Bandwidth / 2;
        }

        void IAgM9393PowerAcquisitionLimits.Duration(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinDuration;
            Maximum = SimulatedAnalyzer.MaxDuration;
        }

        #endregion

        #region Spectrum and FFT acquisition

        IAgM9393SpectrumAcquisitionLimits IAgM9393SpectrumAcquisition.Limits => this;

        void IAgM9393SpectrumAcquisitionLimits.Span(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        void IAgM9393FFTAcquisition.Configure(AgM9393FFTAcquisitionLengthEnum Length, double SampleRate, int AveragingCount,
            AgM9393FFTWindowShapeEnum WindowShape, double OffsetFrequency)
        {
            fftLength = Length;
            analyzer.FftSampleRate = SampleRate;
            analyzer.AveragingCount = AveragingCount;
            fftWindowShape = WindowShape;
            analyzer.FftOffsetFrequency = OffsetFrequency;
        }

        void IAgM9393FFTAcquisition.ReadMagnitudeData(int CaptureID, ref double[] Data, ref bool Overload)
        {
            // AgM9393FFTWindowShapeEnum is numbered as SimulatedAnalyzer.FftWindow (HDRFlatTop is not simulated).
            Data = analyzer.ReadMagnitudeData((int)fftLength, (SimulatedAnalyzer.FftWindow)(int)fftWindowShape);
            Overload = analyzer.Overload;
        }

        int IAgM9393FFTAcquisition.AveragingCount
        {
            get => analyzer.AveragingCount;
            set => analyzer.AveragingCount = value;
        }

        AgM9393FFTAcquisitionLengthEnum IAgM9393FFTAcquisition.Length
        {
            get => fftLength;
            set => fftLength = value;
        }

        int IAgM9393FFTAcquisition.Samples => (int)fftLength;

        AgM9393FFTWindowShapeEnum IAgM9393FFTAcquisition.WindowShape
        {
            get => fftWindowShape;
            set => fftWindowShape = value;
        }

        #endregion

        #region Triggers

        IAgM9393TriggersAcquisitionTrigger IAgM9393Triggers.AcquisitionTrigger => this;
        IAgM9393TriggersExternalTrigger IAgM9393Triggers.ExternalTrigger => this;

        void IAgM9393TriggersAcquisitionTrigger.Configure(AgM9393AcquisitionTriggerModeEnum Mode, double Delay, double Holdoff,
            AgM9393TriggerTimeoutModeEnum TimeoutMode, int Timeout, AgM9393TriggerSlopeEnum Slope, double Level, double Hysteresis)
        {
            // Holdoff and the magnitude trigger do not change an acquisition of the test signal.
            triggerMode = Mode;
            analyzer.TriggerDelay = Delay;
            triggerTimeoutMode = TimeoutMode;
            analyzer.TriggerTimeout = Timeout;
        }

        AgM9393AcquisitionTriggerModeEnum IAgM9393TriggersAcquisitionTrigger.Mode
        {
            get => triggerMode;
            set => triggerMode = value;
        }

        double IAgM9393TriggersAcquisitionTrigger.Delay
        {
            get => analyzer.TriggerDelay;
            set => analyzer.TriggerDelay = value;
        }

        AgM9393TriggerTimeoutModeEnum IAgM9393TriggersAcquisitionTrigger.TimeoutMode
        {
            get => triggerTimeoutMode;
            set => triggerTimeoutMode = value;
        }

        int IAgM9393TriggersAcquisitionTrigger.Timeout
        {
            get => analyzer.TriggerTimeout;
            set => analyzer.TriggerTimeout = value;
        }

        double IAgM9393TriggersExternalTrigger.Level
        {
            get => analyzer.TriggerLevel;
            set => analyzer.TriggerLevel = value;
        }

        AgM9393TriggerTerminationEnum IAgM9393TriggersExternalTrigger.Termination
        {
            get => triggerTermination;
            set => triggerTermination = value;
        }

        AgM9393TriggerSlopeEnum IAgM9393TriggersExternalTrigger.Slope
        {
            get => triggerSlope;
            set => triggerSlope = value;
        }

        AgM9393TriggerEnum IAgM9393TriggersExternalTrigger.Source
        {
            get => triggerSource;
            set => triggerSource = value;
        }

        #endregion
    }
}
