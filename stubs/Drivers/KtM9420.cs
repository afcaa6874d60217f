// Stand-in for the Keysight M9420A/M9421A VXT IVI-COM driver (Keysight.KtM9420.Interop) and a simulated M9421A VXT transceiver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ivi.Driver.Interop;
using Keysight.KtM9420.Interop;
using PxiSimulation;

namespace Keysight.KtM9420.Interop
{
    #region Coclass

    /// <summary>
    /// The driver's creatable class: <c>new KtM9420()</c> creates a simulated transceiver.
    /// </summary>
    [ComImport, Guid("47DBFB7A-B877-45B4-8B83-41CC9E867AB4"), CoClass(typeof(KtM9420Class))]
    public interface KtM9420 : IKtM9420Ex2
    {
    }

    #endregion

    #region Interfaces (those that src/Interop/Keysight.KtM9420.Interop.cs does not declare)

    public interface IKtM9420
    {
        IIviDriverIdentity Identity { get; }
        IKtM9420System System { get; }
    }

    public interface IKtM9420Ex
    {
    }

    public interface IKtM9420Receiver
    {
    }

    public interface IKtM9420ReceiverRF
    {
    }

    public interface IKtM9420ReceiverTriggers
    {
    }

    public interface IKtM9420ReceiverTriggersExternalTrigger
    {
    }

    public interface IKtM9420PowerAcquisition
    {
        IKtM9420PowerAcquisitionLimits Limits { get; }
    }

    public interface IKtM9420Source3
    {
        IKtM9420SourceRF RF { get; }
        IKtM9420SourceModulation3 Modulation3 { get; }

        /// <summary>Adds to the catalog a copy of a waveform that is on for DutyCycle (0..1) of its length, starting Delay seconds in.</summary>
        void GeneratePulseArbSequence(string Reference, double Delay, double DutyCycle);
    }

    public interface IKtM9420SourceModulation
    {
        void ArbPlayConfigure(string Reference, KtM9420ArbPlayModeEnum PlayMode, double Time0);
    }

    public interface IKtM9420SourceModulation2
    {
    }

    public interface IKtM9420SourceModulation3IQ
    {
        bool ArbEnabled { get; set; }
        void ArbInformation(string Reference, ref double SampleRate, ref double RmsValue, ref double ScaleFactor);
        void EditArbInformation(string Reference, double SampleRate, double RmsValue, double ScaleFactor);
        void RemoveArb(string Reference);
        void UploadArbEncryptedFile(string Reference, string FileName);
    }

    #endregion

    #region Enums

    public enum KtM9420AcquisitionModeEnum
    {
        KtM9420AcquisitionModeIQ = 0,
        KtM9420AcquisitionModeFFT = 1,
    }

    public enum KtM9420AcquisitionTriggerModeEnum
    {
        KtM9420AcquisitionTriggerModeExternal = 0,
    }

    public enum KtM9420ArbPlayModeEnum
    {
        KtM9420ArbPlayModePlaySequence = 0,
    }

    public enum KtM9420ChannelFilterShapeEnum
    {
        KtM9420ChannelFilterShapeNone = 0,
        KtM9420ChannelFilterShapeRectangular = 1,
    }

    /// <summary>FFT length: the value is the number of points.</summary>
    public enum KtM9420FFTAcquisitionLengthEnum
    {
        KtM9420FFTAcquisitionLength_512 = 512,
    }

    public enum KtM9420FFTWindowShapeEnum
    {
        KtM9420FFTWindowShapeUniform = 0,
        KtM9420FFTWindowShapeHann = 1,
        KtM9420FFTWindowShapeFlatTop = 2,
        KtM9420FFTWindowShapeGaussian = 3,
    }

