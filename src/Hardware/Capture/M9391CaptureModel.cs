/*
 * Registers an exported capture model for the M9391A PXIe analyzer. Its constructor sets the names
 * and the expected identity, installs an M9391 driver that logs to the analyzer model's Log, and
 * sets an AgM9391 address editor.
 */
using SignalStudio.PxiInstruments;
using System.ComponentModel.Composition;

namespace SignalStudio.Hardware.Capture
{
    [Export(typeof(CaptureModel))]
    public class M9391CaptureModel : PxiCaptureModel
    {
        public M9391CaptureModel()
            : base()
        {
            DisplayName = "M9391A PXIe VSA";
            Name = "M9391";

            SignalAnalyzerModel.IdentitySetting.Init("Keysight, M9391A");
            this.SignalAnalyzerModel.Driver = new M9391();
            this.SignalAnalyzerModel.Driver.Log = this.SignalAnalyzerModel.Get<Log>();

            this.SignalAnalyzerModel.AddressSetting.Editor = new PxiAddressEditor("AgM9391");
        }
    }
}
