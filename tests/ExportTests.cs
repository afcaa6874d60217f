/*
 * Checks that composing the plug-in as the example program does exports three capture models, two
 * playback models and six instrument drivers, by name.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace PxiInstruments.Tests
{
    public class ExportTests
    {
        [Fact]
        public void ComposingThePlugInYieldsItsModelsAndDrivers()
        {
            var container = Example.Program.Compose();

            Assert.Equal(new[] { "M9391A PXIe VSA", "M9393A PXIe VSA", "M942XA VXT" }, container.GetExportedValues<CaptureModel>().Select(x => x.DisplayName).OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(new[] { "M9381A PXIe VSG", "M942XA VXT" }, container.GetExportedValues<PlaybackModel>().Select(x => x.DisplayName).OrderBy(x => x, StringComparer.Ordinal));
            // Ordinal ordering puts upper case before lower case, so "M942XVsg" sorts ahead of
            // "M942xVsa".
            Assert.Equal(new[] { "M938X", "M9391", "M9393", "M939X", "M942XVsg", "M942xVsa" }, container.GetExportedValues<Instrument>().Select(x => x.GetType().Name).OrderBy(x => x, StringComparer.Ordinal));
        }
    }
}
