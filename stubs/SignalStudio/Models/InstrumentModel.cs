// Stand-in for the Signal Studio host framework: the model of one instrument (address, identity, frequency, reference).
namespace SignalStudio
{
    /// <summary>
    /// The settings an instrument shares with the host, and the driver that talks to it.
    /// </summary>
    public class InstrumentModel : ModelBase
    {
        public Setting<bool> IsConnectedSetting = new Setting<bool>("IsConnected");
        public Setting<string> IdentitySetting = new Setting<string>("Identity") { Value = string.Empty };
        public Setting<string> AddressSetting = new Setting<string>("Address") { Value = string.Empty };
        public DoubleSetting FrequencySetting = new DoubleSetting("Frequency") { Value = 1e9 };
        public Setting<bool> ExternalReferenceEnabledSetting = new Setting<bool>("ExternalReferenceEnabled");
        public DoubleSetting ExternalReferenceFrequencySetting = new DoubleSetting("ExternalReferenceFrequency") { Value = 10e6 };
        public Setting<string> ReferenceModuleAddressSetting = new Setting<string>("ReferenceModuleAddress") { Value = string.Empty };

        public Instrument Driver { get; set; }

        public bool IsConnected
        {
            get { return IsConnectedSetting.Value; }
            set { IsConnectedSetting.Value = value; }
        }

        public string Identity
        {
            get { return IdentitySetting.Value; }
            set { IdentitySetting.Value = value; }
        }

        public string Address
        {
            get { return AddressSetting.Value; }
            set { AddressSetting.Value = value; }
        }

        public double Frequency
        {
            get { return FrequencySetting.Value; }
            set { FrequencySetting.Value = value; }
        }

        public bool ExternalReferenceEnabled
        {
            get { return ExternalReferenceEnabledSetting.Value; }
            set { ExternalReferenceEnabledSetting.Value = value; }
        }

        public double ExternalReferenceFrequency
        {
            get { return ExternalReferenceFrequencySetting.Value; }
            set { ExternalReferenceFrequencySetting.Value = value; }
        }

        /// <summary>The address of the reference module (e.g. an M9300A) that feeds the instrument, if any.</summary>
        public string ReferenceModuleAddress
        {
            get { return ReferenceModuleAddressSetting.Value; }
            set { ReferenceModuleAddressSetting.Value = value; }
        }

        /// <summary>Hands the changed setting to the driver, which adjusts the dependent settings.</summary>
        public override void Couple(Setting currentSetting)
        {
            Driver?.Couple(this, currentSetting);
        }
    }
}
