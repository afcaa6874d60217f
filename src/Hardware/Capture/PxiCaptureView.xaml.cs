namespace SignalStudio.Hardware.Capture
{
    /// <summary>
    /// Interaction logic for PxiCaptureView.xaml
    /// </summary>
    public partial class PxiCaptureView
    {
        public PxiCaptureView()
            : base()
        {
            // Loads the XAML markup; the named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
