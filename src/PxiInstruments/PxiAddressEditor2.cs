/*
 * The same drop-down address editor, but filled from live discovery instead of a configuration
 * file. It runs InstrumentDiscovery through its singleton, opens a PXI session for each discovered
 * address that starts with PXI, and keeps the addresses whose model name fits the module filter
 * given to the constructor. Discovered entries use image index 1 and recent addresses use index 2.
 * The return rule matches PxiAddressEditor: the first selected item's text, or the base result.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System;
using System.Windows.Forms.Design;

namespace SignalStudio.PxiInstruments
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class PxiAddressEditor2 : UITypeEditor
    {

        private string module = "AgM938x";

        public IList<TextModel> RecentAddresses { get; set; }
        public PxiAddressEditor2(String moduleName)
        {
            module = moduleName;
        }


        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider,
            object value)
        {


            var svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (svc == null) return base.EditValue(context, provider, value);

            IviDriverSession iviDriverSession = new IviDriverSession();

            var txt = new AddressDropDownControl();

            // IsFirst is set on the shared singleton right before every Do call, so the flag stays
            // set for any other user of that instance.
            Singleton<InstrumentDiscovery>.Instance.IsFirst = true;
            IEnumerable<string> firstInstrument = Singleton<InstrumentDiscovery>.Instance.Do();


            // A null discovery result adds no discovered entries, but the recent addresses are
            // still listed.
            if (firstInstrument != null)
            {
                foreach (var instrumentIdentityString in firstInstrument)
                {
                    // Upper-casing makes the PXI prefix check case-insensitive.
                    if (instrumentIdentityString.ToUpper().StartsWith("PXI"))
                    {
                        // A session is opened only to read ModelName. There is no try block here,
                        // so an exception while opening it propagates out of EditValue.
                        Keysight.Visa.PxiSession pxiSession = new Keysight.Visa.PxiSession(instrumentIdentityString);
                        // Both the module and the model name are upper-cased, so every comparison
                        // is case-insensitive. The generator filter also requires SOURCE in the
                        // model name.
                        if (module.ToUpper().Contains("M942XA"))
                        {
                            if ((pxiSession.ModelName.ToUpper().Contains("M9421A") || pxiSession.ModelName.ToUpper().Contains("M9420A")) && pxiSession.ModelName.ToUpper().Contains("SOURCE"))
                            {
                                var command = new System.Windows.Forms.ListViewItem(instrumentIdentityString, 1);
                                txt.ListView.Items.Add(command);
                            }
                        }
                        else
                            if ((module.ToUpper().Contains("M9300A")) && (pxiSession.ModelName.ToUpper().Contains("M9300A")))
                        {
                            var command = new System.Windows.Forms.ListViewItem(instrumentIdentityString, 1);
                            txt.ListView.Items.Add(command);
                        }
                    }
                }
            }


            if (RecentAddresses != null)
            {
                foreach (string command in RecentAddresses.Select(x => x.Text))
                {
                    var newCommmand = new System.Windows.Forms.ListViewItem(command, 2);
                    txt.ListView.Items.Add(newCommmand);
                }
            }

            // This will fire when in the dropdown user clicks an item.
            txt.ListView.Click += (object sender, EventArgs e) => { svc.CloseDropDown(); };
            // Display it.
            svc.DropDownControl(txt);


            // DropDownControl has already returned, so the list is closed by now. With no item
            // selected, the base editor's result is returned.
            if (txt.ListView.SelectedItems.Count > 0)
            {
                return (String)txt.ListView.SelectedItems[0].Text; // just to be safe
            }
            else
            {
                return base.EditValue(context, provider, value);
            }
        }
    }
}
