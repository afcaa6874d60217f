/*
 * Tests each PXI playback model and its signal generator driver: connecting, range clipping,
 * coupling of settings, downloading and playing waveform files, capability checks, catalog control
 * and MATLAB variable download through the view model. Host.Playback composes a fresh model bound
 * to an address. Generator reaches its single signal generator sub-model, whose Driver the tests
 * drive directly. Play repeats the host's order of steps: read the file, build a connection,
 * prepare it, download, then play at the waveform's RMS. Tests that connect close the driver in a
 * finally block.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using SignalStudio.Hardware.Playback;
using SignalStudio.PxiInstruments;
using Xunit;

namespace PxiInstruments.Tests
{
    public class GeneratorTests
    {
        /// <summary>
        /// Display names of the exported playback models, matched exactly by Host.Playback.
        /// </summary>
        private const string M9381 = "M9381A PXIe VSG", Vxt = "M942XA VXT";
        private const string M9381Address = "PXI10::0-0.0::INSTR", VxtAddress = "PXI13::0-0.0::INSTR", ReferenceAddress = "PXI14::0-0.0::INSTR";

        /// <summary>
        /// Single throws unless the playback model has exactly one sub-model, and the cast assumes
        /// that sub-model is a SignalGeneratorModel.
        /// </summary>
        private static SignalGeneratorModel Generator(PlaybackModel playback)
        {
            return (SignalGeneratorModel)playback.SubModels().Single();
        }

        /// <summary>Downloads and plays a waveform file as the host does; returns the connection.</summary>
        private static Connection Play(PlaybackModel playback, string file)
        {
            var downloader = playback.CreateDownloader();
            // The extension picks the reader: ".mat" files are read as MATLAB files with an empty
            // second argument, and anything else as text I/Q.
            IQFile iqFile = file.EndsWith(".mat") ? new IQMatlabFile(file, "") : (IQFile)new IQTextFile(file);
            // The reader is given the playback's sample clock, and Go() produces the waveform the
            // downloader sends.
            downloader.Waveform = new UserDefinedFileReader(iqFile, playback.SampleClock).Go().Output;
            var connection = playback.Build(null);
            playback.Prepare(connection);
            downloader.Run(connection);
            // The waveform's RMS is passed on so playback can account for its level.
            playback.Play(connection, downloader.Waveform.Rms);
            return connection;
        }

        [Theory]
        [InlineData(M9381, M9381Address, "", "M9381A")]
        [InlineData(Vxt, VxtAddress, "", "M9421A")]
        [InlineData(Vxt, VxtAddress, ReferenceAddress, "M9421A")]
        public void ConnectShowsTheIdentityOfTheModuleAtTheAddress(string model, string address, string reference, string identity)
        {
            var playback = Host.Playback(model, address);
            var generator = Generator(playback);
            // Two rows leave the reference module address empty; the third gives the VXT a
            // reference module at another slot.
            generator.ReferenceModuleAddress = reference;
            try
            {
                Assert.True(playback.Connect());
                // The identity is only checked to contain the module's model number, not to equal
                // a full string.
                Assert.Contains(identity, generator.Identity);
            }
            finally
            {
                generator.Driver.Close();
            }
            // Runs only when the asserts above pass, and shows that Close leaves the driver
            // disconnected.
            Assert.False(generator.Driver.IsConnected());
        }

        [Theory]
        [InlineData(M9381, "", "Address can not be null")]
        [InlineData(M9381, "bogus", "PXI resource is invalid")]
        [InlineData(Vxt, "PXI10::0-0.0::INSTR", "not supported by this driver")]
        public void ConnectRefusesABadAddressWithTheDriversMessage(string model, string address, string message)
        {
            var playback = Host.Playback(model, address);

            var error = Assert.ThrowsAny<Exception>(() => playback.Connect());

            Assert.Contains(message, error.Message);
            // A refused connect must leave the playback model disconnected.
            Assert.False(playback.IsConnected);
        }

        [Theory]
        [InlineData(M9381, M9381Address, 6e9, 22)]
        [InlineData(Vxt, VxtAddress, 3.8e9, 22)]
        public void RangesClipFrequencyAndAmplitudeToTheModule(string model, string address, double maxFrequency, double maxAmplitude)
        {
            var playback = Host.Playback(model, address);
            var generator = Generator(playback);
            try
            {
                playback.Connect();
                // 100 GHz and 100 are above every module's limits, so InitializeRanges must clip
                // both: frequency to 6 GHz on the M9381 or 3.8 GHz on the VXT, amplitude to 22 on
                // either.
                playback.Frequency = 100e9;
                playback.Amplitude = 100;
                generator.Driver.InitializeRanges(generator);

                Assert.Equal(maxFrequency, playback.Frequency);
                Assert.Equal(maxAmplitude, playback.Amplitude);
            }
            finally
            {
                generator.Driver.Close();
            }
        }

        [Fact]
        public void VxtCoupleFixesTheRuntimeScalingAndShowsOnlyWhatTheVxtHas()
        {
            var playback = Host.Playback(Vxt, VxtAddress);
            var generator = Generator(playback);
            // Coupling must override 50 with the fixed value 70, without any connection.
            generator.RuntimeScaling = 50;

            playback.Couple(generator.FrequencySetting);

            Assert.Equal(70, generator.RuntimeScaling);
            Assert.True(generator.RuntimeScalingSetting.ReadOnly);
            // On the VXT, I/Q delay stays visible while ALC and external reference are hidden.
            Assert.True(generator.IQDelaySetting.Visible);
            Assert.False(generator.AlcEnabledSetting.Visible);
            Assert.False(generator.ExternalReferenceEnabledSetting.Visible);
        }

        [Fact]
        public void M9381CoupleFollowsIqAdjustmentsAndTheReferenceModule()
        {
            var playback = Host.Playback(M9381, M9381Address);
            var generator = Generator(playback);
            try
            {
                playback.Connect();
                generator.IQAdjustmentsEnabledSetting.Value = false;
                playback.Couple(generator.FrequencySetting);

                Assert.True(generator.IOffsetSetting.ReadOnly);
                Assert.True(generator.ExternalReferenceEnabledSetting.Visible);
            }
            finally
            {
                generator.Driver.Close();
            }
        }

        [Theory]
        [InlineData(M9381, M9381Address, "tone381.csv")]
        [InlineData(Vxt, VxtAddress, "tonevxt.mat")]
        public void PlayDownloadsSelectsAndPlaysAWaveformFile(string model, string address, string file)
        {
            var playback = Host.Playback(model, address);
            var generator = Generator(playback);
            try
            {
                playback.Connect();
                playback.RFOutputEnabled = true;
                var connection = Play(playback, Host.Tone(file, 0.5));

                // The selected file is named by the file name's first seven characters, "tone381"
                // or "tonevxt", without the extension.
                Assert.Equal(file.Substring(0, 7), connection.SignalGenerator.QuerySelectedFileName());
                // Dynamic reads RFOutputEnabled without casting to the concrete driver type.
                Assert.True(((dynamic)generator.Driver).RFOutputEnabled);
            }
            finally
            {
                generator.Driver.Close();
            }
        }

        [Fact]
        public void DownloaderScalesALoudWaveformAndRefusesAMirroredSpectrum()
        {
            var playback = Host.Playback(M9381, M9381Address);
            var downloader = playback.CreateDownloader();
            // Amplitude 2 is twice full scale, so the extra scaling of 0.5 brings its peak back to
            // 1.
            downloader.Waveform = new UserDefinedFileReader(new IQTextFile(Host.Tone("loud.csv", 2)), 10e6).Go().Output;
            downloader.MirrorSpectrumEnabled = true;

            // Mirrored spectrum output is refused with NotSupportedException when the download
            // runs.
            Assert.Throws<NotSupportedException>(() => downloader.Run(playback.Build(null)));
            Assert.Equal(0.5, downloader.Waveform.ExtraScaling, 6);
        }

        /// <summary>
        /// Each options string is appended to the module's line in the simulated system's
        /// description; only B04 with B10 allows a 100 MHz sample clock, the other rows stay at 10
        /// MHz.
        /// </summary>
        [Theory]
        [InlineData(M9381, M9381Address, "", 10e6)]
        [InlineData(M9381, M9381Address, "options=1EA,F06", 10e6)]
        [InlineData(M9381, M9381Address, "options=B04,B10", 100e6)]
        [InlineData(Vxt, VxtAddress, "", 10e6)]
        public void CheckWaveformCapabilityRefusesWhatTheModuleCannotPlay(string model, string address, string options, double sampleRate)
        {
            var playback = Host.Playback(model, address);
            var driver = Generator(playback).Driver;
            try
            {
                // Only Connect sees the extra options, since Simulating clears its environment
                // variable afterwards.
                Host.Simulating(address, options, () => playback.Connect());
                // the widest sample clock option sets the range, as the view model does after connecting
                Generator(playback).SampleClock = sampleRate;
                driver.InitializeRanges(Generator(playback));
                Assert.Equal(sampleRate, Generator(playback).SampleClock);

                // An 8 MHz wide, 1000 sample waveform at the module's own rate must pass, while a
                // 500 MHz rate with 400 MHz bandwidth is refused on every row.
                driver.CheckWaveformCapability(new WaveformProfile { SampleRate = sampleRate, WaveformBandwidth = 8e6, SampleLength = 1000 });
                Assert.ThrowsAny<Exception>(() => driver.CheckWaveformCapability(new WaveformProfile { SampleRate = 500e6, WaveformBandwidth = 400e6, SampleLength = 1000 }));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void M9381OutputArbTriggerAndCatalogControls()
        {
            var playback = Host.Playback(M9381, M9381Address);
            var driver = (M938X)Generator(playback).Driver;
            try
            {
                // Before Connect, CheckConnection reports no connection.
                Assert.False(driver.CheckConnection());
                playback.Connect();
                Play(playback, Host.Tone("first.csv", 0.5));
                // a waveform downloads again, and stays in the catalog beside the next
                Play(playback, Host.Tone("first.csv", 0.5));
                var connection = Play(playback, Host.Tone("tone.csv", 0.5));
                // A waveform is selected by its file name without the extension.
                driver.SelectWaveform("first");
                Assert.True(playback.Play(connection, 0.5));
                playback.ArbEnabled = false;
                playback.Trig();
                playback.SetupForEt();
                driver.RFOutputEnabled = false;

                Assert.False(driver.RFOutputEnabled);
                Assert.False(playback.ArbEnabled);
                // None of the steps above may leave an error in the instrument's queue.
                Assert.Equal("No error.", driver.CheckErrorQueue());
                Assert.Equal("", playback.GetExtOptions());
                // With an empty argument the catalog is cleared, so replaying through the same
                // connection has nothing to play and throws.
                driver.RemoveFiles("");
                Assert.ThrowsAny<Exception>(() => playback.Play(connection, 0.5));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void VxtPlaysWithBurstShapeMaskingAndRemovesItsFiles()
        {
            // The cast exposes the VXT-only burst shape masking and duty cycle properties.
            var playback = (VxtPlaybackModel)Host.Playback(Vxt, VxtAddress);
            var driver = (M942XVsg)Generator(playback).Driver;
            try
            {
                playback.Connect();
                playback.BurstShappingMasking = true;
                playback.PAEnableSignalDutyCycle = 0.5;
                var connection = Play(playback, Host.Tone("burst.csv", 0.5));
                playback.RFOutputEnabled = false;
                playback.ArbEnabled = false;

                // The selected name is the file name "burst.csv" without its extension.
                Assert.Equal("burst", driver.QuerySelectedFileName());
                Assert.False(driver.RFOutputEnabled);
                Assert.False(playback.ArbEnabled);
                Assert.Equal("", playback.GetExtOptions());
                driver.RemoveFiles("");
                Assert.ThrowsAny<Exception>(() => playback.Play(connection, 0.5));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void DownloadMatlabWaveformDownloadsAndSelectsTheVariable()
        {
            var playback = Host.Playback(M9381, M9381Address);
            var generator = Generator(playback);
            // The MATLAB model holds the named variable that the view model's download reads.
            Host.Application.MatlabModel.PutComplexArray("wave381", new[] { new Complex { Real = 0.5 }, new Complex { Imaginary = 0.5 } });
            try
            {
                var viewModel = playback.CreateViewModel();
                Assert.IsType<PxiPlaybackViewModel>(viewModel);
                // The console answers the action's prompt with the variable name "wave381".
                Host.Click(viewModel, "DownloadMatlabWaveform", "wave381");

                // No Connect call precedes the click, so the full identity string shows that the
                // action itself connected.
                Assert.Equal("Keysight Technologies, M9381A, MY55100001, A.01.60", generator.Identity);
                // A fresh connection queries the generator and finds the downloaded variable
                // selected.
                Assert.Equal("wave381", playback.Build(null).SignalGenerator.QuerySelectedFileName());
            }
            finally
            {
                generator.Driver.Close();
            }
        }

        [Fact]
        public void PxiPlaybackViewKeepsTheM9381IdentityWhileNotConnected()
        {
            var playback = Host.Playback(M9381, M9381Address);

            ((Caliburn.Micro.Screen)playback.CreateViewModel()).Activate();

            // Without a connection, activating the view model leaves only the short vendor and
            // model identity.
            Assert.Equal("Keysight, M9381A", Generator(playback).Identity);
        }

        [Fact]
        public void VxtDownloadMatlabWaveformEndsInItsMessage()
        {
            var playback = Host.Playback(Vxt, VxtAddress);
            Host.Application.MatlabModel.PutComplexArray("wavevxt", new[] { new Complex { Real = 0.5 } });
            try
            {
                playback.Connect();

                // The refusal comes back as printed console output from the click rather than as
                // an exception.
                Assert.Contains("Downloading an IQ variable is not supported.", Host.Click(playback.CreateViewModel(), "DownloadMatlabWaveform", "wavevxt"));
            }
            finally
            {
                Generator(playback).Driver.Close();
            }
        }
    }
}