    /// <summary>IF filter bandwidth: the value is the bandwidth in Hz.</summary>
    public enum KtM9420IFFilterBandwidthEnum
    {
        KtM9420IFFilterBandwidth40MHz = 40000000,
        KtM9420IFFilterBandwidth80MHz = 80000000,
        KtM9420IFFilterBandwidth160MHz = 160000000,
    }

    public enum KtM9420IQUnitsEnum
    {
        KtM9420IQUnitsVolts = 0,
    }

    public enum KtM9420MarkerEnum
    {
        KtM9420Marker1 = 0,
        KtM9420Marker2 = 1,
    }

    public enum KtM9420PortEnum
    {
        KtM9420PortRFInput = 0,
        KtM9420PortRFOutput = 1,
    }

    public enum KtM9420SourceSynchronizationTriggerTypeEnum
    {
        KtM9420SourceSynchronizationTriggerTypeDataMarker = 0,
    }

    public enum KtM9420StartEventEnum
    {
        KtM9420StartEventImmediate = 0,
    }

    public enum KtM9420TriggerEnum
    {
        KtM9420TriggerFrontPanelTrigger = 0,
        KtM9420TriggerInternalTrigger = 1,
        KtM9420TriggerPXITrigger0 = 2,
        KtM9420TriggerPXITrigger1 = 3,
        KtM9420TriggerPXITrigger2 = 4,
        KtM9420TriggerPXITrigger3 = 5,
        KtM9420TriggerPXITrigger4 = 6,
        KtM9420TriggerPXITrigger5 = 7,
    }

    public enum KtM9420TriggerModeEnum
    {
        KtM9420TriggerModeLevel = 0,
        KtM9420TriggerModePulse = 1,
    }

    public enum KtM9420TriggerPolarityEnum
    {
        KtM9420TriggerPolarityPositive = 0,
    }

    public enum KtM9420TriggerTerminationEnum
    {
        KtM9420TriggerTermination50Ohm = 0,
    }

    public enum KtM9420TriggerTimeoutModeEnum
    {
        KtM9420TriggerTimeoutModeTimeoutAbort = 0,
    }

    #endregion

    #region Simulated transceiver

    /// <summary>
    /// The simulated M9421A VXT: a receiver that captures the test signal of the simulated system's description,
    /// and a source that keeps a catalog of uploaded waveforms.
    /// </summary>
    public class KtM9420Class : KtM9420
    {
        private readonly SimulatedSession session = new SimulatedSession("M9420", "M9421");
        private readonly VxtLimits limits;
        private readonly VxtSystem system;
        private readonly VxtSpectrumAcquisition spectrumAcquisition;
        private readonly VxtPowerAcquisition powerAcquisition;
        // Uploaded waveforms by name: they stay in the module's memory through a reset.
        private readonly Dictionary<string, VxtWaveform> catalog = new Dictionary<string, VxtWaveform>(StringComparer.OrdinalIgnoreCase);
        private VxtIQAcquisition iqAcquisition;
        private VxtFFTAcquisition fftAcquisition;
        private VxtReceiver receiver;
        private VxtSource source;
        private bool armed;

        public KtM9420Class()
        {
            limits = new VxtLimits(session);
            system = new VxtSystem(session);
            spectrumAcquisition = new VxtSpectrumAcquisition(limits);
            powerAcquisition = new VxtPowerAcquisition(limits);
            session.Resetting += Restore;
            Restore();
        }

        /// <summary>Restores the power-on settings; the waveform catalog stays.</summary>
        private void Restore()
        {
            AcquisitionMode = KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeIQ;
            armed = false;
            iqAcquisition = new VxtIQAcquisition(this, limits);
            fftAcquisition = new VxtFFTAcquisition(this, limits);
            receiver = new VxtReceiver(limits);
            source = new VxtSource(session, limits, catalog);
        }

        #region Session

