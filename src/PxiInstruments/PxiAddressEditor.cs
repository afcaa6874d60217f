/*
 * A property-grid drop-down editor. It lists the driver session names from the IVI configuration
 * store XML whose software module name equals the module given to the constructor, then the recent
 * addresses. EditValue fills an AddressDropDownControl, shows it through the editor service, and
 * returns the text of the first selected item, or the base result when nothing is selected. Errors
 * while reading the store are caught and ignored, so the list then holds whatever was added before
 * the error, followed by the recent addresses.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;

using System.Xml;




namespace SignalStudio.PxiInstruments
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class PxiAddressEditor : UITypeEditor
    {

        /// <summary>
        /// Always replaced by the constructor argument. Session entries are matched against it with
        /// exact, case-sensitive string equality.
        /// </summary>
        private string module = "AgM938x";

        public IList<TextModel> RecentAddresses { get; set; }
        public PxiAddressEditor(String moduleName)
        {
            module = moduleName;
        }


        /// <summary>
        /// The DropDown style makes the grid show an arrow that opens an inline list rather than a
        /// modal dialog.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider,
            object value)
        {


            // With no editor service, for example outside a property grid, editing falls back to
            // the base behaviour.
            var svc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (svc == null)    return base.EditValue(context, provider, value);

            IviDriverSession iviDriverSession = new IviDriverSession();

            var txt = new AddressDropDownControl();

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external DTDs and entities are not fetched during Load.
                doc.XmlResolver = null;

                doc.Load(@"C:\ProgramData\IVI Foundation\IVI\IviConfigurationStore.xml");

                XmlElement root = doc.DocumentElement;
                // GetElementsByTagName searches all descendants, not only direct children, so
                // nested DriverSessions elements are found as well.
                XmlNodeList driverSessionsList = root.GetElementsByTagName("DriverSessions");
                foreach (XmlNode nd in driverSessionsList)
                {
                    XmlNodeList driverSession = ((XmlElement)nd).GetElementsByTagName("IviDriverSession");
                    foreach (XmlNode node in driverSession)
                    {
                        // Only direct children named Name, SoftwareModuleName or DriverSetup are
                        // read, matched by exact element name; any other child is ignored.
                        foreach (XmlNode childNode in node)
                        {
                            if (childNode.Name == "Name")
                            {
                                iviDriverSession.Name = childNode.InnerText;
                            }
                            if (childNode.Name == "SoftwareModuleName")
                            {
                                iviDriverSession.SoftwareModuleName = childNode.InnerText;
                            }
                            if (childNode.Name == "DriverSetup")
                            {
                                iviDriverSession.DriverSetup = childNode.InnerText;
                            }

                        }

                        if (iviDriverSession.SoftwareModuleName == module) // switch depending on the caller
                        {
                            // Uses image index 2, the same icon given to recent addresses.
                            var command = new System.Windows.Forms.ListViewItem(iviDriverSession.Name, 2);
                            txt.ListView.Items.Add(command);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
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


            // DropDownControl blocks until the list closes, so the selection is read only
            // afterwards. If the list is dismissed without choosing an item, the base editor's
            // result is returned.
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
