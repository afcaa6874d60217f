using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SignalStudio;

namespace Example
{
    /// <summary>
    /// The property grid's drop-down for an address editor: prints the addresses the editor lists, and selects the one
    /// named on the console (none named or not listed: nothing is chosen and the value stays).
    /// </summary>
    public class AddressDropDown : IServiceProvider, IWindowsFormsEditorService
    {
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        }

        public void DropDownControl(Control control)
        {
            var list = ((AddressDropDownControl)control).ListView;
            Console.Out.WriteLine("listed: " + string.Join(", ", list.Items.Cast<ListViewItem>().Select(x => x.Text)));
            Console.Out.Write("choice: ");
            var choice = Console.In.ReadLine()?.Trim();
            control.CreateControl();
            var item = list.Items.Cast<ListViewItem>().FirstOrDefault(x => x.Text == choice);
            if (item != null)
                item.Selected = true;
        }

        public void CloseDropDown()
        {
        }

        public DialogResult ShowDialog(Form dialog)
        {
            return DialogResult.None;
        }
    }
}
