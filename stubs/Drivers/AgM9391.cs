// Stand-in for the Keysight M9391A IVI-COM driver (Agilent.AgM9391.Interop) and a simulated M9391A module; it also
// holds the simulation that the M9391A and the M9393A share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ivi.Driver.Interop;
using PxiSimulation;

namespace Agilent.AgM9391.Interop
{
    #region Coclass and base interfaces

    /// <summary>
    /// Imitates the M9391A IVI-COM driver with one in-process object. The ComImport/CoClass pair
    /// lets new AgM9391() create AgM9391Class, whose sub-interface getters return that same object;
    /// the top-level ones first check that the session is open. The class keeps the driver's
    /// enumerated settings in its own fields and passes numeric settings, limits and reads to a
    /// SimulatedAnalyzer, which the M9393A stub also uses. Defaults are restored on construction
    /// and whenever the session raises Resetting. Apply clips out-of-range values to the installed
    /// frequency and bandwidth options and records an error, Arm marks an acquisition, and reads of
    /// the test signal throw a COMException unless Arm was called after the last Apply, Abort or
    /// Close.
    /// </summary>
    [ComImport, Guid("80AD1998-D173-4DD7-A138-27E913A072A9"), CoClass(typeof(AgM9391Class))]
    public interface AgM9391 : IAgM9391Ex2
    {
    }

    public interface IAgM9391
    {
    }

    public interface IAgM9391Ex
    {
    }

    #endregion

    #region Enums

    // Numbered as the members of the same name in the M9393A driver's enums.

    public enum AgM9391AcquisitionModeEnum
    {
        AgM9391AcquisitionModeIQ = 0,
        AgM9391AcquisitionModePower = 2,
        AgM9391AcquisitionModeFFT = 3,
    }

    public enum AgM9391AcquisitionTriggerModeEnum
    {
        AgM9391AcquisitionTriggerModeImmediate = 0,
        AgM9391AcquisitionTriggerModeExternal = 1,
    }

    public enum AgM9391ChannelFilterShapeEnum
    {
        AgM9391ChannelFilterShapeNone = 0,
        AgM9391ChannelFilterShapeRectangular = 1,
    }

    public enum AgM9391ConversionEnum
    {
        AgM9391ConversionAuto = 3,
    }

    public enum AgM9391FFTAcquisitionLengthEnum
    {
        AgM9391FFTAcquisitionLength_512 = 512,
    }

    public enum AgM9391FFTWindowShapeEnum
    {
        AgM9391FFTWindowShapeUniform = 0,
        AgM9391FFTWindowShapeHann = 1,
        AgM9391FFTWindowShapeFlatTop = 2,
        AgM9391FFTWindowShapeGaussian = 4,
    }

    public enum AgM9391IQUnitsEnum
    {
        AgM9391IQUnitsVolts = 2,
    }

    public enum AgM9391MemoryModeEnum
    {
        AgM9391MemoryModeNormal = 0,
        AgM9391MemoryModeLargeAcquisition = 1,
    }

    public enum AgM9391PowerUnitsEnum
    {
        AgM9391PowerUnitsdBm = 1,
    }

    public enum AgM9391PreamplifierModesEnum
    {
        AgM9391PreamplifierModesOff = 2,
    }

    public enum AgM9391SampleSizeEnum
    {
        AgM9391SampleSize64Bits = 1,
    }

    public enum AgM9391TriggerEnum
    {
        AgM9391TriggerFrontPanelTrigger1 = 0,
        AgM9391TriggerPXITrigger0 = 1,
        AgM9391TriggerPXITrigger1 = 2,
        AgM9391TriggerPXITrigger2 = 3,
        AgM9391TriggerPXITrigger3 = 4,
        AgM9391TriggerPXITrigger4 = 5,
        AgM9391TriggerPXITrigger5 = 6,
    }

