// Stand-in for the Signal Studio host framework: exporting waveforms to instrument files and downloading them.
using System;
using System.IO;
using SignalStudio.Engine;

namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// Writes a waveform as an instrument file: raw interleaved big-endian signed 16-bit I, Q pairs, no header,
    /// full scale 32767 = 1.0; samples are multiplied by ExtraScaling and clipped to full scale.
    /// </summary>
    public class ExportServiceBase
    {
        public void Export(Waveform waveform, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                var buffer = new byte[4];
                foreach (var sample in waveform.Samples)
                {
                    Put(buffer, 0, sample.Real * waveform.ExtraScaling);
                    Put(buffer, 2, sample.Imaginary * waveform.ExtraScaling);
                    stream.Write(buffer, 0, 4);
                }
            }
        }

        private static void Put(byte[] buffer, int offset, double value)
        {
            short code = (short)Math.Round(Math.Max(-1.0, Math.Min(1.0, value)) * 32767);
            buffer[offset] = (byte)(code >> 8);
            buffer[offset + 1] = (byte)code;
        }
    }

    /// <summary>
    /// Downloads the waveform the host sets to a connection's signal generator.
    /// </summary>
    public abstract class IQDownloader
    {
        protected IQDownloader(ExportServiceBase exportService)
        {
            ExportService = exportService;
        }

        public ExportServiceBase ExportService { get; }

        public Log Log { get; set; }

        public bool MirrorSpectrumEnabled { get; set; }

        /// <summary>Whether the generator selects (plays) the waveform once it is downloaded.</summary>
        public bool SelectedAfterDownload { get; set; } = true;

        /// <summary>The waveform to download; set by the host.</summary>
        public Waveform Waveform { get; set; }

        public abstract void Run(Connection connection = null);
    }

    /// <summary>
    /// Hands an exported waveform file to a signal generator.
    /// </summary>
    public class FileDownloader
    {
        public void Download(ISignalGenerator generator, DownloadItem item)
        {
            generator.Download(item.FileName, item.Name);
            if (item.SelectedAfterDownload)
            {
                generator.SelectWaveform(item.Name);
            }
        }
    }
}
