// Stand-in for the Signal Studio host framework: the buttons of a message box.
namespace SignalStudio.Framework
{
    public enum MessageBoxOptions
    {
        Ok,
    }
}
