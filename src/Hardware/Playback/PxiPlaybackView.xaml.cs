using System.Windows.Controls;

namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// Interaction logic for PxiPlaybackView.xaml
    /// </summary>
    public partial class PxiPlaybackView : UserControl
    {
        public PxiPlaybackView()
        {
            // Loads the XAML-defined content; the view has no logic of its own.
            this.InitializeComponent();
        }
    }
}