    public enum AgM9391TriggerSlopeEnum
    {
        AgM9391TriggerSlopePositive = 0,
    }

    public enum AgM9391TriggerTerminationEnum
    {
        AgM9391TriggerTermination50Ohm = 0,
    }

    #endregion

    /// <summary>
    /// The simulated M9391A: <c>new AgM9391()</c> creates it. Every sub-interface of the driver is this object.
    /// </summary>
    public class AgM9391Class : AgM9391, IAgM9391System, IAgM9391SystemLicensing, IAgM9391Modules, IAgM9391ModulesReference,
        IAgM9391ModulesDownconverter, IAgM9391RF, IAgM9391RFLimits, IAgM9391IQAcquisition, IAgM9391IQAcquisitionChannelFilter,
        IAgM9391IQAcquisitionLimits, IAgM9391PowerAcquisition, IAgM9391PowerAcquisitionLimits, IAgM9391SpectrumAcquisition,
        IAgM9391SpectrumAcquisitionLimits, IAgM9391ExFFTAcquisition, IAgM9391Triggers, IAgM9391TriggersAcquisitionTrigger,
        IAgM9391TriggersExternalTrigger, IAgM9391ExMultiChannelSync
    {
        private readonly SimulatedAnalyzer analyzer = new SimulatedAnalyzer("M9391");

        private AgM9391AcquisitionModeEnum acquisitionMode;
        private AgM9391MemoryModeEnum memoryMode;
        private AgM9391ConversionEnum conversion;
        private AgM9391PreamplifierModesEnum preamplifierMode;
        private AgM9391SampleSizeEnum sampleSize;
        private AgM9391ChannelFilterShapeEnum channelFilterShape;
        private AgM9391FFTAcquisitionLengthEnum fftLength;
        private AgM9391FFTWindowShapeEnum fftWindowShape;
        private AgM9391AcquisitionTriggerModeEnum triggerMode;
        private AgM9391TriggerTimeoutModeEnum triggerTimeoutMode;
        private AgM9391TriggerEnum triggerSource;
        private AgM9391TriggerSlopeEnum triggerSlope;
        private AgM9391TriggerTerminationEnum triggerTermination;

        public AgM9391Class()
        {
            analyzer.Session.Resetting += RestoreDefaults;
            RestoreDefaults();
        }

        private void RestoreDefaults()
        {
            analyzer.RestoreDefaults();
            acquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeIQ;
            memoryMode = AgM9391MemoryModeEnum.AgM9391MemoryModeNormal;
            conversion = AgM9391ConversionEnum.AgM9391ConversionAuto;
            preamplifierMode = AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff;
            sampleSize = AgM9391SampleSizeEnum.AgM9391SampleSize64Bits;
            channelFilterShape = AgM9391ChannelFilterShapeEnum.AgM9391ChannelFilterShapeNone;
            fftLength = AgM9391FFTAcquisitionLengthEnum.AgM9391FFTAcquisitionLength_512;
            fftWindowShape = AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeHann;
            triggerMode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeImmediate;
            triggerTimeoutMode = AgM9391TriggerTimeoutModeEnum.AgM9391TriggerTimeoutModeWaitInfinite;
            triggerSource = AgM9391TriggerEnum.AgM9391TriggerFrontPanelTrigger1;
            triggerSlope = AgM9391TriggerSlopeEnum.AgM9391TriggerSlopePositive;
            triggerTermination = AgM9391TriggerTerminationEnum.AgM9391TriggerTermination50Ohm;
        }

        /// <summary>This object, once the session is checked to be open.</summary>
        private AgM9391Class Open()
        {
            analyzer.Session.Check();
            return this;
        }

        #region IAgM9391Ex2

        IIviDriverIdentity IAgM9391Ex2.Identity => analyzer.Session;
        IIviDriverUtility IAgM9391Ex2.Utility => analyzer.Session;

        /// <summary>
        /// IdQuery and OptionString are ignored in this stub, whereas the IVI-COM driver uses
        /// IdQuery to decide whether to check the instrument's identity and reads OptionString for
        /// initialization options such as simulation.
        /// </summary>
        void IAgM9391Ex2.Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            analyzer.Session.Initialize(ResourceName);
            if (Reset)
                analyzer.Session.Reset();
        }