        /// <summary>
        /// IdQuery and OptionString are ignored here, and only Reset changes what happens. Under
        /// the IVI standard, a driver given IdQuery true checks that the instrument is a model it
        /// supports. The option string can also set attributes such as Simulate, RangeCheck and
        /// QueryInstrStatus.
        /// </summary>
        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            session.Initialize(ResourceName);
            if (Reset)
                Restore();
        }

        public bool Initialized => session.Initialized;

        public void Close()
        {
            session.Close();
            armed = false;
        }

        public IIviDriverIdentity Identity => session;

        public IIviDriverUtility Utility => session;

        IKtM9420System IKtM9420.System => system;

        public void Apply()
        {
            session.Check();
        }

        #endregion

        #region Receiver

        public KtM9420AcquisitionModeEnum AcquisitionMode { get; set; }

        public IKtM9420IQAcquisition IQAcquisition => iqAcquisition;

        public IKtM9420FFTAcquisition FFTAcquisition => fftAcquisition;

        public IKtM9420SpectrumAcquisition SpectrumAcquisition => spectrumAcquisition;

        public IKtM9420PowerAcquisition PowerAcquisition => powerAcquisition;

        public IKtM9420Receiver2 Receiver2 => receiver;

        public void Arm()
        {
            session.Check();
            armed = true;
        }

        public void Abort()
        {
            armed = false;
        }

        /// <summary>The simulated trigger always comes: data is there once the receiver is armed.</summary>
        public bool WaitForData(int Timeout)
        {
            session.Check();
            return armed;
        }

        /// <summary>
        /// The interleaved I/Q the receiver acquired in the given mode: the test signal at the input level of the
        /// module's description; overloaded when that level exceeds the receiver's reference power.
        /// </summary>
        internal double[] Receive(KtM9420AcquisitionModeEnum mode, int samples, double sampleRate, out bool overload)
        {
            var module = session.Check();
            if (!armed || AcquisitionMode != mode)
                throw new COMException("No data: the receiver has not been armed in this acquisition mode.", VxtLimits.Failure);
            overload = module.Level > receiver.Rf.Power;
            return TestSignal.IQ(samples, sampleRate, 0, module.Level);
        }

        #endregion

        #region Source

        public IKtM9420Source Source => source;

        public IKtM9420Source3 Source3 => source;

        #endregion
    }

    #endregion
}

namespace PxiSimulation
{
    #region Specifications

