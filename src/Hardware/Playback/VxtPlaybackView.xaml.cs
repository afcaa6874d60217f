using System.Windows.Controls;

namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// Interaction logic for VxtPlaybackView.xaml
    /// </summary>
    public partial class VxtPlaybackView : UserControl
    {
        public VxtPlaybackView()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