        bool IAgM9391Ex2.Initialized => analyzer.Session.Initialized;
        void IAgM9391Ex2.Close() => analyzer.Close();
        void IAgM9391Ex2.Apply() => analyzer.Apply();
        void IAgM9391Ex2.Abort() => analyzer.Abort();
        void IAgM9391Ex2.Arm() => analyzer.Arm();
        /// <summary>
        /// Timeout is ignored in this stub, which returns at once whether an acquisition is armed,
        /// whereas the driver waits up to Timeout for the acquisition's data.
        /// </summary>
        bool IAgM9391Ex2.WaitForData(int Timeout) => analyzer.WaitForData();
        void IAgM9391Ex2.RestoreDefaultProperties() => RestoreDefaults();

        IAgM9391System IAgM9391Ex2.System => Open();
        IAgM9391Modules IAgM9391Ex2.Modules => Open();
        IAgM9391RF IAgM9391Ex2.RF => Open();
        IAgM9391IQAcquisition IAgM9391Ex2.IQAcquisition => Open();
        IAgM9391PowerAcquisition IAgM9391Ex2.PowerAcquisition => Open();
        IAgM9391SpectrumAcquisition IAgM9391Ex2.SpectrumAcquisition => Open();
        IAgM9391Triggers IAgM9391Ex2.Triggers => Open();
        IAgM9391ExFFTAcquisition IAgM9391Ex2.FFTAcquisition => Open();
        IAgM9391ExMultiChannelSync IAgM9391Ex2.MultiChannelSync => Open();

        AgM9391AcquisitionModeEnum IAgM9391Ex2.AcquisitionMode
        {
            get => acquisitionMode;
            set => acquisitionMode = value;
        }

        AgM9391MemoryModeEnum IAgM9391Ex2.MemoryMode
        {
            get => memoryMode;
            set => memoryMode = value;
        }

        #endregion

        #region System

        string IAgM9391System.SerialNumber => analyzer.Session.SerialNumber;
        string IAgM9391System.Options => analyzer.Session.Options;
        IAgM9391SystemLicensing IAgM9391System.Licensing => this;
        string IAgM9391SystemLicensing.InstalledLicenses => string.Empty;

        #endregion

        #region Modules

        IAgM9391ModulesReference IAgM9391Modules.Reference => this;
        IAgM9391ModulesDownconverter IAgM9391Modules.Downconverter => this;

        bool IAgM9391ModulesReference.Locked => analyzer.Locked;

        bool IAgM9391ModulesReference.ExternalReferenceEnabled
        {
            get => analyzer.ExternalReferenceEnabled;
            set => analyzer.ExternalReferenceEnabled = value;
        }

        double IAgM9391ModulesReference.ExternalReferenceFrequency
        {
            get => analyzer.ExternalReferenceFrequency;
            set => analyzer.ExternalReferenceFrequency = value;
        }

        bool IAgM9391ModulesReference.BackPlaneReferenceEnabled
        {
            get => analyzer.BackPlaneReferenceEnabled;
            set => analyzer.BackPlaneReferenceEnabled = value;
        }

        AgM9391PreamplifierModesEnum IAgM9391ModulesDownconverter.PreamplifierMode
        {
            get => preamplifierMode;
            set => preamplifierMode = value;
        }

        void IAgM9391ExMultiChannelSync.InitializeSynchronizationClocks() => analyzer.Session.Check();

        #endregion

        #region RF

        IAgM9391RFLimits IAgM9391RF.Limits => this;

