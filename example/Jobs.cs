/*
 * Runs one named job step against a capture or playback model and returns a line of text for the
 * caller to print. Program hands each argument that is not a setting to Run, together with the
 * queue of the arguments still to come. Steps that take operands dequeue them from that queue, so
 * the caller's loop never sees those operands as steps. Every call resolves the instrument model
 * and builds a connection first, then dispatches on the step name. Some steps, such as capture,
 * use the capture model, while play, trig, et and options use the playback model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;

namespace Example
{
    /// <summary>
    /// The jobs the host runs on a capture or playback model, each as the host calls it.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// Both branches take the first sub-model. A model that is neither capture nor playback
        /// fails the cast, and a model with no sub-models makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static InstrumentModel Instrument(ModelBase model)
        {
            return model is CaptureModel capture ? capture.SubModels().First() : ((PlaybackModel)model).SubModels().First();
        }

        public static string Run(ModelBase model, string step, Queue<string> args)
        {
            var capture = model as CaptureModel;
            var playback = model as PlaybackModel;
            var instrument = Instrument(model);
            // The connection is built on every call, before the step is chosen, so it is built
            // even for steps that never read it, such as connect or errors.
            var connection = capture != null ? capture.Build(null) : playback.Build(null);
            switch (step)
            {
                case "connect":
                    if (capture != null) capture.Connect(); else playback.Connect();
                    return "connected: " + instrument.Identity;
                case "disconnect":
                    if (capture != null) capture.Disconnect(); else playback.Disconnect();
                    return "disconnected";
                case "address":
                    // Only settings with an editor are offered. Each editor is given an
                    // AddressDropDown as its service provider, and its result is written back into
                    // the setting and printed as one "Name = value" line per setting. When nothing
                    // is chosen on the console, the drop-down leaves the value as it was.
                    return string.Join(Environment.NewLine, new[] { instrument.AddressSetting, instrument.ReferenceModuleAddressSetting }.Where(x => x.Editor != null)
                        .Select(x => x.Name + " = " + (x.Value = (string)x.Editor.EditValue(null, new AddressDropDown(), x.Value))));
                case "ranges":
                    instrument.Driver.InitializeRanges(instrument);
                    return "ranges: " + string.Join(", ", instrument.SettingList.OfType<DoubleSetting>().Select(x => x.Name + "=" + x.Value.ToString(CultureInfo.InvariantCulture)));
                case "couple":
                    model.Couple(instrument.FrequencySetting);
                    return "visible: " + string.Join(", ", instrument.SettingList.Where(x => x.Visible).Select(x => x.Name));
                case "capture":
                    // The file name is the next queued argument, and Dequeue throws
                    // InvalidOperationException when none is left. The same output array is
                    // written to the file and then measured.
                    var file = args.Dequeue();
                    var wc = capture.CreateIQCapture();
                    wc.Run(connection);
                    IQFile(file).WriteComplex64(wc.Output);
                    StaticMethods.CalculatePAPR(wc.Output, out double papr, out double average);
                    return string.Format(CultureInfo.InvariantCulture, "captured {0} samples to {1}: {2:F2} dBm, PAPR {3:F2} dB", wc.Output.Length, file, average, papr);
                case "power":
                    var analyzer = (SignalAnalyzerModel)instrument;
                    // The duration passed is CaptureLength / SampleRate, so a CaptureLength of
                    // 100000 at a SampleRate of 1e6 gives 0.1. The result is dynamic, so its
                    // average and papr members are resolved only at run time.
                    dynamic power = connection.SignalAnalyzer.MeasureIQWaveformPower(analyzer.SampleRate, analyzer.CaptureLength / analyzer.SampleRate);
                    return string.Format(CultureInfo.InvariantCulture, "power: {0:F2} dBm, PAPR {1:F2} dB", (double)power.average, (double)power.papr);
                case "acp":
                    // The operand "5e6:3.84e6,10e6:3.84e6" becomes {5e6 → 3.84e6, 10e6 → 3.84e6}.
                    // A repeated offset makes ToDictionary throw, and a pair without a colon
                    // throws IndexOutOfRangeException.
                    var offsets = args.Dequeue().Split(',').Select(x => x.Split(':')).ToDictionary(x => double.Parse(x[0], CultureInfo.InvariantCulture), x => double.Parse(x[1], CultureInfo.InvariantCulture));
                    var check = instrument.Driver.CheckAcpCapability(new AcpParameter { Offsets = offsets });
                    double span = 0, rbw = 0, sweepTime = 0, refPower = 0;
                    var result = new Dictionary<double, double>();
                    double[] trace = null;
                    // The ref arguments start at zero or null and are filled by the call. Of them,
                    // only span, rbw and the per-offset results are printed.
                    connection.SignalAnalyzer.CalculateACP(offsets, ref span, ref rbw, ref sweepTime, ref refPower, ref result, ref trace);
                    return string.Format(CultureInfo.InvariantCulture, "acp (capability {0}): span {1}, rbw {2}: ", check, span, rbw)
                        + string.Join(", ", result.Select(x => string.Format(CultureInfo.InvariantCulture, "{0}: {1:F2}", x.Key, x.Value)));
                case "capability":
                    // Object initializers evaluate left to right, so the three operands are
                    // consumed in the order rate, bandwidth, samples. The sample count is
                    // truncated by the cast, so 1000.7 becomes 1000. Nothing the check returns is
                    // read, and "capable" is printed whenever it returns without throwing.
                    instrument.Driver.CheckWaveformCapability(new WaveformProfile { SampleRate = Number(args), WaveformBandwidth = Number(args), SampleLength = (int)Number(args) });
                    return "capable";
                case "reference":
                    instrument.Driver.CheckReferenceLockedStatus(instrument.ExternalReferenceEnabled, instrument.ExternalReferenceFrequency);
                    return "reference locked";
                case "play":
                    var name = args.Dequeue();
                    var downloader = playback.CreateDownloader();
                    // The file is read at the playback's SampleClock. Prepare then runs before the
                    // download, and the waveform's Rms is handed to Play.
                    downloader.Waveform = new UserDefinedFileReader(IQFile(name), playback.SampleClock).Go().Output;
                    playback.Prepare(connection);
                    downloader.Run(connection);
                    playback.Play(connection, downloader.Waveform.Rms);
                    return "playing: " + connection.SignalGenerator.QuerySelectedFileName();
                case "trig":
                    playback.Trig();
                    return "triggered";
                case "et":
                    playback.SetupForEt();
                    return "set up for envelope tracking";
                case "remove":
                    ((dynamic)instrument.Driver).RemoveFiles("");
                    return "waveforms removed";
                case "errors":
                    return "errors: " + instrument.Driver.CheckErrorQueue();
                case "options":
                    return "options: " + playback.GetExtOptions();
                case "action":
                    var action = args.Dequeue();
                    // The view model is activated only if it is a Caliburn.Micro Screen. The
                    // method is then found by exact name and invoked with no arguments. An unknown
                    // name makes GetMethod return null, and Invoke then throws a
                    // NullReferenceException. An exception inside the method arrives wrapped in a
                    // TargetInvocationException, which Program unwraps.
                    var viewModel = capture != null ? capture.CreateViewModel() : playback.CreateViewModel();
                    (viewModel as Caliburn.Micro.Screen)?.Activate();
                    viewModel.GetType().GetMethod(action).Invoke(viewModel, null);
                    return "invoked " + action;
                default:
                    // Steps that ran before the unknown one keep their effects, because Program
                    // only catches this exception and stops.
                    throw new ArgumentException("Unknown step " + step);
            }
        }

        private static double Number(Queue<string> args)
        {
            // Parsing with the invariant culture makes "1.5e6" read the same under any locale. The
            // default style allows group separators, so "1,5" parses as 15.
            return double.Parse(args.Dequeue(), CultureInfo.InvariantCulture);
        }

        private static IQFile IQFile(string fileName)
        {
            // The extension test ignores case, so "data.MAT" is read as a MATLAB file. Any other
            // extension, or none, is read as text.
            if (Path.GetExtension(fileName).Equals(".mat", StringComparison.OrdinalIgnoreCase))
                return new IQMatlabFile(fileName, "");
            return new IQTextFile(fileName);
        }
    }
}
