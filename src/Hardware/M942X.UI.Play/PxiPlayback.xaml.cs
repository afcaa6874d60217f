using System.Windows.Controls;

namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// Interaction logic for PxiPlayback.xaml
    /// </summary>
    public partial class PxiPlaybackView : UserControl
    {
        public PxiPlaybackView()
        {
            this.InitializeComponent();
        }
    }
}