        double IAgM9391RF.Frequency
        {
            get => analyzer.Frequency;
            set => analyzer.Frequency = value;
        }

        AgM9391ConversionEnum IAgM9391RF.Conversion
        {
            get => conversion;
            set => conversion = value;
        }

        double IAgM9391RF.Power
        {
            get => analyzer.Power;
            set => analyzer.Power = value;
        }

        double IAgM9391RF.PeakToAverage
        {
            get => analyzer.PeakToAverage;
            set => analyzer.PeakToAverage = value;
        }

        double IAgM9391RF.IFBandwidth
        {
            get => analyzer.IFBandwidth;
            set => analyzer.IFBandwidth = value;
        }

        void IAgM9391RFLimits.Frequency(AgM9391ConversionEnum Conversion, ref double Minimum, ref double Maximum)
        {
            Minimum = analyzer.MinFrequency;
            Maximum = analyzer.MaxFrequency;
        }

        void IAgM9391RFLimits.Power(AgM9391PreamplifierModesEnum PreampMode, ref double Mininum, ref double Maximum)
        {
            Mininum = SimulatedAnalyzer.MinPower;
            Maximum = SimulatedAnalyzer.MaxPower;
        }

        void IAgM9391RFLimits.IFBandwidth(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        #endregion

        #region IQ acquisition

        void IAgM9391IQAcquisition.ReadIQData(int CaptureID, AgM9391IQUnitsEnum Units, int StartSample, int Samples, ref double[] Data, ref bool Overload)
        {
            Data = analyzer.ReadIQData(StartSample, Samples);
            Overload = analyzer.Overload;
        }

        AgM9391SampleSizeEnum IAgM9391IQAcquisition.SampleSize
        {
            get => sampleSize;
            set => sampleSize = value;
        }

        int IAgM9391IQAcquisition.Samples
        {
            get => analyzer.Samples;
            set => analyzer.Samples = value;
        }

        double IAgM9391IQAcquisition.SampleRate
        {
            get => analyzer.SampleRate;
            set => analyzer.SampleRate = value;
        }

        IAgM9391IQAcquisitionChannelFilter IAgM9391IQAcquisition.ChannelFilter => this;
        IAgM9391IQAcquisitionLimits IAgM9391IQAcquisition.Limits => this;

        double IAgM9391IQAcquisitionChannelFilter.Bandwidth
        {
            get => analyzer.ChannelFilterBandwidth;
            set => analyzer.ChannelFilterBandwidth = value;
        }

        AgM9391ChannelFilterShapeEnum IAgM9391IQAcquisitionChannelFilter.Shape
        {
            get => channelFilterShape;
            set => channelFilterShape = value;
        }

        void IAgM9391IQAcquisitionLimits.SampleRate(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinSampleRate;
            Maximum = analyzer.MaxSampleRate;
        }

        void IAgM9391IQAcquisitionLimits.Samples(AgM9391SampleSizeEnum Size, ref int Maximum)
        {
            Maximum = SimulatedAnalyzer.MaxSamples(64);
        }

        void IAgM9391IQAcquisitionLimits.OffsetFrequency(ref double Minimum, ref double Maximum)
        {
            Minimum = -analyzer.Bandwidth / 2;
            Maximum = analyzer.Bandwidth / 2;
        }

        #endregion

        #region Power acquisition

        void IAgM9391PowerAcquisition.ReadPower(int CaptureID, AgM9391PowerUnitsEnum Units, ref double Power, ref bool Overload)
        {
            Power = analyzer.ReadPower();
            Overload = analyzer.Overload;
        }

        double IAgM9391PowerAcquisition.Bandwidth
        {
            get => analyzer.PowerBandwidth;
            set => analyzer.PowerBandwidth = value;
        }

        double IAgM9391PowerAcquisition.OffsetFrequency
        {
            get => analyzer.PowerOffsetFrequency;
            set => analyzer.PowerOffsetFrequency = value;
        }

        IAgM9391PowerAcquisitionLimits IAgM9391PowerAcquisition.Limits => this;

        void IAgM9391PowerAcquisitionLimits.Bandwidth(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        void IAgM9391PowerAcquisitionLimits.OffsetFrequency(ref double Minimum, ref double Maximum)
        {
            Minimum = -analyzer.Bandwidth / 2;
            Maximum = analyzer.Bandwidth / 2;
        }

        void IAgM9391PowerAcquisitionLimits.Duration(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinDuration;
            Maximum = SimulatedAnalyzer.MaxDuration;
        }

        #endregion

        #region Spectrum and FFT acquisition

        IAgM9391SpectrumAcquisitionLimits IAgM9391SpectrumAcquisition.Limits => this;

        void IAgM9391SpectrumAcquisitionLimits.Span(ref double Minimum, ref double Maximum)
        {
            Minimum = SimulatedAnalyzer.MinBandwidth;
            Maximum = analyzer.Bandwidth;
        }

        void IAgM9391ExFFTAcquisition.Configure(AgM9391FFTAcquisitionLengthEnum Length, double SampleRate, int AveragingCount,
            AgM9391FFTWindowShapeEnum WindowShape, double OffsetFrequency)
        {
            fftLength = Length;
            analyzer.FftSampleRate = SampleRate;
            analyzer.AveragingCount = AveragingCount;
            fftWindowShape = WindowShape;
            analyzer.FftOffsetFrequency = OffsetFrequency;
        }

        void IAgM9391ExFFTAcquisition.ReadMagnitudeData(int CaptureID, ref double[] Data, ref bool Overload)
        {
            // The window enums of both drivers are numbered as SimulatedAnalyzer.FftWindow.
            Data = analyzer.ReadMagnitudeData((int)fftLength, (SimulatedAnalyzer.FftWindow)(int)fftWindowShape);
            Overload = analyzer.Overload;
        }

        int IAgM9391ExFFTAcquisition.AveragingCount
        {
            get => analyzer.AveragingCount;
            set => analyzer.AveragingCount = value;
        }

        AgM9391FFTAcquisitionLengthEnum IAgM9391ExFFTAcquisition.Length
        {
            get => fftLength;
            set => fftLength = value;
        }

        int IAgM9391ExFFTAcquisition.Samples => (int)fftLength;

        AgM9391FFTWindowShapeEnum IAgM9391ExFFTAcquisition.WindowShape
        {
            get => fftWindowShape;
            set => fftWindowShape = value;
        }

        #endregion

        #region Triggers

        IAgM9391TriggersAcquisitionTrigger IAgM9391Triggers.AcquisitionTrigger => this;
        IAgM9391TriggersExternalTrigger IAgM9391Triggers.ExternalTrigger => this;

        AgM9391AcquisitionTriggerModeEnum IAgM9391TriggersAcquisitionTrigger.Mode
        {
            get => triggerMode;
            set => triggerMode = value;
        }

        double IAgM9391TriggersAcquisitionTrigger.Delay
        {
            get => analyzer.TriggerDelay;
            set => analyzer.TriggerDelay = value;
        }

        AgM9391TriggerTimeoutModeEnum IAgM9391TriggersAcquisitionTrigger.TimeoutMode
        {
            get => triggerTimeoutMode;
            set => triggerTimeoutMode = value;
        }

        int IAgM9391TriggersAcquisitionTrigger.Timeout
        {
            get => analyzer.TriggerTimeout;
            set => analyzer.TriggerTimeout = value;
        }

        double IAgM9391TriggersExternalTrigger.Level
        {
            get => analyzer.TriggerLevel;
            set => analyzer.TriggerLevel = value;
        }

        AgM9391TriggerTerminationEnum IAgM9391TriggersExternalTrigger.Termination
        {
            get => triggerTermination;
            set => triggerTermination = value;
        }

        AgM9391TriggerSlopeEnum IAgM9391TriggersExternalTrigger.Slope
        {
            get => triggerSlope;
            set => triggerSlope = value;
        }

        AgM9391TriggerEnum IAgM9391TriggersExternalTrigger.Source
        {
            get => triggerSource;
            set => triggerSource = value;
        }

        #endregion
    }
}

namespace PxiSimulation
{
    /// <summary>
    /// What the simulated M9391A and M9393A share: the session, the numeric settings (each driver keeps its enumerated
    /// settings itself), the specifications of both models, and the acquisitions of the test signal the module receives.
    /// </summary>
    internal class SimulatedAnalyzer
    {
        #region Specifications