    /// <summary>
    /// The M9421A VXT's specifications by installed option (504/506 frequency, 1EA power, B40/B85/B1X bandwidth),
    /// reported as the driver's limits and checked by the simulated settings.
    /// </summary>
    internal class VxtLimits : IKtM9420ReceiverRFLimits, IKtM9420SourceRFLimits, IKtM9420IQAcquisitionLimits,
        IKtM9420SpectrumAcquisitionLimits, IKtM9420PowerAcquisitionLimits
    {
        public const int InvalidValue = unchecked((int)0x80070057);
        public const int Failure = unchecked((int)0x80004005);

        private const double FrequencyMin = 60e6;
        private const double FrequencyMax = 3.8e9;
        private const double FrequencyMax506 = 6e9;
        private const double LevelMin = -150;
        private const double LevelMax = 19;
        private const double LevelMax1EA = 22;
        private const double PowerMin = -170;
        private const double PowerMax = 30;
        private const double SampleRateMin = 1e3;
        private const int SamplesMin = 2;
        private const int SamplesMax = 67108864;
        private const double BandwidthMin = 10e3;

        /// <summary>I/Q sample rate per hertz of usable span (the anti-alias margin).</summary>
        public const double SampleRatePerSpan = 1.25;

        public delegate void Range(ref double min, ref double max);

        private readonly SimulatedSession session;

        public VxtLimits(SimulatedSession session)
        {
            this.session = session;
        }

        private bool Has(string option) =>
            session.Options.Split(',').Any(o => string.Equals(o.Trim(), option, StringComparison.OrdinalIgnoreCase));

        /// <summary>Analysis bandwidth: 40 MHz (B40), 80 MHz (B85), 160 MHz (B1X).</summary>
        public double AnalysisBandwidth => Has("B1X") ? 160e6 : Has("B85") ? 80e6 : 40e6;

        /// <summary>Maximum I/Q sample rate: 50 MHz (B40), 100 MHz (B85), 200 MHz (B1X).</summary>
        public double MaxSampleRate => AnalysisBandwidth * SampleRatePerSpan;

        public void Frequency(ref double Min, ref double Max)
        {
            Min = FrequencyMin;
            Max = Has("506") ? FrequencyMax506 : FrequencyMax;
        }

        public void Level(ref double Min, ref double Max)
        {
            Min = LevelMin;
            Max = Has("1EA") ? LevelMax1EA : LevelMax;
        }

        public void Power(ref double Min, ref double Max)
        {
            Min = PowerMin;
            Max = PowerMax;
        }

        public void SampleRate(ref double Minimum, ref double Maximum)
        {
            Minimum = SampleRateMin;
            Maximum = MaxSampleRate;
        }

        public void Samples(ref int Minimum, ref int Maximum)
        {
            Minimum = SamplesMin;
            Maximum = SamplesMax;
        }

        public void Span(ref double Minimum, ref double Maximum)
        {
            Minimum = BandwidthMin;
            Maximum = AnalysisBandwidth;
        }

        public void Bandwidth(ref double Minimum, ref double Maximum)
        {
            Minimum = BandwidthMin;
            Maximum = AnalysisBandwidth;
        }

        /// <summary>The value when it lies in [min, max]; otherwise throws as the driver does.</summary>
        public static double InRange(string name, double value, double min, double max)
        {
            if (value < min || value > max)
                throw new COMException(name + " " + value + " is out of range [" + min + ", " + max + "].", InvalidValue);
            return value;
        }

        public static double InRange(string name, double value, Range range)
        {
            double min = 0, max = 0;
            range(ref min, ref max);
            return InRange(name, value, min, max);
        }
    }

    #endregion

    #region Identity

    internal class VxtSystem : IKtM9420System
    {
        private readonly SimulatedSession session;

        public VxtSystem(SimulatedSession session)
        {
            this.session = session;
        }

        public string SerialNumber => session.SerialNumber;
    }

    #endregion

    #region Receiver

    internal class VxtReceiver : IKtM9420Receiver2
    {
        public VxtReceiver(VxtLimits limits)
        {
            Rf = new VxtReceiverRF(limits);
        }

        public VxtReceiverRF Rf { get; }

        public IKtM9420ReceiverRF2 RF2 => Rf;

        public IKtM9420ReceiverTriggers2 Triggers2 { get; } = new VxtReceiverTriggers();

        public bool RestartSourcePlayOnArm { get; set; } = true;
    }

    internal class VxtReceiverRF : IKtM9420ReceiverRF2
    {
        private readonly VxtLimits limits;
        private double frequency = 1e9;
        private double power = 0;
        private KtM9420IFFilterBandwidthEnum ifFilterBandwidth = KtM9420IFFilterBandwidthEnum.KtM9420IFFilterBandwidth40MHz;

        public VxtReceiverRF(VxtLimits limits)
        {
            this.limits = limits;
        }

        public double Frequency
        {
            get => frequency;
            set => frequency = VxtLimits.InRange("Receiver frequency", value, limits.Frequency);
        }

        /// <summary>Reference (expected peak) power in dBm: a higher input level overloads the receiver.</summary>
        public double Power
        {
            get => power;
            set => power = VxtLimits.InRange("Receiver power", value, limits.Power);
        }

        public IKtM9420ReceiverRFLimits Limits => limits;

        public KtM9420PortEnum InputPort { get; set; } = KtM9420PortEnum.KtM9420PortRFInput;

        public double PeakerToAverage { get; set; }

        public bool IFFilterAutoSetting { get; set; } = true;

