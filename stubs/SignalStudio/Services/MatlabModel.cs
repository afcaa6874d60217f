// Stand-in for the Signal Studio host framework: the MATLAB workspace, here one MAT-file per variable in the working folder.
using System.IO;
using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// The MATLAB workspace: each variable is kept as &lt;name&gt;.mat in the working folder.
    /// </summary>
    public class MatlabModel
    {
        private readonly MatlabService service = new MatlabService();

        /// <summary>The MATLAB automation server.</summary>
        public MatlabService Service()
        {
            return service;
        }

        public void PutComplexArray(string name, Complex[] samples)
        {
            new IQMatlabFile(FileOf(name), name).WriteComplex64(samples);
        }

        public Complex[] GetComplexArray(string name)
        {
            return new IQMatlabFile(FileOf(name), name).ReadComplex64();
        }

        private static string FileOf(string name)
        {
            return Path.GetFullPath(name + ".mat");
        }
    }

    /// <summary>
    /// The MATLAB automation server; the workspace of files needs no server, so it is always started.
    /// </summary>
    public class MatlabService
    {
        public bool Started
        {
            get { return true; }
        }
    }
}
