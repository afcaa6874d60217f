// Stand-in for the Signal Studio host framework: the model of a vector signal generator (RF, I/Q, ARB and trigger settings).
namespace SignalStudio
{
    public class SignalGeneratorModel : InstrumentModel
    {
        #region RF

        public DoubleSetting AmplitudeSetting = new DoubleSetting("Amplitude") { Value = -10 };
        public Setting<bool> RFOutputEnabledSetting = new Setting<bool>("RFOutputEnabled");
        public Setting<bool> AlcEnabledSetting = new Setting<bool>("AlcEnabled") { Value = true };
        public Setting<PowerSearchMode> PowerSearchModeSetting = new Setting<PowerSearchMode>("PowerSearchMode") { Value = PowerSearchMode.Auto };
        public Setting<string> PowerSearchReferenceSetting = new Setting<string>("PowerSearchReference") { Value = "Modulated" };

        #endregion

        #region ARB

        public DoubleSetting SampleClockSetting = new DoubleSetting("SampleClock") { Value = 10e6 };
        public Setting<double> RuntimeScalingSetting = new Setting<double>("RuntimeScaling") { Value = 70 };
        public Setting<double> ModulationAttenuationSetting = new Setting<double>("ModulationAttenuation");
        public Setting<AutoManual> ModulationAttenuationModeSetting = new Setting<AutoManual>("ModulationAttenuationMode") { Value = AutoManual.Auto };
        public Setting<Agilent.AgM938x.Interop.MarkerRouting> MarkerRoutingPulseSetting = new Setting<Agilent.AgM938x.Interop.MarkerRouting>("MarkerRoutingPulse") { Value = (Agilent.AgM938x.Interop.MarkerRouting)4 };
        public Setting<Agilent.AgM938x.Interop.MarkerRouting> MarkerRoutingAlcHoldSetting = new Setting<Agilent.AgM938x.Interop.MarkerRouting>("MarkerRoutingAlcHold") { Value = (Agilent.AgM938x.Interop.MarkerRouting)3 };
        public Setting<bool> IntChannelCorrectionSetting = new Setting<bool>("IntChannelCorrection");

        #endregion

        #region I/Q adjustments

        public Setting<bool> IQAdjustmentsEnabledSetting = new Setting<bool>("IQAdjustmentsEnabled");
        public Setting<bool> DCCalibrationEnabledSetting = new Setting<bool>("DCCalibrationEnabled");
        public DoubleSetting IOffsetSetting = new DoubleSetting("IOffset");
        public DoubleSetting QOffsetSetting = new DoubleSetting("QOffset");
        public DoubleSetting IQGainBalanceSetting = new DoubleSetting("IQGainBalance");
        public DoubleSetting QuadratureAngleAdjustmentSetting = new DoubleSetting("QuadratureAngleAdjustment");
        public DoubleSetting IQDelaySetting = new DoubleSetting("IQDelay");
        public DoubleSetting IQSkewSetting = new DoubleSetting("IQSkew");
        public Setting<string> IQTimingSkewPathSetting = new Setting<string>("IQTimingSkewPath") { Value = "RF" };

        #endregion

        #region Real-time noise

        public Setting<bool> RealtimeAwgnEnabledSetting = new Setting<bool>("RealtimeAwgnEnabled");
        public Setting<double> CarrierToNoiseRatioSetting = new Setting<double>("CarrierToNoiseRatio");
        public Setting<double> CarrierBandwidthSetting = new Setting<double>("CarrierBandwidth");
        public Setting<double> NoiseBandFactorSetting = new Setting<double>("NoiseBandFactor") { Value = 1 };
        public Setting<double> NoiseBandwidthSetting = new Setting<double>("NoiseBandwidth");

        #endregion

        #region Trigger

        public Setting<TriggerType> TriggerTypeSetting = new Setting<TriggerType>("TriggerType") { Value = TriggerType.Continuous };
        public Setting<string> ContinuousSetting = new Setting<string>("Continuous") { Value = "FreeRun" };
        public Setting<string> SingleTriggerSetting = new Setting<string>("SingleTrigger") { Value = "NoRetrigger" };
        public Setting<string> SegmentAdvanceSetting = new Setting<string>("SegmentAdvance") { Value = "Single" };
        public Setting<string> GatedSetting = new Setting<string>("Gated") { Value = "ActiveHigh" };
        public Setting<string> TriggerSourceSetting = new Setting<string>("TriggerSource") { Value = "Bus" };
        public Setting<string> ExternalSourceSetting = new Setting<string>("ExternalSource") { Value = "Trigger1" };
        public Setting<string> ExternalPolaritySetting = new Setting<string>("ExternalPolarity") { Value = "Positive" };
        public Setting<bool> ExternalDelayEnabledSetting = new Setting<bool>("ExternalDelayEnabled");
        public Setting<double> ExternalDelayTimeSetting = new Setting<double>("ExternalDelayTime");

        #endregion

        /// <summary>The output level in dBm.</summary>
        public double Amplitude
        {
            get { return AmplitudeSetting.Value; }
            set { AmplitudeSetting.Value = value; }
        }

        public bool RFOutputEnabled
        {
            get { return RFOutputEnabledSetting.Value; }
            set { RFOutputEnabledSetting.Value = value; }
        }

        public bool AlcEnabled
        {
            get { return AlcEnabledSetting.Value; }
        }

        /// <summary>The ARB sample clock in Hz.</summary>
        public double SampleClock
        {
            get { return SampleClockSetting.Value; }
            set { SampleClockSetting.Value = value; }
        }

        /// <summary>The ARB runtime scaling in percent.</summary>
        public double RuntimeScaling
        {
            get { return RuntimeScalingSetting.Value; }
            set { RuntimeScalingSetting.Value = value; }
        }

        public Agilent.AgM938x.Interop.MarkerRouting MarkerRoutingPulse
        {
            get { return MarkerRoutingPulseSetting.Value; }
        }

        public Agilent.AgM938x.Interop.MarkerRouting MarkerRoutingAlcHold
        {
            get { return MarkerRoutingAlcHoldSetting.Value; }
        }

        public bool IQAdjustmentsEnabled
        {
            get { return IQAdjustmentsEnabledSetting.Value; }
        }

        public bool DCCalibrationEnabled
        {
            get { return DCCalibrationEnabledSetting.Value; }
        }

        /// <summary>The I offset in percent.</summary>
        public double IOffset
        {
            get { return IOffsetSetting.Value; }
        }

        /// <summary>The Q offset in percent.</summary>
        public double QOffset
        {
            get { return QOffsetSetting.Value; }
        }

        /// <summary>The I/Q gain balance in dB.</summary>
        public double IQGainBalance
        {
            get { return IQGainBalanceSetting.Value; }
        }

        /// <summary>The quadrature angle adjustment in degrees.</summary>
        public double QuadratureAngleAdjustment
        {
            get { return QuadratureAngleAdjustmentSetting.Value; }
        }

        /// <summary>The I/Q delay in seconds.</summary>
        public double IQDelay
        {
            get { return IQDelaySetting.Value; }
        }

        /// <summary>The I/Q timing skew in seconds.</summary>
        public double IQSkew
        {
            get { return IQSkewSetting.Value; }
        }
    }

    /// <summary>
    /// The signal generator model of the host's configuration, which a playback model fills with its own settings.
    /// </summary>
    public class RFSignalGeneratorModel : SignalGeneratorModel
    {
        /// <summary>The name of the playback model whose settings this model holds.</summary>
        public string ConfigurationType { get; set; }
    }
}
