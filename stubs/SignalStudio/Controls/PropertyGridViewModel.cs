// Stand-in for the Signal Studio host framework: the property grid that shows a model's settings.
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace SignalStudio.Controls
{
    /// <summary>
    /// The settings a property grid shows.
    /// </summary>
    public class PropertyGridViewModel : PropertyChangedBase
    {
        public PropertyGridViewModel(IEnumerable<Setting> settings)
        {
            Settings = settings.ToList();
        }

        public IList<Setting> Settings { get; }

        /// <summary>Tells the grid to show the settings anew (e.g. after a connect changed their values and limits).</summary>
        public void UpdateGui()
        {
            NotifyOfPropertyChange(() => Settings);
        }
    }
}
