// Stand-in for the Signal Studio host framework: the dialog that names a variable of the MATLAB workspace.
namespace SignalStudio.Controls
{
    /// <summary>
    /// A dialog in which the user names a variable of the MATLAB workspace.
    /// </summary>
    public class VariableBrowserViewModel
    {
        public VariableBrowserViewModel(MatlabModel matlabModel)
        {
            MatlabModel = matlabModel;
        }

        public MatlabModel MatlabModel { get; }

        public string VariableName { get; set; }
    }
}
