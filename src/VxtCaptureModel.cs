/*
 * An exported capture model for the M942x VXT analyzer that derives from CaptureModel directly and
 * repeats the PXI base's forwarding to its own SignalAnalyzerModel. It adds a reference-module
 * address, which is pushed into the M942xVsa driver just before connecting and controls whether
 * the external-reference setting is visible. The constructor installs the driver, initializes its
 * ranges before any connection exists and sets USBTrigger5 as the default trigger source.
 */
using SignalStudio.PxiInstruments;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SignalStudio
{
    [Export(typeof(SignalStudio.Hardware.Capture.CaptureModel))]
    public class VxtCaptureModel : SignalStudio.Hardware.Capture.CaptureModel
    {
        /// <summary>
        /// A typed reference to the same object as SignalAnalyzerModel.Driver, used to reach
        /// members that exist only on M942xVsa.
        /// </summary>
        M942xVsa m9421A;

        public Setting<SignalAnalyzerModel> SignalAnalyzerModelSetting = ModelBase.CreateModelSetting<PxiCaptureModel, SignalAnalyzerModel>(x => x.SignalAnalyzerModel).Init(new SignalAnalyzerModel());
        public SignalAnalyzerModel SignalAnalyzerModel
        {
            get { return SignalAnalyzerModelSetting.Value; }
            set { SignalAnalyzerModelSetting.Value = value; }
        }

        public VxtCaptureModel():base()
        {
            Name = "M9391";
            DisplayName = "M942XA VXT";
            Sequence = 6;

            this.SignalAnalyzerModel.IdentitySetting.Init("Keysight Technologies, M942x");
            this.SignalAnalyzerModel.Driver = new M942xVsa();
            this.SignalAnalyzerModel.AddressSetting.Editor = new PxiAddressEditor2("M942XA");
            this.SignalAnalyzerModel.ReferenceModuleAddressSetting.Editor = new PxiAddressEditor2("M9300A");

            m9421A = this.SignalAnalyzerModel.Driver as M942xVsa;
            m9421A.Log = this.SignalAnalyzerModel.Get<Log>();
            // Unlike in the PXI view model, where InitializeRanges follows a successful connect,
            // here it runs in the constructor with no connection open.
            m9421A.InitializeRanges(this.SignalAnalyzerModel);

            this.SignalAnalyzerModel.TriggerSourceSetting.Init(SATriggerSource.USBTrigger5);
        }

        public override bool IsConnected
        {
            get
            {
                // Either the model flag or a driver that reports itself open counts as connected,
                // even when the flag is false.
                return SignalAnalyzerModel.IsConnected || SignalAnalyzerModel.Driver.IsConnected();
            }
        }

        public override bool IsScpi => false;

        public override IEnumerable<InstrumentModel> SubModels()
        {
            yield return SignalAnalyzerModel;
        }

        public override void Couple(Setting currentSetting)
        {
            SignalAnalyzerModel.Couple(currentSetting);
            // For example, a null or empty reference address hides the external-reference setting,
            // while any non-empty address shows it. This runs after the analyzer model has coupled
            // the changed setting.
            SignalAnalyzerModel.ExternalReferenceEnabledSetting.Visible = !string.IsNullOrEmpty(SignalAnalyzerModel.ReferenceModuleAddress);
        }

        public override bool Connect(Connection connection = null)
        {
            if (!SignalAnalyzerModel.Driver.IsConnected())
            {
                // The driver is re-read because Driver is a settable property. The reference
                // address is assigned before Connect so that it is already in place when Connect
                // runs.
                m9421A = SignalAnalyzerModel.Driver as M942xVsa;
                m9421A.referenceModuleAddress = SignalAnalyzerModel.ReferenceModuleAddress;
                SignalAnalyzerModel.Driver.Connect(SignalAnalyzerModel.Address);
                SignalAnalyzerModel.Identity = SignalAnalyzerModel.Driver.HardwareResource.Identity;
                SignalAnalyzerModel.IsConnected = true;
            }
            // This returns the combined flag, and exceptions from the driver's Connect propagate
            // to the caller.
            return IsConnected;
        }

        public override void Disconnect(Connection connection=null)
        {
            SignalAnalyzerModel.Driver.Close();
            SignalAnalyzerModel.IsConnected = false;
        }

        public override WaveformCapture CreateIQCapture()
        {
            var m = this.SignalAnalyzerModel;
            var wc = new PxiWaveformCapture(this.Ancestor<ApplicationBase>(), m.Frequency, m.TriggerSource, m.TriggerDelay, m.SampleRate, m.RefPowerMode, m.RefPower, m.CaptureLength, m.MirrorSpectrumEnabled);
            return wc;
        }

        public override Connection Build(Connection connection)
        {
            if (connection == null)
                connection = new Connection();

            connection.SignalAnalyzer = this.SignalAnalyzerModel.Driver as ISignalAnalyzer;
            return connection;
        }

        public override object CreateViewModel()
        {
            // The view model receives this capture model rather than only the analyzer model.
            return new SignalStudio.Hardware.Capture.VxtCaptureViewModel(this, this.Ancestor<ApplicationBase>().MatlabModel);
        }

        public override void UpdateToModel(InstrumentModel dest)
        {
            var t = dest as SignalAnalyzerModel;
            if (t != null)
            {
                // Unless dest already holds this list, dest adopts it and each same-named field on
                // dest receives this model's Setting object. The driver is shared regardless.
                if (t.SettingList != this.SignalAnalyzerModel.SettingList)
                {
                    t.UpdateSettingList(this.SignalAnalyzerModel.SettingList);
                    var typeItem = TypeCache.GetItem(t.GetType());

                    foreach (var s in this.SignalAnalyzerModel.SettingList)
                    {
                        var a = typeItem.GetFieldAccessor(s.Name);
                        a.SetValue(t, s);
                    }
                }
                t.Driver = this.SignalAnalyzerModel.Driver;
            }
        }

        public override double Frequency { get { return this.SignalAnalyzerModel.Frequency; } set { this.SignalAnalyzerModel.Frequency = value; } }
        /// <summary>
        /// The unchecked int cast makes lengths above int.MaxValue wrap around.
        /// </summary>
        public override long CaptureLength { get { return this.SignalAnalyzerModel.CaptureLength; } set { this.SignalAnalyzerModel.CaptureLength = (int)value; } }
        public override double SampleRate { get { return this.SignalAnalyzerModel.SampleRate; } set { this.SignalAnalyzerModel.SampleRate = value; } }
        public override SATriggerSource TriggerSource { get { return this.SignalAnalyzerModel.TriggerSource; } set { this.SignalAnalyzerModel.TriggerSource = value; } }
        public override double TriggerDelay { get { return this.SignalAnalyzerModel.TriggerDelay; } set { this.SignalAnalyzerModel.TriggerDelay = value; } }
        public override int RefPower { get { return this.SignalAnalyzerModel.RefPower; } set { this.SignalAnalyzerModel.RefPower = value; } }
        public override AutoManual RefPowerMode { get { return this.SignalAnalyzerModel.RefPowerMode; } set { this.SignalAnalyzerModel.RefPowerMode = value; } }
        public override string Address { get { return this.SignalAnalyzerModel.Address; } set { this.SignalAnalyzerModel.Address = value; } }
        public override bool MirrorSpectrumEnabled { get { return this.SignalAnalyzerModel.MirrorSpectrumEnabled; } set { this.SignalAnalyzerModel.MirrorSpectrumEnabled = value; } }

        public override bool CanSupportPowerServo()
        {
            return false;
        }
    }
}