        public const double MinPower = -170;
        public const double MaxPower = 30;
        public const double MinBandwidth = 1e3;
        public const double MinSampleRate = 1e3;
        public const double MinDuration = 1e-6;
        public const double MaxDuration = 10;

        /// <summary>Acquisition memory of the digitizer, in bytes.</summary>
        public const long Memory = 512L << 20;

        /// <summary>Power the module reads where the test signal has no tone, in dBm (as TestSignal).</summary>
        public const double NoiseFloor = -150;

        /// <summary>How far the ADC's full scale sits above the expected peak (RF.Power + RF.PeakToAverage), in dB.</summary>
        public const double Headroom = 1;

        /// <summary>Frequency options of each model (the first applies when none is installed) and their range in Hz.</summary>
        private static readonly Dictionary<string, (string Option, double Min, double Max)[]> Frequencies =
            new Dictionary<string, (string Option, double Min, double Max)[]>
            {
                ["M9391A"] = new[] { ("F03", 1e6, 3e9), ("F06", 1e6, 6e9) },
                ["M9393A"] = new[] { ("F08", 9e3, 8.4e9), ("F14", 9e3, 14e9), ("F18", 9e3, 18e9), ("F27", 9e3, 27e9) },
            };

        /// <summary>Bandwidth options of both models (the first applies when none is installed): analysis bandwidth and highest sample rate in Hz.</summary>
        private static readonly (string Option, double Bandwidth, double SampleRate)[] Bandwidths =
        {
            ("B04", 40e6, 50e6),
            ("B10", 100e6, 125e6),
            ("B16", 160e6, 200e6),
        };

