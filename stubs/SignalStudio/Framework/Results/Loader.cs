// Stand-in for the Signal Studio host framework: showing dialogs and message boxes, here on the console.
using System;
using SignalStudio.Controls;

namespace SignalStudio.Framework.Results
{
    public static class Loader
    {
        /// <summary>
        /// Shows a dialog. A progress dialog runs its action (an exception it throws goes to the log);
        /// a variable browser asks for the variable name on the console (no name: cancelled).
        /// </summary>
        public static bool? ShowDialog(object dialog)
        {
            if (dialog is ProgressViewModel progress)
            {
                try
                {
                    progress.Action?.Invoke(progress);
                }
                catch (Exception exception)
                {
                    Singleton<Log>.Instance.Error(exception);
                }

                return true;
            }

            if (dialog is VariableBrowserViewModel browser)
            {
                Console.Out.Write("Variable name: ");
                var name = Console.In.ReadLine();
                if (string.IsNullOrWhiteSpace(name))
                {
                    return false;
                }

                browser.VariableName = name.Trim();
                return true;
            }

            return true;
        }

        public static void ShowMessageBox(string message, string caption = "", MessageBoxOptions options = MessageBoxOptions.Ok)
        {
            Console.Out.WriteLine(string.IsNullOrEmpty(caption) ? message : caption + ": " + message);
        }
    }
}