        /// <summary>With the automatic setting, the widest filter of the bandwidth option.</summary>
        public KtM9420IFFilterBandwidthEnum IFFilterBandwidth
        {
            get => IFFilterAutoSetting ? (KtM9420IFFilterBandwidthEnum)(int)limits.AnalysisBandwidth : ifFilterBandwidth;
            set
            {
                ifFilterBandwidth = value;
                IFFilterAutoSetting = false;
            }
        }
    }

    internal class VxtReceiverTriggers : IKtM9420ReceiverTriggers2
    {
        public IKtM9420ReceiverTriggersAcquisitionTrigger AcquisitionTrigger { get; } = new VxtAcquisitionTrigger();

        public IKtM9420ReceiverTriggersExternalTrigger2 ExternalTrigger2 { get; } = new VxtExternalTrigger();
    }

    internal class VxtAcquisitionTrigger : IKtM9420ReceiverTriggersAcquisitionTrigger
    {
        public double Delay { get; set; }
        public KtM9420AcquisitionTriggerModeEnum Mode { get; set; }
        public int Timeout { get; set; } = 1000;
        public KtM9420TriggerTimeoutModeEnum TimeoutMode { get; set; }
    }

    internal class VxtExternalTrigger : IKtM9420ReceiverTriggersExternalTrigger2
    {
        public bool Enabled { get; set; }
        public double Level { get; set; } = 1;
        public KtM9420TriggerPolarityEnum Slope { get; set; }
        public KtM9420TriggerEnum Source { get; set; }
        public KtM9420TriggerTerminationEnum Termination { get; set; }
        public KtM9420TriggerModeEnum Mode { get; set; }
    }

    internal class VxtIQAcquisition : IKtM9420IQAcquisition
    {
        private readonly KtM9420Class receiver;
        private readonly VxtLimits limits;
        private double sampleRate = 10e6;
        private int samples = 1000;

        public VxtIQAcquisition(KtM9420Class receiver, VxtLimits limits)
        {
            this.receiver = receiver;
            this.limits = limits;
        }

        public IKtM9420IQAcquisitionChannelFilter ChannelFilter { get; } = new VxtChannelFilter();

        public IKtM9420IQAcquisitionLimits Limits => limits;

        public double SampleRate
        {
            get => sampleRate;
            set => sampleRate = VxtLimits.InRange("Sample rate", value, limits.SampleRate);
        }

        public int Samples
        {
            get => samples;
            set
            {
                int min = 0, max = 0;
                limits.Samples(ref min, ref max);
                samples = (int)VxtLimits.InRange("Samples", value, min, max);
            }
        }

        public KtM9420IQUnitsEnum Units { get; set; }

        /// <summary>Interleaved I/Q in volts of the samples [StartSample, StartSample + Samples) of the acquisition.</summary>
        public void ReadIQData(int CaptureID, int StartSample, int Samples, ref double[] Data, ref bool Overload)
        {
            var received = receiver.Receive(KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeIQ, StartSample + Samples, sampleRate, out var overload);
            Data = new double[2 * Samples];
            Array.Copy(received, 2 * StartSample, Data, 0, 2 * Samples);
            Overload = overload;
        }
    }

    internal class VxtChannelFilter : IKtM9420IQAcquisitionChannelFilter
    {
        public double Bandwidth { get; set; } = 8e6;
        public KtM9420ChannelFilterShapeEnum Shape { get; set; }
    }

    internal class VxtFFTAcquisition : IKtM9420FFTAcquisition
    {
        private const double NoiseFloorDbm = -150;

        private readonly KtM9420Class receiver;
        private readonly VxtLimits limits;
        private double sampleRate = 10e6;
        private double duration;

        public VxtFFTAcquisition(KtM9420Class receiver, VxtLimits limits)
        {
            this.receiver = receiver;
            this.limits = limits;
        }