        public double MinFrequency => FrequencyRange.Min;
        public double MaxFrequency => FrequencyRange.Max;
        public double Bandwidth => Bandwidths[Installed(Bandwidths.Select(b => b.Option))].Bandwidth;
        public double MaxSampleRate => Bandwidths[Installed(Bandwidths.Select(b => b.Option))].SampleRate;

        public static int MaxSamples(int bitsPerSample) => (int)(Memory / (bitsPerSample / 8));

        private (string Option, double Min, double Max) FrequencyRange
        {
            get
            {
                var ranges = Frequencies[Session.Check().Model];
                return ranges[Installed(ranges.Select(r => r.Option))];
            }
        }

        /// <summary>The index of the last of these options that the module has, or 0.</summary>
        private int Installed(IEnumerable<string> options)
        {
            var installed = Session.Check().Options.Split(',').Select(o => o.Trim()).ToList();
            return Math.Max(0, options.ToList().FindLastIndex(installed.Contains));
        }

        #endregion

        #region Settings

        private bool externalReferenceEnabled;
        private double externalReferenceFrequency;

        public SimulatedAnalyzer(string model)
        {
            Session = new SimulatedSession(model);
        }

        public SimulatedSession Session { get; }

        public double Frequency { get; set; }
        public double Power { get; set; }
        public double PeakToAverage { get; set; }
        public double IFBandwidth { get; set; }
        public double SampleRate { get; set; }
        private int samples;

