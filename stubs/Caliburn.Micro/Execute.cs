// Stand-in for Caliburn.Micro (2.x/3.x API): Execute.
using System;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Runs actions on the UI thread. There is no UI thread here, so the action runs at once on the caller's thread.
    /// </summary>
    public static class Execute
    {
        public static Task OnUIThreadAsync(this System.Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception exception)
            {
                return Task.FromException(exception);
            }
        }
    }
}