        public KtM9420FFTAcquisitionLengthEnum Length { get; set; } = KtM9420FFTAcquisitionLengthEnum.KtM9420FFTAcquisitionLength_512;

        public KtM9420FFTWindowShapeEnum WindowShape { get; set; } = KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeHann;

        public int Samples => (int)Length;

        public void Configure(KtM9420FFTAcquisitionLengthEnum Length, double SampleRate, double Duration, KtM9420FFTWindowShapeEnum WindowShape)
        {
            sampleRate = VxtLimits.InRange("FFT sample rate", SampleRate, limits.SampleRate);
            duration = Duration;
            this.Length = Length;
            this.WindowShape = WindowShape;
        }

        /// <summary>
        /// Power in mW of each of the Length bins that split the span (sample rate / 1.25) around the centre
        /// frequency, lowest first: a windowed DFT of the received signal, scaled so that a tone on a bin reads its power.
        /// </summary>
        public void ReadMagnitudeData(int CaptureID, ref double[] Data, ref bool Overload)
        {
            int n = Samples;
            double span = sampleRate / VxtLimits.SampleRatePerSpan;
            var x = receiver.Receive(KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeFFT, n, span, out var overload);
            var w = Window(WindowShape, n);
            double gain = w.Sum();
            Data = new double[n];
            for (int k = 0; k < n; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double phase = -2 * Math.PI * (k - n / 2) * i / n;
                    double c = Math.Cos(phase), s = Math.Sin(phase);
                    re += w[i] * (x[2 * i] * c - x[2 * i + 1] * s);
                    im += w[i] * (x[2 * i] * s + x[2 * i + 1] * c);
                }
                double milliwatts = (re * re + im * im) / (gain * gain) / 50 * 1000;
                Data[k] = Math.Max(milliwatts, Math.Pow(10, NoiseFloorDbm / 10));
            }
            Overload = overload;
        }