        /// <summary>Samples of an I/Q acquisition: a count that the acquisition memory cannot hold is refused.</summary>
        public int Samples
        {
            get => samples;
            set => samples = value >= 1 && value <= MaxSamples(32) ? value : throw new COMException("IQAcquisition.Samples " + value + " is out of range.", unchecked((int)0x80040204));
        }
        public double ChannelFilterBandwidth { get; set; }
        public double PowerBandwidth { get; set; }
        public double PowerOffsetFrequency { get; set; }
        public double FftSampleRate { get; set; }
        public double FftOffsetFrequency { get; set; }
        public int AveragingCount { get; set; }
        public double TriggerDelay { get; set; }
        public int TriggerTimeout { get; set; }
        public double TriggerLevel { get; set; }
        public bool BackPlaneReferenceEnabled { get; set; }

        /// <summary>Whether the module is locked to its reference: it is once the reference settings are applied.</summary>
        public bool Locked { get; private set; }

        public bool ExternalReferenceEnabled
        {
            get => externalReferenceEnabled;
            set
            {
                externalReferenceEnabled = value;
                Locked = false;
            }
        }

        public double ExternalReferenceFrequency
        {
            get => externalReferenceFrequency;
            set
            {
                externalReferenceFrequency = value;
                Locked = false;
            }
        }

        /// <summary>Whether an acquisition was armed since the settings were last applied.</summary>
        public bool Armed { get; private set; }

        public void RestoreDefaults()
        {
            Frequency = 1e9;
            Power = 0;
            PeakToAverage = 0;
            IFBandwidth = 40e6;
            SampleRate = 10e6;
            Samples = 1000;
            ChannelFilterBandwidth = 8e6;
            PowerBandwidth = 1e6;
            PowerOffsetFrequency = 0;
            FftSampleRate = 10e6;
            FftOffsetFrequency = 0;
            AveragingCount = 1;
            TriggerDelay = 0;
            TriggerTimeout = 1000;
            TriggerLevel = 1;
            BackPlaneReferenceEnabled = false;
            externalReferenceEnabled = false;
            externalReferenceFrequency = 10e6;
            Locked = true;
            Armed = false;
        }

        /// <summary>Sends the settings to the module: values out of the module's range are clipped and an error is recorded.</summary>
        public void Apply()
        {
            Session.Check();
            Frequency = Clip("RF.Frequency", Frequency, MinFrequency, MaxFrequency);
            Power = Clip("RF.Power", Power, MinPower, MaxPower);
            IFBandwidth = Clip("RF.IFBandwidth", IFBandwidth, MinBandwidth, Bandwidth);
            SampleRate = Clip("IQAcquisition.SampleRate", SampleRate, MinSampleRate, MaxSampleRate);
            PowerBandwidth = Clip("PowerAcquisition.Bandwidth", PowerBandwidth, MinBandwidth, Bandwidth);
            PowerOffsetFrequency = Clip("PowerAcquisition.OffsetFrequency", PowerOffsetFrequency, -Bandwidth / 2, Bandwidth / 2);
            FftSampleRate = Clip("FFTAcquisition span", FftSampleRate, MinBandwidth, Bandwidth);
            Locked = true;
            Armed = false;
        }

        /// <summary>Applies the reference settings alone.</summary>
        public void ApplyReference()
        {
            Session.Check();
            Locked = true;
        }

        private double Clip(string name, double value, double min, double max)
        {
            if (value >= min && value <= max)
                return value;
            double clipped = Math.Min(Math.Max(value, min), max);
            Session.AddError(-222, "Data out of range; " + name + " " + value + " set to " + clipped);
            return clipped;
        }

        public void Close()
        {
            Session.Close();
            Armed = false;
        }

        public void Arm()
        {
            Session.Check();
            Armed = true;
        }

        public void Abort()
        {
            Session.Check();
            Armed = false;
        }

        /// <summary>The test signal triggers an armed acquisition at once.</summary>
        public bool WaitForData()
        {
            Session.Check();
            return Armed;
        }

