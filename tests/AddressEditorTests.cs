/*
 * Runs the instrument address editors through the example's "address" job, answering them on the
 * console, and checks both what each editor lists and what ends up in the model. The list of
 * logical names depends on the current folder, so the tests switch folders.
 */
using System.Collections.Generic;
using System.IO;
using SignalStudio;
using Xunit;

namespace PxiInstruments.Tests
{
    public class AddressEditorTests
    {
        /// <summary>
        /// Opens the model's address editors as the example's property grid does, answering with the addresses;
        /// leaves out the line that Mono's WinForms may print when Xlib refuses the locale modifiers.
        /// </summary>
        private static string Edit(ModelBase model, string answer)
        {
            // Presetting "old" shows whether a choice was applied: an answer that is not taken
            // leaves "Address = old" in the printed result.
            Example.Jobs.Instrument(model).Address = "old";
            return Host.OnConsole(() => System.Console.WriteLine(Example.Jobs.Run(model, "address", new Queue<string>())), answer)
                .Replace("Could not set X locale modifiers\n", "");
        }

        [Fact]
        public void PxiAddressEditorOffersTheModulesLogicalNamesFromTheConfigurationStore()
        {
            Directory.SetCurrentDirectory(Host.Folder);

            // In Host.Folder the M9393A editor lists VSA2, and choosing it becomes the address.
            Assert.Equal("listed: VSA2\nchoice: Address = VSA2\n", Edit(Host.Capture("M9393A PXIe VSA", ""), "VSA2"));

            // The current directory is process-wide, so the finally puts Host.Folder back for the
            // other tests.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Host.Folder, "no store")).FullName);
            try
            {
                // With no store in the folder the list is empty, and the answer VSA1 is not
                // applied.
                Assert.Equal("listed: \nchoice: Address = old\n", Edit(Host.Capture("M9391A PXIe VSA", ""), "VSA1"));
            }
            finally
            {
                Directory.SetCurrentDirectory(Host.Folder);
            }
        }

        [Fact]
        public void PxiAddressEditor2OffersTheDiscoveredTransceiversAndReferenceModules()
        {
            // The VXT has two editors. The first lists only the transceiver PXI13, so the answer
            // PXI14 leaves Address at "old". The second lists PXI14 as a reference module and sets
            // ReferenceModuleAddress.
            var output = Edit(Host.Capture("M942XA VXT", ""), "PXI14::0-0.0::INSTR\nPXI14::0-0.0::INSTR");

            Assert.Equal("listed: PXI13::0-0.0::INSTR\nchoice: listed: PXI14::0-0.0::INSTR\nchoice: Address = old\nReferenceModuleAddress = PXI14::0-0.0::INSTR\n", output);
        }
    }
}
