/*
 * Drives capture models of three analyzer kinds (M9391A, M9393A and the M942XA VXT) through the
 * Host helpers against modules at fixed PXI addresses or at the logical names VSA1 and VSA2. The
 * tests cover connecting, refusing bad addresses, the external reference, range clipping, I/Q
 * capture, power and ACP measurement, and capture into the MATLAB workspace. Every test that
 * connects closes the driver in a finally block, so a failed assertion does not leave a module
 * connected for the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SignalStudio;
using SignalStudio.Hardware.Capture;
using SignalStudio.PxiInstruments;
using Xunit;

namespace PxiInstruments.Tests
{
    public class AnalyzerTests
    {
        private const string M9391 = "M9391A PXIe VSA", M9393 = "M9393A PXIe VSA", Vxt = "M942XA VXT";
        /// <summary>
        /// The VXT uses PXI13 as the transceiver and PXI14 as its reference module; the M939x
        /// analyzers need no reference module.
        /// </summary>
        private const string M9391Address = "PXI11::0-0.0::INSTR", M9393Address = "PXI12::0-0.0::INSTR", VxtAddress = "PXI13::0-0.0::INSTR", ReferenceAddress = "PXI14::0-0.0::INSTR";

        /// <summary>
        /// A capture model is expected to hold exactly one sub-model, its analyzer; Single throws
        /// if it holds none or several.
        /// </summary>
        private static SignalAnalyzerModel Analyzer(CaptureModel capture)
        {
            return (SignalAnalyzerModel)capture.SubModels().Single();
        }

        [Theory]
        [InlineData(M9391, M9391Address, "M9391A")]
        [InlineData(M9393, M9393Address, "M9393A")]
        [InlineData(M9391, "VSA1", "M9391A")]
        [InlineData(M9393, "VSA2", "M9393A")]
        [InlineData(Vxt, VxtAddress, "M9421A")]
        public void ConnectShowsTheIdentityOfTheModuleAtTheAddress(string model, string address, string identity)
        {
            var capture = Host.Capture(model, address);
            // The driver is taken before Connect so that the finally block can close it even when
            // Connect throws.
            var driver = Analyzer(capture).Driver;
            try
            {
                Assert.True(capture.Connect());
                Assert.Contains(identity, Analyzer(capture).Identity);
                // Disconnect must close the driver too, not just clear the model's flag, and a
                // second Connect must then succeed.
                capture.Disconnect();
                Assert.False(capture.IsConnected);
                Assert.False(driver.IsConnected());
                Assert.True(capture.Connect());
            }
            finally
            {
                driver.Close();
            }
            Assert.False(driver.IsConnected());
        }

        /// <summary>
        /// The driver's own messages reach the caller. VSA1 names an M9391A, so the M9393A model
        /// finds modules missing, and an M9391A address is refused by the VXT driver.
        /// </summary>
        [Theory]
        [InlineData(M9391, "", "Address can not null")]
        [InlineData(M9391, "bogus", "Invalid PXI resource.")]
        [InlineData(M9393, "VSA1", "lacks some modules")]
        [InlineData(Vxt, "", "VXT Address can not be null")]
        [InlineData(Vxt, M9391Address, "not supported by this driver")]
        public void ConnectRefusesABadAddressWithTheDriversMessage(string model, string address, string message)
        {
            var capture = Host.Capture(model, address);

            var error = Assert.ThrowsAny<Exception>(() => capture.Connect());

            Assert.Contains(message, error.Message);
            Assert.False(capture.IsConnected);
        }

        [Theory]
        [InlineData(M9391, M9391Address, "")]
        [InlineData(M9393, M9393Address, "")]
        [InlineData(Vxt, VxtAddress, ReferenceAddress)]
        public void ExternalReferenceLocksAndIsOfferedWhereAReferenceModuleIs(string model, string address, string reference)
        {
            var capture = Host.Capture(model, address);
            var analyzer = Analyzer(capture);
            // M939x modules take an empty reference address, while the VXT needs PXI14 for the
            // external reference to be offered.
            analyzer.ReferenceModuleAddress = reference;
            try
            {
                capture.Connect();
                // Coupling on the frequency setting is what recomputes the visibility of the
                // reference settings.
                capture.Couple(analyzer.FrequencySetting);

                Assert.True(analyzer.ExternalReferenceEnabledSetting.Visible);
                // Expected to return without throwing once the reference is locked at 10 MHz.
                analyzer.Driver.CheckReferenceLockedStatus(true, 10e6);
            }
            finally
            {
                analyzer.Driver.Close();
            }
        }

        [Theory]
        [InlineData(M9391, M9391Address, 6e9, 50e6)]
        [InlineData(Vxt, VxtAddress, 3.8e9, 100e6)]
        public void RangesClipFrequencyAndSampleRateToTheModule(string model, string address, double maxFrequency, double maxSampleRate)
        {
            var capture = Host.Capture(model, address);
            var analyzer = Analyzer(capture);
            try
            {
                capture.Connect();
                // Both values lie above any module's limits. InitializeRanges runs after Connect
                // and clips them to the module, for example 100 GHz down to 6 GHz on the M9391A
                // and 3.8 GHz on the VXT.
                capture.Frequency = 100e9;
                capture.SampleRate = 1e9;
                analyzer.Driver.InitializeRanges(analyzer);

                Assert.Equal(maxFrequency, capture.Frequency);
                Assert.Equal(maxSampleRate, capture.SampleRate);
            }
            finally
            {
                analyzer.Driver.Close();
            }
        }

        [Fact]
        public void VxtOffersTheExternalReferenceOnlyWithAReferenceModuleAddress()
        {
            var capture = Host.Capture(Vxt, VxtAddress);
            var analyzer = Analyzer(capture);

            // Without connecting and with no reference module address set, only the address
            // setting is shown, so the user can enter one before the external reference is
            // offered.
            capture.Couple(analyzer.FrequencySetting);

            Assert.False(analyzer.ExternalReferenceEnabledSetting.Visible);
            Assert.True(analyzer.ReferenceModuleAddressSetting.Visible);
        }

        [Theory]
        [InlineData(M9391, M9391Address, -10)]
        [InlineData(M9393, M9393Address, -10)]
        [InlineData(Vxt, VxtAddress, -10)]
        public void CaptureReturnsTheIQOfTheModelsSettings(string model, string address, double level)
        {
            var capture = Host.Capture(model, address);
            // These settings must reach the capture: 2000 samples at 20 MHz instead of the model's
            // defaults of 1000 at 10 MHz.
            capture.CaptureLength = 2000;
            capture.SampleRate = 20e6;
            try
            {
                capture.Connect();
                var waveformCapture = capture.CreateIQCapture();
                waveformCapture.Run(capture.Build(null));
                var iq = waveformCapture.Output;

                Assert.Equal(2000, iq.Length);
                // Host.Power is expected to give dBm; precision 0 accepts a level that rounds to
                // -10.
                Assert.Equal(level, Host.Power(iq), 0);
                // the test signal is a tone 1 MHz above the centre: 1/20 of a turn a sample at 20 MHz
                Assert.Equal(2 * Math.PI / 20, Math.Atan2(iq[1].Imaginary, iq[1].Real) - Math.Atan2(iq[0].Imaginary, iq[0].Real), 6);
            }
            finally
            {
                Analyzer(capture).Driver.Close();
            }
        }

        [Fact]
        public void CaptureMirrorsTheSpectrumWhenAskedAndRangesForAManualReferencePower()
        {
            var capture = Host.Capture(M9391, M9391Address);
            // Mirroring the spectrum moves the 1 MHz tone to -1 MHz, so the phase step between
            // samples turns negative.
            capture.MirrorSpectrumEnabled = true;
            capture.RefPowerMode = AutoManual.Manual;
            try
            {
                capture.Connect();
                var waveformCapture = capture.CreateIQCapture();
                waveformCapture.Run(capture.Build(null));
                var iq = waveformCapture.Output;

                Assert.True(Math.Atan2(iq[1].Imaginary, iq[1].Real) < 0);
                // ranged for -30 dBm, the -10 dBm test signal overloads the analyzer
                capture.RefPower = -30;
                Assert.Contains("Overload", Assert.ThrowsAny<Exception>(() => capture.CreateIQCapture().Run(capture.Build(null))).Message);
            }
            finally
            {
                Analyzer(capture).Driver.Close();
            }
        }

        [Theory]
        [InlineData(M9391, M9391Address, -10, 3)]
        [InlineData(M9393, M9393Address, -10, 3)]
        [InlineData(Vxt, VxtAddress, -10, 5)]
        public void MeasuresPowerAndAcpWithinTheModulesLimits(string model, string address, double level, double powerBuffer)
        {
            var capture = Host.Capture(model, address);
            var driver = Analyzer(capture).Driver;
            // Offset frequency to integration bandwidth: the centre and ±5 MHz, each 4 MHz wide.
            // tooWide reaches ±200 MHz with 40 MHz channels, beyond the modules.
            var offsets = new Dictionary<double, double> { { -5e6, 4e6 }, { 0, 4e6 }, { 5e6, 4e6 } };
            var tooWide = new Dictionary<double, double> { { -200e6, 40e6 }, { 0, 40e6 }, { 200e6, 40e6 } };
            try
            {
                capture.Connect();
                var analyzer = capture.Build(null).SignalAnalyzer;
                dynamic power = analyzer.MeasureIQWaveformPower(10e6, 1e-4);
                double span = 0, rbw = 0, sweepTime = 0, refPower = 0;
                var result = new Dictionary<double, double>();
                double[] trace = null;
                // Ranging runs before CalculateACP, whose reported refPower then shows that the
                // power buffer was added once.
                analyzer.AutoRange(10e6, 1000);
                analyzer.CalculateACP(offsets, ref span, ref rbw, ref sweepTime, ref refPower, ref result, ref trace);

                Assert.Equal(level, (double)power.average, 0);
                // ranged for the measured level plus the receiver's power buffer, once
                Assert.Equal(level + powerBuffer, refPower, 0);
                // Only the M9393 driver exposes MeasureACP; its first value is the centre channel.
                if (driver is M9393 m9393)
                    Assert.Equal(-10, m9393.MeasureACP(offsets)[0], 0);
                Assert.Equal(-10, result[0], 0);
                // A single tone leaves the ±5 MHz channels below -100, near the noise.
                Assert.True(result[5e6] < -100 && result[-5e6] < -100);
                // CheckAcpCapability gives 1 when the offsets fit the module and 0 when they do
                // not. CheckWaveformCapability throws for a 500 MHz rate.
                Assert.Equal(1, driver.CheckAcpCapability(new AcpParameter { Offsets = offsets }));
                Assert.Equal(0, driver.CheckAcpCapability(new AcpParameter { Offsets = tooWide }));
                driver.CheckWaveformCapability(new WaveformProfile { SampleRate = 10e6, WaveformBandwidth = 8e6, SampleLength = 1000 });
                Assert.ThrowsAny<Exception>(() => driver.CheckWaveformCapability(new WaveformProfile { SampleRate = 500e6, WaveformBandwidth = 400e6, SampleLength = 1000 }));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void M939XDrivesEitherAnalyzer()
        {
            // Takes the one M939X export from the example's composition, so the driver is built
            // the way the application builds it.
            var driver = Example.Program.Compose().GetExportedValues<Instrument>().OfType<M939X>().Single();
            driver.Log = new Log();
            // Before any Connect, reading a setting fails because no analyzer is attached yet.
            Assert.Contains("no available signal analyzer", Assert.ThrowsAny<Exception>(() => driver.Frequency).Message);
            // The same driver instance connects by logical name to each module in turn, closing in
            // between.
            foreach (var (address, module) in new[] { ("VSA1", "M9391A"), ("VSA2", "M9393A") })
            {
                try
                {
                    driver.Connect(address);
                    var analyzer = (ISignalAnalyzer)driver;
                    analyzer.AutoRange(10e6, 1000);
                    dynamic power = analyzer.MeasureIQWaveformPower(10e6, 1e-4);

                    Assert.Contains(module, driver.HardwareResource.Identity);
                    Assert.Equal(-10, (double)power.average, 0);
                    Assert.Equal(1000, analyzer.Capture(1000).Length);
                }
                finally
                {
                    driver.Close();
                }
            }
        }

        [Theory]
        [InlineData(M9391, M9391Address)]
        [InlineData(Vxt, VxtAddress)]
        public void CaptureToMatlabPutsTheCaptureIntoTheWorkspace(string model, string address)
        {
            var capture = Host.Capture(model, address);
            // The first four characters of the model give names such as "captureM939" and
            // "captureM942". The workspace stub stores each variable as that name plus ".mat" in
            // the current folder.
            var name = "capture" + model.Substring(0, 4);
            try
            {
                // a module that takes a second to initialize is connected before the capture
                Host.Simulating(address, "init=1000", () => Host.Click(capture.CreateViewModel(), "CaptureToMatlab", name));

                Assert.Equal(capture.CaptureLength, Host.Application.MatlabModel.GetComplexArray(name).Length);
            }
            finally
            {
                Analyzer(capture).Driver.Close();
            }
        }

        [Fact]
        public void CaptureToMatlabAsksForAnAddressFirst()
        {
            var capture = Host.Capture(M9393, "");

            // With an empty address the click returns the host's message (spelled as the host
            // spells it) before any capture, so the answer "never" is never used.
            Assert.Contains("The instrument address is emtpy.", Host.Click(capture.CreateViewModel(), "CaptureToMatlab", "never"));
        }
    }
}
