namespace SignalStudio.Hardware.Capture
{
    /// <summary>
    /// Interaction logic for VxtCaptureView.xaml
    /// </summary>
    public partial class VxtCaptureView
    {
        public VxtCaptureView()
            : base()
        {
            // Builds the elements declared in the XAML; don't touch them before this line.
            InitializeComponent();
        }
    }
}
