// Stand-in for Caliburn.Micro (2.x/3.x API): Screen and ActivationEventArgs.
using System;

namespace Caliburn.Micro
{
    /// <summary>
    /// A view model with a display name and an activation life cycle that its conductor drives.
    /// </summary>
    public class Screen : PropertyChangedBase
    {
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        /// <summary>Called by the conductor when the screen is shown.</summary>
        public void Activate()
        {
            OnActivate();
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }

    /// <summary>
    /// The arguments of an activation event.
    /// </summary>
    public class ActivationEventArgs : EventArgs
    {
    }
}
