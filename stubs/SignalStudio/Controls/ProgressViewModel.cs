// Stand-in for the Signal Studio host framework: the progress dialog that runs a lengthy action.
using System;
using Caliburn.Micro;

namespace SignalStudio.Controls
{
    /// <summary>
    /// A dialog that runs Action while it is shown; CancelAction runs if the user cancels.
    /// </summary>
    public class ProgressViewModel : Screen
    {
        /// <summary>The work; its argument is this dialog.</summary>
        public Action<object> Action { get; set; }

        public Action<object> CancelAction { get; set; }

        public bool CancelVisible { get; set; }

        /// <summary>Shows the dialog through the given show method (e.g. vw => Loader.ShowDialog(vw)).</summary>
        public void Do(Action<object> show)
        {
            show(this);
        }
    }
}