        private static double[] Window(KtM9420FFTWindowShapeEnum shape, int n)
        {
            var w = new double[n];
            for (int i = 0; i < n; i++)
            {
                double x = 2 * Math.PI * i / n;
                switch (shape)
                {
                    case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeHann:
                        w[i] = 0.5 - 0.5 * Math.Cos(x);
                        break;
                    case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeFlatTop:
                        w[i] = 0.21557895 - 0.41663158 * Math.Cos(x) + 0.277263158 * Math.Cos(2 * x) - 0.083578947 * Math.Cos(3 * x) + 0.006947368 * Math.Cos(4 * x);
                        break;
                    case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeGaussian:
                        double t = (i - n / 2.0) / (n / 2.0);
                        w[i] = Math.Exp(-0.5 * Math.Pow(2.5 * t, 2));
                        break;
                    default:
                        w[i] = 1;
                        break;
                }
            }
            return w;
        }
    }

    internal class VxtSpectrumAcquisition : IKtM9420SpectrumAcquisition
    {
        public VxtSpectrumAcquisition(VxtLimits limits)
        {
            Limits = limits;
        }

        public IKtM9420SpectrumAcquisitionLimits Limits { get; }
    }

    internal class VxtPowerAcquisition : IKtM9420PowerAcquisition
    {
        public VxtPowerAcquisition(VxtLimits limits)
        {
            Limits = limits;
        }

        public IKtM9420PowerAcquisitionLimits Limits { get; }
    }

    #endregion

    #region Source

    internal class VxtSource : IKtM9420Source, IKtM9420Source3
    {
        private readonly VxtModulation modulation;

        public VxtSource(SimulatedSession session, VxtLimits limits, Dictionary<string, VxtWaveform> catalog)
        {
            RF = new VxtSourceRF(limits);
            modulation = new VxtModulation(session, limits, catalog);
        }

        public IKtM9420SourceRF RF { get; }

        public IKtM9420SourceTigger Tigger { get; } = new VxtSourceTriggers();

        public IKtM9420SourceModulation Modulation => modulation;

        public IKtM9420SourceModulation3 Modulation3 => modulation;

        public void GeneratePulseArbSequence(string Reference, double Delay, double DutyCycle)
        {
            modulation.GeneratePulse(Reference, Delay, DutyCycle);
        }
    }

    internal class VxtSourceRF : IKtM9420SourceRF
    {
        private readonly VxtLimits limits;
        private double frequency = 1e9;
        private double level = -150;

        public VxtSourceRF(VxtLimits limits)
        {
            this.limits = limits;
        }

        public double Frequency
        {
            get => frequency;
            set => frequency = VxtLimits.InRange("Source frequency", value, limits.Frequency);
        }

        public double Level
        {
            get => level;
            set => level = VxtLimits.InRange("Source level", value, limits.Level);
        }

        public IKtM9420SourceRFLimits Limits => limits;

        public KtM9420PortEnum OutputPort { get; set; } = KtM9420PortEnum.KtM9420PortRFOutput;

        public bool OutputEnable { get; set; }
    }

    internal class VxtSourceTriggers : IKtM9420SourceTigger
    {
        public IKtM9420SourceTiggerSynchronizationOutputTrigger SynchronizationOutputTrigger { get; } = new VxtSyncOutputTrigger();

        public IKtM9420SourceTiggerSynchronizationOutputTrigger2 SynchronizationOutputTrigger2 { get; } = new VxtSyncOutputTrigger();

        public IKtM9420SourceTiggerSynchronizationOutputTrigger3 SynchronizationOutputTrigger3 { get; } = new VxtSyncOutputTrigger();
    }

    /// <summary>One of the source's three synchronization outputs.</summary>
    internal class VxtSyncOutputTrigger : IKtM9420SourceTiggerSynchronizationOutputTrigger,
        IKtM9420SourceTiggerSynchronizationOutputTrigger2, IKtM9420SourceTiggerSynchronizationOutputTrigger3
    {
        public KtM9420MarkerEnum DataMarker { get; set; }
        public KtM9420TriggerEnum Destination { get; set; }
        public bool Enable { get; set; }
        public KtM9420TriggerPolarityEnum Polarity { get; set; }
        public double PulseWidth { get; set; } = 1e-6;
        public KtM9420SourceSynchronizationTriggerTypeEnum Type { get; set; }
        public KtM9420TriggerModeEnum Mode { get; set; }
    }

    /// <summary>A waveform of the catalog: normalized interleaved I/Q (full scale 1.0) and its playback information.</summary>
    internal class VxtWaveform
    {
        public VxtWaveform(double[] iq, double sampleRate)
        {
            IQ = iq;
            SampleRate = sampleRate;
            Scale = 1;
            Rms = WaveformFile.Rms(iq);
        }

        public double[] IQ { get; }
        public double SampleRate { get; set; }
        public double Rms { get; set; }
        public double Scale { get; set; }
        public KtM9420ArbPlayModeEnum? PlayMode { get; set; }
        public double Time0 { get; set; }
    }

    /// <summary>The baseband generator: modulation settings, its IQ (arb) settings and the waveform catalog.</summary>
    internal class VxtModulation : IKtM9420SourceModulation3, IKtM9420SourceModulation3IQ
    {
        private const string PulseSuffix = "_Pulse";

        private readonly SimulatedSession session;
        private readonly VxtLimits limits;
        private readonly Dictionary<string, VxtWaveform> catalog;
        private string playing;

        public VxtModulation(SimulatedSession session, VxtLimits limits, Dictionary<string, VxtWaveform> catalog)
        {
            this.session = session;
            this.limits = limits;
            this.catalog = catalog;
        }

        #region Settings

        public bool Enabled { get; set; }
        public bool ArbEnabled { get; set; }
        public double BasebandFrequency { get; set; }
        public double BasebandPower { get; set; }
        public double BasebandDelay { get; set; }
        public double BaseBandGainBalance { get; set; }
        public bool StartPlaybackOn10MHzClock { get; set; }
        public IKtM9420SourceModulation3IQ IQ => this;

        #endregion

        #region Catalog

        /// <summary>One line per waveform: "name,samples".</summary>
        public string CatalogContents()
        {
            session.Check();
            return string.Join("\n", catalog.Select(e => e.Key + "," + e.Value.IQ.Length / 2));
        }

        /// <summary>Reads a waveform file (big-endian 16-bit I, Q pairs) into the catalog under the name Reference.</summary>
        public void UploadArbEncryptedFile(string Reference, string FileName)
        {
            session.Check();
            if (!File.Exists(FileName))
                throw new COMException("Waveform file not found: " + FileName, VxtLimits.Failure);
            var iq = WaveformFile.Read(FileName);
            if (iq == null || iq.Length == 0)
            {
                session.AddError(-224, "Illegal parameter value; " + FileName + " does not hold whole I/Q sample pairs");
                return;
            }
            catalog[Reference] = new VxtWaveform(iq, limits.MaxSampleRate);
        }

        /// <summary>Removes a waveform; a name that is not in the catalog is ignored.</summary>
        public void RemoveArb(string Reference)
        {
            session.Check();
            if (playing != null && string.Equals(playing, Reference, StringComparison.OrdinalIgnoreCase))
                throw new COMException("Waveform " + Reference + " is playing; stop it before removing it.", VxtLimits.Failure);
            catalog.Remove(Reference ?? string.Empty);
        }

        public void ArbInformation(string Reference, ref double SampleRate, ref double RmsValue, ref double ScaleFactor)
        {
            var waveform = Find(Reference);
            SampleRate = waveform.SampleRate;
            RmsValue = waveform.Rms;
            ScaleFactor = waveform.Scale;
        }

        public void EditArbInformation(string Reference, double SampleRate, double RmsValue, double ScaleFactor)
        {
            var waveform = Find(Reference);
            waveform.SampleRate = VxtLimits.InRange("Sample clock", SampleRate, limits.SampleRate);
            waveform.Rms = RmsValue;
            waveform.Scale = VxtLimits.InRange("Scale factor", ScaleFactor, 0, 1);
        }

        internal void GeneratePulse(string reference, double delay, double dutyCycle)
        {
            var waveform = Find(reference);
            int pairs = waveform.IQ.Length / 2;
            VxtLimits.InRange("Delay", delay, 0, pairs / waveform.SampleRate);
            VxtLimits.InRange("Duty cycle", dutyCycle, 0, 1);
            int start = (int)Math.Round(delay * waveform.SampleRate);
            int stop = Math.Min(pairs, start + (int)Math.Round(dutyCycle * pairs));
            var iq = new double[waveform.IQ.Length];
            Array.Copy(waveform.IQ, 2 * start, iq, 2 * start, 2 * (stop - start));
            catalog[reference + PulseSuffix] = new VxtWaveform(iq, waveform.SampleRate);
        }

        private VxtWaveform Find(string reference)
        {
            session.Check();
            if (reference == null || !catalog.TryGetValue(reference, out var waveform))
                throw new COMException("Waveform '" + reference + "' is not in the catalog.", VxtLimits.Failure);
            return waveform;
        }

        #endregion

        #region Playback

        public void ArbPlayConfigure(string Reference, KtM9420ArbPlayModeEnum PlayMode, double Time0)
        {
            var waveform = Find(Reference);
            waveform.PlayMode = PlayMode;
            waveform.Time0 = Time0;
        }

        public void PlayArb(string Reference, KtM9420StartEventEnum StartEvent)
        {
            Find(Reference);
            playing = Reference;
        }

        public void Stop()
        {
            session.Check();
            playing = null;
        }

        #endregion
    }

    #endregion
}
