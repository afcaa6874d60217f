using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SignalStudio;
using SignalStudio.PxiInstruments;
using Xunit;

namespace PxiInstruments.Tests
{
    public class AddressEditorTests
    {
        /// <summary>The property grid's drop-down service: records what the editor offers and picks the first.</summary>
        private class DropDown : IWindowsFormsEditorService, IServiceProvider
        {
            public string[] Offered = new string[0];

            public object GetService(Type serviceType) => this;

            public void DropDownControl(Control control)
            {
                var list = ((AddressDropDownControl)control).ListView;
                Offered = list.Items.Cast<ListViewItem>().Select(x => x.Text).ToArray();
                control.CreateControl();
                if (list.Items.Count > 0)
                    list.Items[0].Selected = true;
            }

            public void CloseDropDown()
            {
            }

            public DialogResult ShowDialog(Form dialog) => DialogResult.None;
        }

        [Theory]
        [InlineData("AgM9391", "VSA1")]
        [InlineData("AgM938x", null)]
        public void PxiAddressEditorOffersTheModulesLogicalNames(string module, string offered)
        {
            System.IO.Directory.SetCurrentDirectory(Host.Folder);
            var dropDown = new DropDown();

            var value = new PxiAddressEditor(module).EditValue(null, dropDown, "old");

            Assert.Equal(offered == null ? new string[0] : new[] { offered }, dropDown.Offered);
            Assert.Equal(offered ?? "old", value);
        }

        [Theory]
        [InlineData("M942XA", "PXI13::0-0.0::INSTR")]
        [InlineData("M9300A", "PXI14::0-0.0::INSTR")]
        public void PxiAddressEditor2OffersTheDiscoveredModules(string module, string offered)
        {
            var dropDown = new DropDown();

            var value = new PxiAddressEditor2(module).EditValue(null, dropDown, "old");

            Assert.Equal(new[] { offered }, dropDown.Offered);
            Assert.Equal(offered, value);
        }
    }
}