        #endregion

        #region Acquisitions

        /// <summary>Numbered as the window-shape enums of both drivers.</summary>
        public enum FftWindow
        {
            Uniform = 0,
            Hann = 1,
            FlatTop = 2,
            Gaussian = 4,
        }

        /// <summary>Input level of the test signal, in dBm.</summary>
        private double Level => Session.Check().Level;

        /// <summary>The test signal's peak exceeds the ADC's full scale.</summary>
        public bool Overload => Level > Power + PeakToAverage + Headroom;

        private void CheckAcquired()
        {
            Session.Check();
            if (!Armed)
                throw new COMException("No acquisition has been made: arm the module first.", unchecked((int)0x80004005));
        }

        /// <summary>Interleaved I/Q in volts of the samples from start to start + count.</summary>
        public double[] ReadIQData(int start, int count)
        {
            CheckAcquired();
            var signal = TestSignal.IQ(start + count, SampleRate, 0, Level);
            var data = new double[2 * count];
            Array.Copy(signal, 2 * start, data, 0, 2 * count);
            return data;
        }

        /// <summary>Power in dBm in the band of PowerBandwidth around PowerOffsetFrequency: the tone's if it falls inside.</summary>
        public double ReadPower()
        {
            CheckAcquired();
            bool inBand = Math.Abs(TestSignal.ToneOffset - PowerOffsetFrequency) <= PowerBandwidth / 2;
            return inBand ? Level : NoiseFloor;
        }

        /// <summary>
        /// Power in mW of each bin of a DFT of the test signal sampled at the FFT span, from -span/2 to +span/2 around the
        /// centre. The window is scaled to unit gain, so a tone on a bin reads its power there and the bins of a tone sum
        /// to its power times the window's noise bandwidth. The test signal is the same in every average.
        /// </summary>
        public double[] ReadMagnitudeData(int length, FftWindow shape)
        {
            CheckAcquired();
            var signal = TestSignal.IQ(length, FftSampleRate, FftOffsetFrequency, Level);
            var window = Window(shape, length);
            double gain = window.Sum();
            double floor = Math.Pow(10, NoiseFloor / 10) / length;
            var data = new double[length];
            for (int bin = 0; bin < length; bin++)
            {
                int k = bin - length / 2;
                double re = 0, im = 0;
                for (int n = 0; n < length; n++)
                {
                    double angle = -2 * Math.PI * k * n / length;
                    double i = signal[2 * n] * window[n], q = signal[2 * n + 1] * window[n];
                    re += i * Math.Cos(angle) - q * Math.Sin(angle);
                    im += i * Math.Sin(angle) + q * Math.Cos(angle);
                }
                re /= gain;
                im /= gain;
                data[bin] = (re * re + im * im) / 50 * 1000 + floor;
            }
            return data;
        }

        private static double[] Window(FftWindow shape, int length)
        {
            var window = new double[length];
            for (int n = 0; n < length; n++)
            {
                double x = 2 * Math.PI * n / length;
                switch (shape)
                {
                    case FftWindow.Uniform:
                        window[n] = 1;
                        break;
                    case FftWindow.Hann:
                        window[n] = 0.5 - 0.5 * Math.Cos(x);
                        break;
                    case FftWindow.FlatTop:
                        window[n] = 0.21557895 - 0.41663158 * Math.Cos(x) + 0.277263158 * Math.Cos(2 * x)
                            - 0.083578947 * Math.Cos(3 * x) + 0.006947368 * Math.Cos(4 * x);
                        break;
                    case FftWindow.Gaussian:
                        double t = (n - length / 2.0) / (length / 8.0);
                        window[n] = Math.Exp(-0.5 * t * t);
                        break;
                    default:
                        throw new NotSupportedException("Window shape " + shape + " is not simulated.");
                }
            }
            return window;
        }

        #endregion
    }
}
