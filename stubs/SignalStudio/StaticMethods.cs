// Stand-in for the Signal Studio host framework: shared helper methods.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SignalStudio
{
    public static class StaticMethods
    {
        /// <summary>Makes the current thread use the invariant culture (numbers with '.' and no grouping).</summary>
        public static void UpdateCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The peak-to-average power ratio in dB and the average power in dBm of I/Q samples in volts on 50 ohm.
        /// </summary>
        public static void CalculatePAPR(Complex[] samples, out double papr, out double avg)
        {
            double sum = 0;
            double peak = 0;
            foreach (var sample in samples)
            {
                double power = sample.Real * sample.Real + sample.Imaginary * sample.Imaginary;
                sum += power;
                peak = Math.Max(peak, power);
            }

            double mean = sum / samples.Length;
            papr = 10 * Math.Log10(peak / mean);
            avg = 10 * Math.Log10(mean / 50) + 30;
        }

        /// <summary>The digits of the text, e.g. "19.50.123" gives "1950123".</summary>
        public static string ExtractNumber(string text)
        {
            return new string(text.Where(char.IsDigit).ToArray());
        }
    }
}
