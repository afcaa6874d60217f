/*
 * Registers an exported capture model for the M9393A PXIe analyzer. The constructor sets its names
 * and expected identity, attaches an M9393 driver that writes to the analyzer model's Log, and
 * installs an AgM9393 PXI address editor.
 */
using SignalStudio.PxiInstruments;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace SignalStudio.Hardware.Capture
{
    [Export(typeof(CaptureModel))]
    public class M9393CaptureModel : PxiCaptureModel
    {
        public M9393CaptureModel()
            : base()
        {
            DisplayName = "M9393A PXIe VSA";
            Name = "M9393";

            SignalAnalyzerModel.IdentitySetting.Init("Keysight, M9393A");
            this.SignalAnalyzerModel.Driver = new M9393();
            this.SignalAnalyzerModel.Driver.Log = this.SignalAnalyzerModel.Get<Log>();

            this.SignalAnalyzerModel.AddressSetting.Editor = new PxiAddressEditor("AgM9393");
        }
    }
}
