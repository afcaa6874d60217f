// Stand-in for the Signal Studio host framework: waveforms, their readers and the items a generator downloads.
using System;
using System.IO;
using System.Linq;
using SignalStudio.Hardware.Playback;

namespace SignalStudio.Engine
{
    /// <summary>
    /// I/Q samples at a sample rate, with the scaling applied when exported for an instrument.
    /// </summary>
    public class Waveform
    {
        public Waveform(string name, Complex[] samples, double sampleRate)
        {
            Name = name;
            Samples = samples;
            SampleRate = sampleRate;
            CalculateRms();
        }

        public string Name { get; set; }

        public Complex[] Samples { get; set; }

        /// <summary>The sample rate in Hz.</summary>
        public double SampleRate { get; set; }

        /// <summary>The factor the samples are multiplied by when exported.</summary>
        public double ExtraScaling { get; set; } = 1;

        /// <summary>The RMS magnitude of the scaled samples, as of the last CalculateRms().</summary>
        public double Rms { get; private set; }

        /// <summary>The service that writes the waveform as an instrument file.</summary>
        public ExportServiceBase ExportService { get; private set; }

        public void CalculateRms()
        {
            double meanSquare = Samples.Length == 0 ? 0 : Samples.Average(s => s.Real * s.Real + s.Imaginary * s.Imaginary);
            Rms = Math.Sqrt(meanSquare) * ExtraScaling;
        }

        public void UpdateExportService(ExportServiceBase exportService)
        {
            ExportService = exportService;
        }

        /// <summary>Writes the instrument file into the temporary folder and returns its path.</summary>
        public string ExportToTempFile(string name)
        {
            var fileName = Path.Combine(Path.GetTempPath(), name + ".bin");
            ExportService.Export(this, fileName);
            return fileName;
        }

        public DownloadItem CreateDownloadItem()
        {
            return new DownloadItem(this);
        }
    }

    /// <summary>
    /// A waveform on its way to a generator: the exported file and the name it gets in the instrument.
    /// </summary>
    public class DownloadItem
    {
        public DownloadItem(Waveform waveform)
        {
            Waveform = waveform;
            Name = waveform.Name;
        }

        public Waveform Waveform { get; }

        /// <summary>The waveform's name in the instrument.</summary>
        public string Name { get; set; }

        /// <summary>The exported file; set by Initialize().</summary>
        public string FileName { get; private set; }

        /// <summary>Whether the generator selects (plays) the waveform once it is downloaded.</summary>
        public bool SelectedAfterDownload { get; set; } = true;

        /// <summary>Exports the waveform to its instrument file.</summary>
        public void Initialize()
        {
            FileName = Waveform.ExportToTempFile(Name);
        }
    }

    /// <summary>
    /// Reads a waveform from somewhere; Go() reads it into Output.
    /// </summary>
    public abstract class WaveformReader
    {
        public Waveform Output { get; protected set; }

        public abstract WaveformReader Go();
    }

    /// <summary>
    /// Reads a waveform from an I/Q file of the user, at the sample rate given.
    /// </summary>
    public class UserDefinedFileReader : WaveformReader
    {
        private readonly IQFile file;
        private readonly double sampleRate;

        public UserDefinedFileReader(IQFile file, double sampleRate)
        {
            this.file = file;
            this.sampleRate = sampleRate;
        }

        public override WaveformReader Go()
        {
            Output = new Waveform(Path.GetFileNameWithoutExtension(file.FileName), file.ReadComplex64(), sampleRate);
            return this;
        }
    }
}
