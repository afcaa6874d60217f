// Stand-in for the Signal Studio host framework: what the instrument address editors of the property grid use.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SignalStudio
{
    /// <summary>
    /// A line of text, e.g. a recently used address.
    /// </summary>
    public class TextModel
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// The drop-down of an address editor: a list of addresses to pick from.
    /// </summary>
    public class AddressDropDownControl : UserControl
    {
        public AddressDropDownControl()
        {
            ListView = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false };
            Controls.Add(ListView);
        }

        public ListView ListView { get; }
    }

    /// <summary>
    /// Finds the VISA instrument resources of the system.
    /// </summary>
    public class InstrumentDiscovery
    {
        private List<string> found;

        /// <summary>Set to make the next Do() search anew instead of returning the previous result.</summary>
        public bool IsFirst { get; set; }

        public IEnumerable<string> Do()
        {
            if (IsFirst || found == null)
            {
                found = Ivi.Visa.GlobalResourceManager.Find("?*INSTR").ToList();
                IsFirst = false;
            }

            return found;
        }
    }
}
