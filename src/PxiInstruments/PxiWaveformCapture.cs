/*
 * Captures one block of I/Q samples from a signal analyzer. The constructor stores the capture
 * settings, Run passes the connection's analyzer to Capture and keeps the samples in Output, and
 * Capture applies frequency, sample rate, trigger source, trigger delay and length before it
 * ranges the analyzer and captures. With mirroring on, each sample is conjugated, which flips the
 * spectrum about the center frequency.
 */
namespace SignalStudio.PxiInstruments
{
    /// <summary>
    /// Captures I/Q from the connection's PXI analyzer with the capture model's settings.
    /// </summary>
    public class PxiWaveformCapture : WaveformCapture
    {
        private readonly double frequency;
        private readonly SATriggerSource triggerSource;
        private readonly double triggerDelay;
        private readonly double sampleRate;
        private readonly AutoManual refPowerMode;
        private readonly int refPower;
        private readonly int captureLength;
        private readonly bool mirrorSpectrumEnabled;

        public PxiWaveformCapture(ApplicationBase application, double frequency, SATriggerSource triggerSource, double triggerDelay, double sampleRate, AutoManual refPowerMode, int refPower, int captureLength, bool mirrorSpectrumEnabled)
        {
            this.frequency = frequency;
            this.triggerSource = triggerSource;
            this.triggerDelay = triggerDelay;
            this.sampleRate = sampleRate;
            this.refPowerMode = refPowerMode;
            this.refPower = refPower;
            this.captureLength = captureLength;
            this.mirrorSpectrumEnabled = mirrorSpectrumEnabled;
        }

        public override void Run(Connection connection = null)
        {
            this.Output = this.Capture(connection.SignalAnalyzer);
        }

        /// <summary>
        /// Sets the analyzer up, auto-ranges it when the reference power mode is auto, else ranges it for the reference power, and captures.
        /// </summary>
        public Complex[] Capture(ISignalAnalyzer analyzer)
        {
            // Tuning, rate, trigger and length reach the analyzer before ranging, so AutoRange
            // works on the same settings the capture then uses, and it is passed the same sample
            // rate and capture length.
            analyzer.Frequency = this.frequency;
            analyzer.SampleRate = this.sampleRate;
            analyzer.TriggerSource = this.triggerSource;
            analyzer.TriggerDelay = this.triggerDelay;
            analyzer.CaptureLength = this.captureLength;
            if (this.refPowerMode == AutoManual.Auto)
                analyzer.AutoRange(this.sampleRate, this.captureLength);
            else
                analyzer.AdjustRange(this.refPower, 0);

            var data = analyzer.Capture(this.captureLength);
            // Negating Q turns each sample into its conjugate, e.g. 0.3+0.4j becomes 0.3-0.4j, so
            // a tone 1 MHz above the center frequency shows 1 MHz below it.
            if (this.mirrorSpectrumEnabled)
            {
                for (int i = 0; i < data.Length; i++)
                    data[i].Imaginary = -data[i].Imaginary;
            }
            return data;
        }
    }
}
