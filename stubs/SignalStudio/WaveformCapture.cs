// Stand-in for the Signal Studio host framework: a job that captures I/Q.
namespace SignalStudio
{
    /// <summary>
    /// Captures I/Q through a connection's signal analyzer into Output.
    /// </summary>
    public abstract class WaveformCapture
    {
        /// <summary>The I/Q the last Run captured.</summary>
        public Complex[] Output { get; protected set; }

        public abstract void Run(Connection connection = null);
    }
}
