/*
 * A base capture model for PXI analyzers that owns a SignalAnalyzerModel held in a setting and
 * forwards capture parameters, coupling and connection state to it. Connect and Disconnect drive
 * that model's driver directly and keep its IsConnected flag in step. Build hands the same driver
 * to a Connection as its ISignalAnalyzer. Subclass constructors install the concrete driver and
 * identity after this constructor has created the analyzer model and set the front-panel trigger
 * default.
 */
using SignalStudio.Hardware.Capture;
using SignalStudio.PxiInstruments;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SignalStudio
{
    public class PxiCaptureModel : CaptureModel
    {
        /// <summary>
        /// The field initializer runs before any constructor body, so the analyzer model already
        /// exists for this constructor and for subclass constructors.
        /// </summary>
        public Setting<SignalAnalyzerModel> SignalAnalyzerModelSetting = ModelBase.CreateModelSetting<PxiCaptureModel, SignalAnalyzerModel>(x => x.SignalAnalyzerModel).Init(new SignalAnalyzerModel());
        public SignalAnalyzerModel SignalAnalyzerModel
        {
            get { return SignalAnalyzerModelSetting.Value; }
            set { SignalAnalyzerModelSetting.Value = value; }
        }

        public override bool IsConnected => SignalAnalyzerModel.IsConnected;
        public override bool IsScpi => false;

        public PxiCaptureModel()
        {
            Sequence = 1;
            this.SignalAnalyzerModel.TriggerSourceSetting.Init(SATriggerSource.FrontPanel);
        }

        public override IEnumerable<InstrumentModel> SubModels()
        {
            yield return this.SignalAnalyzerModel;
        }

        public override void Couple(Setting currentSetting)
        {
            this.SignalAnalyzerModel.Couple(currentSetting);
        }

        public override bool Connect(Connection connection=null)
        {
            // A driver that is already connected is left alone. Otherwise the model connects to
            // the address, copies the hardware identity and sets the flag. Driver exceptions are
            // not caught here.
            if (!this.SignalAnalyzerModel.Driver.IsConnected())
            {
                this.SignalAnalyzerModel.Driver.Connect(this.SignalAnalyzerModel.Address);
                this.SignalAnalyzerModel.Identity = this.SignalAnalyzerModel.Driver.HardwareResource.Identity;
                this.SignalAnalyzerModel.IsConnected = true;
            }
            return this.IsConnected;
        }

        public override void Disconnect(Connection connection=null)
        {
            this.SignalAnalyzerModel.Driver.Close();
            this.SignalAnalyzerModel.IsConnected = false;
        }

        public override WaveformCapture CreateIQCapture()
        {
            var m = this.SignalAnalyzerModel;
            // The settings are read when this call is made, so later changes to the analyzer model
            // do not affect a capture that was already created.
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
            return new PxiCaptureViewModel(this.SignalAnalyzerModel, this.Ancestor<ApplicationBase>().MatlabModel);
        }

        public override void UpdateToModel(InstrumentModel dest)
        {
            var t = dest as SignalAnalyzerModel;
            if (t != null)
            {
                // The reference comparison skips the copy when dest already holds this list.
                // Otherwise dest adopts the list, and each same-named field of dest is set through
                // the type cache to this model's Setting object, so both models share those
                // instances. The driver is shared in every case.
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
        /// The unchecked cast keeps only the low 32 bits, so lengths above int.MaxValue wrap
        /// around.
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
