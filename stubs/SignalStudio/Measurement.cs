// Stand-in for the Signal Studio host framework: what a measurement asks of an instrument.
using System.Collections.Generic;

namespace SignalStudio
{
    /// <summary>
    /// The sample rate, bandwidth and length of a waveform that an instrument must play or capture.
    /// </summary>
    public class WaveformProfile
    {
        /// <summary>The sample rate in Hz.</summary>
        public double SampleRate { get; set; }

        /// <summary>The occupied bandwidth in Hz.</summary>
        public double WaveformBandwidth { get; set; }

        /// <summary>The number of samples.</summary>
        public long SampleLength { get; set; }
    }

    /// <summary>
    /// The channels of an adjacent channel power measurement.
    /// </summary>
    public class AcpParameter
    {
        /// <summary>Offset frequency (Hz) to integration bandwidth (Hz), lower channels, main channel, upper channels.</summary>
        public Dictionary<double, double> Offsets { get; set; } = new Dictionary<double, double>();
    }
}
