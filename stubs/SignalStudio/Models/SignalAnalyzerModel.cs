// Stand-in for the Signal Studio host framework: the model of a signal analyzer (I/Q capture settings).
namespace SignalStudio
{
    public class SignalAnalyzerModel : InstrumentModel
    {
        public DoubleSetting SampleRateSetting = new DoubleSetting("SampleRate") { Value = 10e6 };
        public Setting<int> CaptureLengthSetting = new Setting<int>("CaptureLength") { Value = 1000 };
        public Setting<SATriggerSource> TriggerSourceSetting = new Setting<SATriggerSource>("TriggerSource") { Value = SATriggerSource.Immediate };
        public Setting<double> TriggerDelaySetting = new Setting<double>("TriggerDelay");
        public Setting<AutoManual> RefPowerModeSetting = new Setting<AutoManual>("RefPowerMode") { Value = AutoManual.Auto };
        public Setting<int> RefPowerSetting = new Setting<int>("RefPower");
        public Setting<bool> MirrorSpectrumEnabledSetting = new Setting<bool>("MirrorSpectrumEnabled");

        /// <summary>The sample rate in Hz.</summary>
        public double SampleRate
        {
            get { return SampleRateSetting.Value; }
            set { SampleRateSetting.Value = value; }
        }

        /// <summary>The number of I/Q samples a capture returns.</summary>
        public int CaptureLength
        {
            get { return CaptureLengthSetting.Value; }
            set { CaptureLengthSetting.Value = value; }
        }

        public SATriggerSource TriggerSource
        {
            get { return TriggerSourceSetting.Value; }
            set { TriggerSourceSetting.Value = value; }
        }

        /// <summary>The trigger delay in seconds.</summary>
        public double TriggerDelay
        {
            get { return TriggerDelaySetting.Value; }
            set { TriggerDelaySetting.Value = value; }
        }

        /// <summary>Whether the reference power is found automatically or given by RefPower.</summary>
        public AutoManual RefPowerMode
        {
            get { return RefPowerModeSetting.Value; }
            set { RefPowerModeSetting.Value = value; }
        }

        /// <summary>The reference power in dBm.</summary>
        public int RefPower
        {
            get { return RefPowerSetting.Value; }
            set { RefPowerSetting.Value = value; }
        }

        public bool MirrorSpectrumEnabled
        {
            get { return MirrorSpectrumEnabledSetting.Value; }
            set { MirrorSpectrumEnabledSetting.Value = value; }
        }
    }
}
