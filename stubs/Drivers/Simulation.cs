// Stand-in for the PXI hardware: the one description of the simulated PXI system that the simulated
// VISA layer, the trigger manager, the chassis driver and the simulated modules read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PxiSimulation
{
    #region Description

    /// <summary>
    /// One module (or the chassis) of the simulated PXI system.
    /// </summary>
    public class SimulatedModule
    {
        public string Resource { get; set; }
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string key] => Fields.TryGetValue(key, out var value) ? value : string.Empty;
        public string Model => this["model"];
        public int Slot => int.TryParse(this["slot"], out var slot) ? slot : 0;
        public string Options => this["options"];
        public double Level => double.TryParse(this["level"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var level) ? level : -100;
        public int InitializeTime => int.TryParse(this["init"], out var time) ? time : 0;
        public string ModelName => (Model + " " + this["desc"].Replace('_', ' ')).Trim();
        public IEnumerable<string> Names => this["names"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>The modules of a multi-module instrument as (model, slot); the module itself when it has none.</summary>
        public IEnumerable<KeyValuePair<string, int>> Parts =>
            string.IsNullOrEmpty(this["parts"])
                ? new[] { new KeyValuePair<string, int>(Model, Slot) }
                : this["parts"].Split(',').Select(p => p.Split(':')).Select(p => new KeyValuePair<string, int>(p[0], int.Parse(p[1])));
    }

    /// <summary>
    /// The simulated PXI system, read from the file named by PXI_SIMULATION (default: pxi-system.txt beside this assembly, not its shadow copy).
    /// </summary>
    public static class SimulatedSystem
    {
        public const string Variable = "PXI_SIMULATION";

        public static string Path
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(Variable);
                return string.IsNullOrEmpty(path)
                    ? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(SimulatedSystem).Assembly.CodeBase).LocalPath), "pxi-system.txt")
                    : path;
            }
        }

        /// <summary>Every entry of the description, read anew each time so that a changed description is seen.</summary>
        public static List<SimulatedModule> Entries()
        {
            var entries = new List<SimulatedModule>();
            foreach (var raw in File.ReadAllLines(Path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var entry = new SimulatedModule { Resource = words[0] };
                int first = 1;
                if (words[0] == "chassis")
                {
                    entry.Fields["kind"] = "chassis";
                    entry.Resource = words[1];
                    first = 2;
                }
                foreach (var word in words.Skip(first))
                {
                    var i = word.IndexOf('=');
                    if (i > 0)
                        entry.Fields[word.Substring(0, i)] = word.Substring(i + 1);
                }
                entries.Add(entry);
            }
            return entries;
        }

        public static IEnumerable<SimulatedModule> Modules => Entries().Where(e => e["kind"] != "chassis");

        public static SimulatedModule Chassis => Entries().FirstOrDefault(e => e["kind"] == "chassis");

        /// <summary>The module at a VISA resource name or IVI logical name, or null.</summary>
        public static SimulatedModule Find(string resourceOrName)
        {
            var key = (resourceOrName ?? string.Empty).Trim();
            return Modules.FirstOrDefault(m => string.Equals(m.Resource, key, StringComparison.OrdinalIgnoreCase)
                || m.Names.Any(n => string.Equals(n, key, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Finds the module a driver opens, as a driver's Initialize does: throws when the resource does not
        /// exist or its model is not one of the models the driver drives.
        /// </summary>
        public static SimulatedModule Open(string resourceOrName, params string[] models)
        {
            var module = Find(resourceOrName);
            if (module == null)
                throw new System.Runtime.InteropServices.COMException("Resource not found: '" + resourceOrName + "'. The resource name or IVI logical name is not valid.", unchecked((int)0xBFFA0011));
            if (!models.Any(m => module.Model.StartsWith(m, StringComparison.OrdinalIgnoreCase)))
                throw new System.Runtime.InteropServices.COMException("Instrument model " + module.Model + " at '" + resourceOrName + "' is not supported by this driver.", unchecked((int)0xBFFA0008));
            return module;
        }
    }

    #endregion

    #region Signals

    /// <summary>
    /// The test signal an analyzer receives, and the power arithmetic the simulated modules share.
    /// I/Q samples are volts on 50 ohm: power in watts is mean(I^2 + Q^2) / 50.
    /// </summary>
    public static class TestSignal
    {
        /// <summary>Offset of the received tone from the centre frequency, in Hz.</summary>
        public const double ToneOffset = 1e6;

        public static double VoltsOf(double dBm) => Math.Sqrt(50 * Math.Pow(10, (dBm - 30) / 10));

        /// <summary>
        /// Interleaved I/Q of a tone at ToneOffset from the centre (plus a frequency offset), sampled at sampleRate,
        /// at the given level. An offset at or past Nyquist leaves only the noise floor.
        /// </summary>
        public static double[] IQ(int samples, double sampleRate, double offset, double levelDbm)
        {
            var data = new double[2 * samples];
            double f = ToneOffset - offset;
            double a = Math.Abs(f) < sampleRate / 2 ? VoltsOf(levelDbm) : VoltsOf(-150);
            for (int i = 0; i < samples; i++)
            {
                double phase = 2 * Math.PI * f * i / sampleRate;
                data[2 * i] = a * Math.Cos(phase);
                data[2 * i + 1] = a * Math.Sin(phase);
            }
            return data;
        }
    }

    /// <summary>
    /// The instrument waveform file the host exports and the simulated generators upload: interleaved big-endian
    /// 16-bit I, Q pairs, no header, full scale 32767 = 1.0.
    /// </summary>
    public static class WaveformFile
    {
        /// <summary>The file's interleaved I/Q at full scale 1.0, or null when it does not hold whole I/Q pairs.</summary>
        public static double[] Read(string fileName)
        {
            var bytes = File.ReadAllBytes(fileName);
            if (bytes.Length % 4 != 0)
                return null;
            var iq = new double[bytes.Length / 2];
            for (int i = 0; i < iq.Length; i++)
                iq[i] = (short)((bytes[2 * i] << 8) | bytes[2 * i + 1]) / 32767.0;
            return iq;
        }

        /// <summary>The RMS magnitude of interleaved I/Q; 0 for none.</summary>
        public static double Rms(double[] iq) => iq.Length == 0 ? 0 : Math.Sqrt(iq.Sum(v => v * v) / (iq.Length / 2));
    }

    #endregion
}
