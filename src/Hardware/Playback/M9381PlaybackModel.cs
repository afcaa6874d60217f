/*
 * Exports, through MEF as a PlaybackModel, a PxiPlaybackModel variant that uses the M938X driver,
 * its own identity and address editor, and Sequence 5.
 */
namespace SignalStudio.Hardware.Playback
{
    [System.ComponentModel.Composition.Export(typeof(PlaybackModel))]
    public class M9381PlaybackModel : PxiPlaybackModel
    {
        public M9381PlaybackModel()
        {
            this.Name = "PxiVsg";
            this.DisplayName = "M9381A PXIe VSG";
            this.Sequence = 5;
            this.SignalGeneratorModel.IdentitySetting.Init("Keysight, M9381A");
            this.SignalGeneratorModel.Driver = new SignalStudio.PxiInstruments.M938X();
            this.SignalGeneratorModel.AddressSetting.Editor = new SignalStudio.PxiInstruments.PxiAddressEditor("AgM938x");
        }
    }
}
