/*
 * Drives a VXT through the KtM9420 interop driver, with an M9300 reference module, as both signal
 * generator and receiver, all through static state shared by the whole process. Connect and
 * connect create and initialise the drivers; CheckOption records the maximum sample clock;
 * Download, SelectWaveform and UpdateVsgModelToInstrument then load, name and play a waveform.
 * Measurement calls (MeasureIQWaveformPower, AdjustRange, CalculateACP) configure the receiver and
 * read data back. Most members take the single-count semaphore Sem around driver access, and the
 * non-reentrant lock forces some orderings, for example SetupTriggerBus before Sem is taken.
 * Properties read the instrument when connected and return cached fields when not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using Keysight.KtM9420.Interop;
using Agilent.AgM9300.Interop;
using System.Runtime.InteropServices;
using Keysight.KtMTrig;
using SignalStudio.Models;
using Keysight.KtMPxiChassis;
using Keysight.Visa;
namespace SignalStudio.PxiInstruments
{
    /// <summary>
    /// PXI_VSG class
    /// </summary>
    public class M942X
    {
        #region private constants
        /// <summary>
        /// Added in dB on top of an expected power. In AdjustRange a -10 dBm expectation sets the
        /// receiver to -5 dBm. CalculateACP adds it to refLevelForIQMeasure, giving 30 + 5 = 35.
        /// </summary>
        private const int REF_POWER_BUFFER = 5; // Power buffer we chose to prevent receiver compression
        /// <summary>
        /// Passed both to WaitForData and to AcquisitionTrigger.Timeout. CalculateACP waits this
        /// value plus 5000 before it gives up on data.
        /// </summary>
        private const int TriggerTimeOut = 10000;   // Wait to be managed for some scenario,default is 10 seconds
        #endregion
        #region Private static variables
        // VXT handle; This will be set in Connect.
        private static Keysight.KtM9420.Interop.KtM9420 ktM9420 = null;
        /// <summary>
        /// Created in connect but initialised only when a reference module address is given. The
        /// external-reference members check Initialized before they touch it.
        /// </summary>
        private static Agilent.AgM9300.Interop.AgM9300 agM9300 = null;
        //Chassis number where M9380A instrument is installed
        private static int ChassisNumber = 0;
        //VSA and VSG share M9018 to implement syn,only need close it finally after closing
        private static string resourceDesc = string.Empty;
        //Connection status bool
        private static bool isConnected = false;
        //Close bool
        private static bool isClosed = true;
        /// <summary>
        /// One shared instance. connect fills in the slot, the address and the reference address,
        /// and clears it if initialisation fails. HardwareResource hands out this same object.
        /// </summary>
        private static PxiHardwareResource hardwareResource = new PxiHardwareResource();
        //Log
        private static Log Log = new Log();
        /// <summary>
        /// Set at the start of Connect, before the lock and even if the connection then fails.
        /// SetupTriggerBus later opens a PxiSession on it to find the slot.
        /// </summary>
        static string vXTAddress = "";
        /// <summary>
        /// Set only by SelectWaveform. RuntimeScaling and SampleClock read the arb header only
        /// while it is non-empty, and UpdateVsgModelToInstrument uses it as the arb name to edit
        /// and play.
        /// </summary>
        static String CurrentPlayingFile = "";
        //Reference level for IQ measurment
        private static double refLevelForIQMeasure = 30;
        //Peak level for ACP measurment
        private static double refLevelForACPMeasure = 30;
        //scratch values returned by the property getters, one for each thread
        [ThreadStatic] private static double temp;
        /// <summary>
        /// Boolean counterpart of temp, used by the RFOutputEnabled and ExternalReferenceEnabled
        /// getters.
        /// </summary>
        [ThreadStatic] private static Boolean temp2;
        /// <summary>
        /// semapure
        /// </summary>
        public static Semaphore Sem = new Semaphore(1, 1);
        /// <summary>
        /// default maxmial sample clock for VSG
        /// </summary>
        static double dMaxmialSampleClock = 40000000;
        /// <summary>
        /// Holds the last FFT magnitude array read by CalculateACP. That method converts it to dB
        /// in place and hands this same array to the caller as traceData.
        /// </summary>
        static double[] fftData = null;

        #endregion
        #region Public Members

        //Connection status
        public static bool IsConnected
        {
            // Reads and writes the flag without taking Sem, unlike most instrument properties.
            get { return M942X.isConnected; }
            set { M942X.isConnected = value; }
        }

        /// <summary>
        /// Returns the shared instance itself, so callers see later updates made by connect or
        /// ClearData.
        /// </summary>
        public static PxiHardwareResource HardwareResource
        {
            get { return hardwareResource; }
        }

        /// <summary>
        /// Cached values that the matching properties return, and in some setters store, while no
        /// instrument is connected.
        /// </summary>
        private static double amplitude = 0;
        private static double sourceFrequency = 1000000000;
        private static double iqGainBalance = 0;
        private static double iqDelay = 0;
        private static double externalReferenceFrequency = 10000000;
        private static double runtimeScaling = 0.7;
        private static double sampleClock = 0;
        private static double receiverFrequency = 1000000000;
        private static double sampleRate = 0;
        private static double triggerDelay = 0;
        /// <summary>
        /// Changed only through the TriggerSource setter. SetTriggerProperty and CalculateACP copy
        /// it into ExternalTrigger2.Source; nothing is written to the hardware when it changes.
        /// </summary>
        private static KtM9420TriggerEnum triggerSource = KtM9420TriggerEnum.KtM9420TriggerFrontPanelTrigger;
        /// <summary>
        /// Last value mapped by the TriggerSource getter. It keeps its previous value when the
        /// driver enum has no case in the switch.
        /// </summary>
        private static SATriggerSource saTriggerSource = SATriggerSource.ExternalTrig1;

        /// <summary>
        /// When true, SetupTriggerBus routes marker 2 to sync output 3 and
        /// UpdateVsgModelToInstrument builds a pulse arb sequence before playback. When false,
        /// marker 1 is routed and playback is plain.
        /// </summary>
        public static bool BurstShappingMask { get; set; }
        /// <summary>
        /// Passed unchanged to GeneratePulseArbSequence when BurstShappingMask is set.
        /// </summary>
        public static double PAEnableDutyCycle { get; set; }

        /// <summary>
        /// The method used to establish a connection to the instrument
        /// </summary>
        /// <param name="instrumentAddress">The visa address of the instrument</param>
        /// <param name="referenceModuleAddress">The visa address of the reference module</param>
        /// <param name="log"></param>
        public static void Connect(String instrumentAddress, String referenceModuleAddress, Log log)
        {
            // Recorded before the lock, so a failing Connect still leaves this address behind.
            vXTAddress = instrumentAddress;
            try
            {
                // Taken inside the try so that the finally always releases it, including when
                // connect throws.
                Sem.WaitOne();
                Log = log;
                // A second Connect while already connected does nothing except replace the shared
                // Log.
                if (!IsConnected)
                {
                    try
                    {
                        // isClosed is cleared only after connect returns, because RemoveFiles and
                        // the range initialisers check isClosed before touching the driver.
                        connect(instrumentAddress, referenceModuleAddress, log);
                        IsConnected = true;
                        isClosed = false;
                    }
                    catch (Exception e)
                    {
                        IsConnected = false;
                        // The connected flag stays false, so a later Connect call retries the
                        // whole sequence.
                        throw e;
                    }
                }
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// check whether PXI software matched with VXT hardware
        /// </summary>
        private static void CheckSoftwareInvironmentForVXT()
        {
            // Purely advisory. Any exception, such as a missing registry key giving a null rk, is
            // swallowed, so a failed check never stops the connection.
            try
            {
                // check VXT firmware version
                Microsoft.Win32.RegistryKey hKLM = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                // Opened through the 64-bit registry view of HKLM.
                Microsoft.Win32.RegistryKey rk = hKLM.OpenSubKey(@"SOFTWARE\Keysight\MTRX");
                string FirmwareVersion = rk.GetValue("FirmwareVersion").ToString();
                Log.WriteLine(TraceLevel.Info, "VXT firmare version: " + FirmwareVersion);
                // The digits that ExtractNumber keeps are parsed as a decimal and compared with a
                // fixed threshold. Falling below it only logs a warning.
                decimal decimalFirmwareVersion = decimal.Parse(StaticMethods.ExtractNumber(FirmwareVersion));
                if (decimalFirmwareVersion < 1950000000M)
                {
                    Log.Warning("VXT firmware version is lower than 19.50, please update VXT firmware");
                }

                // VXT IVI driver version
                rk.Close();
                rk = hKLM.OpenSubKey(@"SOFTWARE\IVI");
                string IviStandardRootDir = rk.GetValue("IviStandardRootDir").ToString(); ;
                rk.Close();
                hKLM.Close();
                // The driver DLL path is built from the IVI root directory in the registry. The
                // version is taken from the file's ProductVersion metadata and compared the same
                // way as the firmware version.
                string driverPath = IviStandardRootDir + @"\Bin\KtM9420_64.dll";
                string driverVersion = FileVersionInfo.GetVersionInfo(driverPath).ProductVersion;
                Log.WriteLine(TraceLevel.Info, "VXT IVI Driver version: " + driverVersion);
                decimal decimalDriverVersion = decimal.Parse(StaticMethods.ExtractNumber(driverVersion));
                if (decimalDriverVersion < 2220000000M)
                {
                    Log.Warning("VXT IVI Driver version is lower than 2.2.2.0, please update VXT IVI driver or VXT firmware");
                }
            }
            catch (Exception)
            { 
            }
        }
        /// <summary>
        /// The method used to establish a connection to the instrument
        /// </summary>
        /// <param name="instrumentAddress">The visa address of the instrument</param>
        /// <param name="referenceModuleAddress">The visa address of the reference module</param>
        /// <param name="log"></param>
        private static void connect(String instrumentAddress, String referenceModuleAddress, Log log)
        {
            // Runs before any driver object exists and can only log, never throw.
            CheckSoftwareInvironmentForVXT();

            // Create an Instance of the Instrument 
            try
            {
                // COM creation fails when the driver is not registered. The error is rethrown with
                // the original message appended.
                ktM9420 = new Keysight.KtM9420.Interop.KtM9420();
            }
            catch (Exception e)
            {
                throw new Exception("VXT M942X firmware or driver not stalled: " + e.Message);
            }

            try
            {
                agM9300 = new Agilent.AgM9300.Interop.AgM9300();
            }
            catch (Exception e)
            {
                throw new Exception("M9300 firmware or driver not stalled: " + e.Message);
            }

            // Option string for the M9300. The VXT branch replaces it with its own string before
            // initialising.
            String options = "QueryInstrStatus=false, Simulate=false,ShareReferenceVisaSession=1, DriverSetup= Model=,Trace=false";

            // Whitespace-only addresses are rejected before any hardware call.
            if (String.IsNullOrEmpty((instrumentAddress.Trim())))
            {
                throw new Exception("VXT Address can not be null");
            }

            // A blank reference address is not fatal. agM9300 stays uninitialised, so
            // ExternalReferenceEnabled and ExternalReferenceFrequency return their fallbacks and
            // CheckReferenceLockedStatus does nothing.
            if (String.IsNullOrEmpty(referenceModuleAddress.Trim()))
            {
                log.WriteLine(TraceLevel.Warning, "M9300 address is empty,need initialize it via SFP and enable all output manually!");
            }
            else
            {
                try
                {
                    // Skipped when the M9300 session is already initialised, so its outputs are
                    // set only the first time.
                    if (!agM9300.Initialized)
                    {
                        options = "QueryInstrStatus=false, Simulate=false,ShareReferenceVisaSession=1, DriverSetup= Model=,Trace=false";
                        log.WriteLine(TraceLevel.Info, "Connecting M9300");
                        // IVI Initialize arguments are resource, ID query and reset. The module is
                        // ID-queried but not reset.
                        agM9300.Initialize(referenceModuleAddress, true, false, options);
                        // Output enables are only staged here; they reach the module when Apply is
                        // called below.
                        agM9300.ReferenceBase.Out1Enabled = true;
                        agM9300.ReferenceBase.Out2Enabled = true;
                        agM9300.ReferenceBase.Out3Enabled = true;
                        agM9300.ReferenceBase.Out4Enabled = true;
                        agM9300.ReferenceBase.Out5Enabled = true;
                        agM9300.ReferenceBase.Out5Enabled = true;
                        agM9300.ReferenceBase.Out5Enabled = true;
                        agM9300.ReferenceBase.BPOutEnabled = true;
                        agM9300.ReferenceBase.Ref10MHzOutEnabled = true;
                        agM9300.ReferenceBase.BackPlaneReferenceEnabled = true;
                        agM9300.Apply();
                        log.WriteLine(TraceLevel.Info, "M9300 initilized");
                    }
                }
                catch (Exception)
                {
                    // Every failure during M9300 set-up becomes this generic message, and the
                    // driver's own text is dropped.
                    throw new Exception("Failed to initilize reference module (M9300)");
                }
            }

            try
            {
                string message = "";
                // The address must contain "PXI", "::" and "INSTR". For example
                // "PXI10::0-0.0::INSTR" passes, while a TCPIP resource string is rejected.
                if (instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") && instrumentAddress.Contains("INSTR"))
                {
                    // For VXT
                    options = "QueryInstrStatus=false, Simulate=false,ShareReferenceVisaSession=1, DriverSetup= AppStart = false,Trace=false";
                    log.WriteLine(TraceLevel.Info, "Connecting VXT, please wait a moment......");
                    // Unlike the M9300, the VXT is both ID-queried and reset on initialisation.
                    ktM9420.Initialize(instrumentAddress, true, true, options);
                }
                else
                {
                    throw new Exception("PXI resource is invalid, can not be indentified");
                }

                int errCode = 0;
                if (ktM9420.Initialized == true)
                {
                    // The error queue is read right after initialising. A non-zero code only adds
                    // a warning below.
                    ktM9420.Utility.ErrorQuery(ref errCode, ref message);
                    // A VISA PXI session on the same address supplies the slot number that is
                    // recorded for the connection.
                    Keysight.Visa.PxiSession pxiInstr = new PxiSession(instrumentAddress);
                    hardwareResource.Slot = pxiInstr.Slot;
                    // UpdateConnection receives the live driver object; what it reads from it is
                    // outside this class.
                    hardwareResource.UpdateConnection(ktM9420);
                    if (errCode != 0)
                    {
                        log.WriteLine(TraceLevel.Warning, "Initilized successfully,but " + message);
                    }
                }
                else
                {
                    throw new Exception("Failed to initilize PXI VXT");
                }
            }
            catch (Exception error)
            {
                //If we failed to communicate with the instrument.
                if (ktM9420.Initialized) ktM9420.Close();
                // Cleanup on any failure: the driver session is closed if it was opened, the
                // resource data is cleared, and only the message is rethrown.
                hardwareResource.ClearData();
                throw new Exception(error.Message);
            }

            log.WriteLine(TraceLevel.Info, "VXT been connected");
            // The address fields are written only after a successful connection; the failure path
            // has already cleared them.
            hardwareResource.Address = vXTAddress;
            hardwareResource.ReferenceModuleAddress = referenceModuleAddress;
        }

        /// <summary>
        /// Queries frequency, level and sample-rate limits to log which options are installed. It
        /// also stores the maximum sample rate in dMaxmialSampleClock, which
        /// CheckWaveformCapabilityOfVsg compares against. Until this runs, that field keeps its 40
        /// MHz default.
        /// </summary>
        public static void CheckOption()
        {
            double min = 0, max = 0;
            try
            {
                Sem.WaitOne();
                //proces frequency option
                //Check if 504 or 506 is installed
                ktM9420.Source3.RF.Limits.Frequency(ref min, ref max);
                // An upper frequency limit above 4 GHz is logged as option 506; anything else as
                // 504.
                if (max > 4000000000)
                {
                    Log.WriteLine(TraceLevel.Info, "Frequeny Option installed: 506");
                }
                else
                {
                    Log.WriteLine(TraceLevel.Info, "Frequeny Option installed: 504");
                }

                //process power option
                //Check if 1EA is installed
                ktM9420.Source3.RF.OutputPort = KtM9420PortEnum.KtM9420PortRFOutput;
                // The output port is selected first so the level limits reported are those of the
                // RF Output port.
                ktM9420.Source3.RF.Limits.Level(ref min, ref max);
                // A maximum level above 20 dBm is logged as the 1EA power option.
                if (max > 20)
                {
                    Log.WriteLine(TraceLevel.Info, "Power Option installed: 1EA");
                }
                else
                {
                    Log.WriteLine(TraceLevel.Info, "Frequeny Option installed: Default");
                }

                //Process Bandwidth option
                //100MHz - B40, 200MHz - B85 - 500MHz - B1X
                ktM9420.IQAcquisition.Limits.SampleRate(ref min, ref max);
                // Stored before the band checks, so the value is recorded even when no option name
                // matches.
                dMaxmialSampleClock = max;
                // Only three bands are recognised: below 60 MHz, 90–110 MHz and 190–210 MHz. A
                // maximum such as 75 MHz records the rate but logs no option.
                if (max < 60000000)
                {
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B40");
                }
                else if (max > 90000000 && max < 110000000)
                {
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B85");
                }
                else if (max > 190000000 && max < 210000000)
                {
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B1X");
                }
            }
            catch (Exception e)
            {
                // Any driver failure is rethrown with this prefix, after the finally has released
                // Sem.
                throw new Exception("Failded to check options: " + e.Message);
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// Closes the instrument
        /// </summary>
        public static void Close()
        {
            // Waited on outside a try. close() catches its own errors through the catch below, so
            // Release still runs.
            Sem.WaitOne();
            if (isConnected)
            {
                try
                {
                    close();
                    isConnected = false;
                    isClosed = true;
                }
                catch (Exception)
                {
                    // A failed close() leaves the instrument marked connected and isClosed
                    // unchanged, so Close can be called again.
                    isConnected = true;
                }
            }
            Sem.Release();
        }

        /// <summary>
        /// Turns off RF output, stops modulation, applies and closes the VXT session, then clears
        /// backplane routes if SetupTriggerBus ever set resourceDesc. Both parts skip themselves
        /// when their resource is absent.
        /// </summary>
        private static void close()
        {
            if (ktM9420 != null && ktM9420.Initialized == true)
            {
                ktM9420.Source.RF.OutputEnable = false;
                ktM9420.Source3.Modulation3.Stop();
                ktM9420.Apply();
                ktM9420.Close();
                if (Log != null)
                {
                    Log.WriteLine(TraceLevel.Info, "PXI VSG has been disconnected");
                }
            }
            // resourceDesc is non-empty only after SetupTriggerBus has built the backplane
            // resource string.
            if (!String.IsNullOrEmpty(resourceDesc))
            {
                try
                {
                    using (KtMTrig ktMtrig = new KtMTrig(resourceDesc, false, false))
                    {
                        // Clears routes and reservations for all clients, then waits 200 ms before
                        // closing the session. Any failure here is ignored so the close can
                        // complete.
                        ktMtrig.System.Administration.ClearAllRoutesAndReservationsAllClients();
                        Thread.Sleep(200);
                        ktMtrig.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Single tone VSG RF amplitude
        /// </summary>
        public static double Amplitude
        {
            // Getter pattern shared by the numeric properties: read the live driver value under
            // Sem when connected, otherwise the cached field. The value is put in the
            // thread-static temp and returned after release.
            get
            {
                try
                {
                    Sem.WaitOne();
                    temp = isConnected ? ktM9420.Source3.RF.Level : amplitude;
                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // When connected the value goes to the driver and Apply, and the cached field
                    // is left as it was. After Close the getter therefore returns whatever was
                    // last set while disconnected.
                    if (isConnected)
                    {
                        ktM9420.Source3.RF.Level = value;
                        ktM9420.Apply();
                    }
                    else
                    {
                        amplitude = value;
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        // <summary>
        /// VSG RF output frequency
        /// </summary>
        public static double SourceFrequency
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Same pattern as Amplitude, reading the source RF frequency.
                    temp = isConnected ? ktM9420.Source3.RF.Frequency : sourceFrequency;
                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // As with Amplitude, only one of the driver and the cache is written,
                    // depending on the connection state.
                    if (isConnected)
                    {
                        ktM9420.Source3.RF.Frequency = value;
                        ktM9420.Apply();
                    }
                    else
                    {
                        sourceFrequency = value;
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// Two Tone VSG IQ gain balance
        /// </summary>
        public static double IQGainBalance
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Reads the baseband I/Q gain balance from the modulation subsystem.
                    temp = isConnected ? ktM9420.Source3.Modulation3.BaseBandGainBalance : iqGainBalance;
                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // The cached iqGainBalance is updated only while disconnected.
                    if (isConnected)
                    {
                        ktM9420.Source3.Modulation3.BaseBandGainBalance = value;
                        ktM9420.Apply();
                    }
                    else
                    {
                        iqGainBalance = value;
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        // <summary>
        /// Two Tone VSG IQ delay
        /// </summary>
        public static double IQDelay
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Reads the baseband delay in the same live-or-cached way.
                    temp = isConnected ? ktM9420.Source3.Modulation3.BasebandDelay : iqDelay;
                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    if (isConnected)
                    {
                        ktM9420.Source3.Modulation3.BasebandDelay = value;
                        ktM9420.Apply();
                    }
                    // Unlike Amplitude, the cached delay is always updated, so a later
                    // disconnected read returns the last value written in either state.
                    iqDelay = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// output RF or not
        /// </summary>
        public static bool RFOutputEnabled
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // There is no cached value: the getter reports false whenever disconnected.
                    temp2 = isConnected ? ktM9420.Source3.RF.OutputEnable : false;

                }
                finally
                {
                    Sem.Release();
                }
                return temp2;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // Writes are dropped silently while disconnected.
                    if (isConnected)
                    {
                        ktM9420.Source3.RF.OutputEnable = value;
                        ktM9420.Apply();
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// use external reference
        /// </summary>
        public static bool ExternalReferenceEnabled
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Needs both a connected VXT and an initialised M9300. Without either, it
                    // reports false.
                    temp2 = isConnected && agM9300.Initialized ? agM9300.ReferenceBase3.ExternalReferenceEnabled : false;

                }
                finally
                {
                    Sem.Release();
                }
                return temp2;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // Ignored unless the reference module was initialised during connect.
                    if (isConnected && agM9300.Initialized)
                    {
                        agM9300.ReferenceBase3.ExternalReferenceEnabled = value;
                        agM9300.Apply();
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// Refernece external frequency
        /// </summary>
        public static double ExternalReferenceFrequency
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Falls back to the cached 10 MHz default when the M9300 is not available.
                    temp = isConnected && agM9300.Initialized ? agM9300.ReferenceBase3.ExternalReferenceFrequency : externalReferenceFrequency;

                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    if (isConnected && agM9300.Initialized)
                    {
                        agM9300.ReferenceBase3.ExternalReferenceFrequency = value;
                        agM9300.Apply();
                    }
                    // Cached in both states, so the last requested frequency survives a
                    // disconnect.
                    externalReferenceFrequency = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// runtime scaling
        /// </summary>
        public static double RuntimeScaling
        {
            get
            {
                // Reads the scale factor stored in the header of CurrentPlayingFile on the
                // instrument. With no file selected or no connection, the cached runtimeScaling
                // (0.7 by default) is returned.
                double scaleFactor = 0, rmsValue = 0, sampleClock = 0;
                try
                {
                    Sem.WaitOne();
                    if (isConnected && !String.IsNullOrEmpty(CurrentPlayingFile))
                    {
                        ktM9420.Source3.Modulation3.IQ.ArbInformation(CurrentPlayingFile, ref sampleClock, ref rmsValue, ref scaleFactor);
                        temp = scaleFactor; ;
                    }
                    else
                    {
                        temp = runtimeScaling;
                    }
                    // Returning inside the try still runs the finally, so Sem is released after
                    // temp is read.
                    return temp;
                }
                finally
                {
                    Sem.Release();
                }

            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    double scaleFactor = 0, rmsValue = 0, sampleClock = 0;
                    if (isConnected && !String.IsNullOrEmpty(CurrentPlayingFile))
                    {
                        // Read-modify-write of the arb header: sample clock and RMS are read back
                        // first so that only the scale factor changes.
                        ktM9420.Source3.Modulation3.IQ.ArbInformation(CurrentPlayingFile, ref sampleClock, ref rmsValue, ref scaleFactor);
                        ktM9420.Source3.Modulation3.IQ.EditArbInformation(CurrentPlayingFile, sampleClock, rmsValue, value);
                        ktM9420.Apply();
                    }
                    // Cached even when no file is selected, so the value is kept while
                    // disconnected.
                    runtimeScaling = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// sample clock
        /// </summary>
        public static double SampleClock
        {
            get
            {
                // Same header read as RuntimeScaling, but returns the sample clock field. The
                // local sampleClock shadows the static field, hence M942X.sampleClock below.
                double scaleFactor = 0, rmsValue = 0, sampleClock = 0;
                try
                {
                    Sem.WaitOne();
                    if (isConnected && !String.IsNullOrEmpty(CurrentPlayingFile))
                    {
                        ktM9420.Source3.Modulation3.IQ.ArbInformation(CurrentPlayingFile, ref sampleClock, ref rmsValue, ref scaleFactor);
                        temp = sampleClock;
                    }
                    else
                    {
                        temp = M942X.sampleClock;

                    }
                    return temp;
                }
                finally
                {
                    Sem.Release();
                }

            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    double scaleFactor = 0, rmsValue = 0, sampleClock = 0;
                    if (isConnected && !String.IsNullOrEmpty(CurrentPlayingFile))
                    {
                        ktM9420.Source3.Modulation3.IQ.ArbInformation(CurrentPlayingFile, ref sampleClock, ref rmsValue, ref scaleFactor);
                        // Only the sample clock in the header is replaced; RMS and scale factor
                        // are written back unchanged.
                        ktM9420.Source3.Modulation3.IQ.EditArbInformation(CurrentPlayingFile, value, rmsValue, scaleFactor);
                        ktM9420.Apply();
                    }
                    // The static field is named explicitly because the local variable declared
                    // above hides it.
                    M942X.sampleClock = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// Remove current uploaded wavefoom file
        /// </summary>
        public static void RemoveFiles(string directory)
        {
            // Returns without touching the instrument when no connection has been made since the
            // last Close.
            if (isClosed)
                return;
            try
            {
                Sem.WaitOne();
                // Playback is stopped before arbs are removed from the catalog.
                ktM9420.Source3.Modulation3.Stop();
                string catalogContents = ktM9420.Source3.Modulation3.CatalogContents();
                // The catalog is split into lines, and the first comma-separated field of each
                // line is taken as the arb name to remove.
                string[] catalogLines = catalogContents.Split('\n');
                foreach (string catalogLine in catalogLines)
                {
                    string[] catalogFields = catalogLine.SplitByComma();
                    ktM9420.Source3.Modulation3.IQ.RemoveArb(catalogFields[0]);
                }
            }
            catch (Exception)
            {
                // Any failure during the removal loop is reported with this single message.
                throw new Exception("Failed to to clean the BB Generator");
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// Apply the external reference setting to the reference module and check its lock status.
        /// if all trails fail, then an exception will be thrown out.
        /// </summary>
        /// <param name="externelReferenceEnabled">whether the external reference is used</param>
        /// <param name="externelRerenceSignalFrequency">frequency of the external reference signal</param>
        public static void CheckReferenceLockedStatus(Boolean externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            // Does nothing, without raising an error, when the VXT is disconnected or the M9300
            // was never initialised.
            if (isConnected && agM9300.Initialized)
            {
                try
                {

                    Sem.WaitOne();
                    agM9300.ReferenceBase3.ExternalReferenceEnabled = externelReferenceEnabled;
                    agM9300.ReferenceBase3.ExternalReferenceFrequency = externelRerenceSignalFrequency;
                    agM9300.Apply();
                    // Runs while this method holds Sem, so the polling below blocks other
                    // instrument calls for up to about half a second.
                    CheckReferenceLockStatus();
                }
                catch (Exception)
                {
                    // Every failure, including the lock timeout from CheckReferenceLockStatus,
                    // surfaces as this one message.
                    throw new Exception("Failed to check locking status of reference module (M9300)");
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        private static void CheckReferenceLockStatus()
        {
            // Polling budget. Each pass sleeps 100 ms and decrements the counter. The loop leaves
            // on lock or when the counter reaches 0, which is at most 5 sleeps (about 500 ms), and
            // the Locked check below decides the outcome.
            int TrailNumber = 5;

            // Check if closed lock by querying the ReferenceBase.Locked() property
            // keep checking untill we got the lock
            // otherwise the trail chances was used up
            do
            {
                Thread.Sleep(100);
                TrailNumber--;
                if (0 == TrailNumber)
                {
                    break;
                }
            } while (!agM9300.ReferenceBase3.Locked);

            // Locked is read again after the loop, so a lock reached during the last sleep still
            // counts as success.
            if (!agM9300.ReferenceBase3.Locked)
            {
                throw new Exception("failed to lock reference signal");
            }
            // Uses the one-argument WriteLine overload, unlike the TraceLevel calls elsewhere.
            Log.WriteLine("reference signal locked successfully");


        }

        /// <summary>
        /// select waveform
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool SelectWaveform(string fileName)
        {
            // Only records the name for later calls; nothing is sent to the instrument and the
            // result is always true.
            CurrentPlayingFile = fileName;

            return true;
        }

        /// <summary>
        /// Takes Sem itself, so callers must not already hold it. It builds the backplane trigger
        /// routes through the chassis trigger driver and sets up the VXT sync outputs.
        /// </summary>
        private static void SetupTriggerBus()
        {
            Sem.WaitOne();

            try
            {
                // With no connection the whole set-up is skipped and the method returns normally.
                if (isConnected)
                {
                    #region Configuration
                    int segment = 0;
                    //Get Chassis information
                    try
                    {
                        // The chassis address comes from HardwareClass. The chassis number read
                        // from it is needed for the backplane resource string below.
                        String PxiChassisAddress = global::Hardware.HardwareClass.PxiChassisLocationInfo();
                        Log.WriteLine("PXI chassis address: " + PxiChassisAddress);
                        using (Keysight.KtMPxiChassis.KtMPxiChassis instrument = new Keysight.KtMPxiChassis.KtMPxiChassis(PxiChassisAddress, false, false))
                        {
                            ChassisNumber = instrument.System.ChassisNumber;
                            instrument.Close();
                            Log.WriteLine("Chassis Number: " + ChassisNumber);
                        }

                    }
                    catch (Exception e)
                    {
                        throw new Exception("failed to initilize PXI chassis, need check whether chassis driver has been installed or nor" + e.Message);
                    }
                    // Slot to segment mapping: slots up to 6 give segment 1, 7–12 give 2, and
                    // anything higher gives 3. For example, slot 9 gives segment 2.
                    PxiSession pxiInstr = new PxiSession(vXTAddress);
                    if (pxiInstr.Slot <= 6)
                        segment = 1;
                    else if (pxiInstr.Slot > 6 && pxiInstr.Slot <= 12)
                        segment = 2;
                    else
                        segment = 3;
                    //Create an instance of the M9018 class
                    try
                    {
                        // For chassis 1 this gives "PXI0::1::BACKPLANE". It is kept in the static
                        // field so close() can clear the same routes later.
                        resourceDesc = "PXI0::" + ChassisNumber.ToString() + "::BACKPLANE";
                        using (KtMTrig ktMTrig = new KtMTrig(resourceDesc, false, false))
                        {
                            Log.WriteLine("PXI chassis initialized");
                            //Clear all routes and reservations of the backplane trigger lines
                            ktMTrig.System.Administration.ClearAllRoutesAndReservationsAllClients();

                            // Setup VSG/VSA synchronization - VSG PXI_TRIG(2) routed to the adjacent segments
                            if (segment == 1)  //for device installed in segment from 1-6,PXI VSA installed above VSG, connect PXI_VSA to inside network, then VSA capture data from VSG sourceout(PXI_VSA<-Network<-PXI_VSG)
                            {
                                ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 2);
                                ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 2);
                            }
                            else if (segment == 2) //for device installed in segment from 7-12
                            {
                                ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 2);
                                ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 2);
                            }
                            else  //for device installed in segment from 13-16
                            {
                                ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 2);
                                ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 2);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Chassis-trigger failures are wrapped with the driver message appended.
                        throw new Exception("Failed to use M9018 to configure the trigger bus:" + e.Message);
                    }

                    // For VXT
                    //Enable trig out synch,output Marker is 10us
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.Enable = true;
                    // Pulse width 0.00001 s, which is the 10 µs marker mentioned above.
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.PulseWidth = 0.00001;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.Mode = KtM9420TriggerModeEnum.KtM9420TriggerModePulse;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.Polarity = KtM9420TriggerPolarityEnum.KtM9420TriggerPolarityPositive;
                    // Output to PXI Trigger 2
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.Destination = Keysight.KtM9420.Interop.KtM9420TriggerEnum.KtM9420TriggerPXITrigger2;
                    // The pulse is driven by the waveform's data marker rather than by a playback
                    // event.
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.Type = KtM9420SourceSynchronizationTriggerTypeEnum.KtM9420SourceSynchronizationTriggerTypeDataMarker;
                    // Marker 1 of the waveform triggers the PXI trigger 2 output.
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger.DataMarker = KtM9420MarkerEnum.KtM9420Marker1;

                    // Configure source sync output 2 to be the LO Marker
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.Enable = true;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.Mode = KtM9420TriggerModeEnum.KtM9420TriggerModeLevel;
                    // Sync output 2 follows marker 1 as a level onto the internal trigger, rather
                    // than as a pulse.
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.Destination = KtM9420TriggerEnum.KtM9420TriggerInternalTrigger;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.Polarity = KtM9420TriggerPolarityEnum.KtM9420TriggerPolarityPositive;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.Type = KtM9420SourceSynchronizationTriggerTypeEnum.KtM9420SourceSynchronizationTriggerTypeDataMarker;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger2.DataMarker = KtM9420MarkerEnum.KtM9420Marker1; // Marker length has been configured with waveform profile when uploading module


                    //configure burst shape
                    //1. enable source sync output 3 to be the shape Marker
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger3.Enable = true;
                    // Sync output 3 is level-mode and goes to the front panel. Its marker is
                    // chosen below from BurstShappingMask.
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger3.Mode = KtM9420TriggerModeEnum.KtM9420TriggerModeLevel;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger3.Polarity = KtM9420TriggerPolarityEnum.KtM9420TriggerPolarityPositive;
                    //Output to the front panel trigger
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger3.Destination = KtM9420TriggerEnum.KtM9420TriggerFrontPanelTrigger;
                    ktM9420.Source.Tigger.SynchronizationOutputTrigger3.Type = KtM9420SourceSynchronizationTriggerTypeEnum.KtM9420SourceSynchronizationTriggerTypeDataMarker;
                    //select the burst mask marker or the ACP synch marker
                    if (BurstShappingMask)
                    {
                        //marker for RF enbale signal (ramp-up/down)
                        ktM9420.Source.Tigger.SynchronizationOutputTrigger3.DataMarker = KtM9420MarkerEnum.KtM9420Marker2;
                    }
                    else
                    {
                        // Without burst shaping, the front panel carries the same marker 1 as the
                        // PXI trigger.
                        ktM9420.Source.Tigger.SynchronizationOutputTrigger3.DataMarker = KtM9420MarkerEnum.KtM9420Marker1;
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Rethrown unchanged after the finally releases Sem.
                throw e;
            }
            finally
            {
                Sem.Release();
            }

        }

        /// <summary>
        /// Configure PXI VSG objects
        /// </summary>
        /// <param name="model"></param>
        /// <exception cref="Exception"></exception>
        public static void UpdateVsgModelToInstrument(InstrumentModel model)
        {
            //check the status of backplane trigger line firstly,if still be used by previous VSA/VSG, then the configuration will failed
            SetupTriggerBus();
            // SetupTriggerBus has already acquired and released Sem; this method takes it only
            // now, because the lock is not reentrant.
            try
            {

                Sem.WaitOne();
                SignalGeneratorModel vsgModel = model as SignalGeneratorModel;
                // A non-generator model returns here; the trigger bus has already been
                // reconfigured and the finally still releases Sem.
                if (vsgModel == null) return;

                // Enable module and source
                ktM9420.Source3.Modulation3.Enabled = false;
                // Modulation and the arb stay disabled while settings change and are enabled again
                // just before Apply at the end.
                ktM9420.Source3.Modulation3.IQ.ArbEnabled = false; //temp disable for efficency 
                // M9020 only supports the instrument to restart waveform playback of the waveform on pxi if a signal is received from 10MHz reference
                // In addition, the current synchronization scheme does not work when playing back waveforms of 
                //duration less or close to 2 ms
                ktM9420.Source3.Modulation3.StartPlaybackOn10MHzClock = true;

                // Source RF
                ktM9420.Source3.RF.OutputPort = Keysight.KtM9420.Interop.KtM9420PortEnum.KtM9420PortRFOutput;
                // Frequency, level and output enable are copied straight from the model; range
                // clipping is done elsewhere by InitializeVsgRanges.
                ktM9420.Source3.RF.Frequency = vsgModel.Frequency;
                ktM9420.Source3.RF.Level = vsgModel.Amplitude; // the input power detected by the reference measurement receiver within the VXT; 
                ktM9420.Source3.RF.OutputEnable = vsgModel.RFOutputEnabled;

                //IQ modulation setting
                ktM9420.Source3.Modulation3.BasebandDelay = vsgModel.IQAdjustmentsEnabled ? vsgModel.IQDelay : 0;
                // Bi-polar adjustment scale the I samples by (1.0 - GainBalance) and Q samples by (1.0 + GainBalance).
                ktM9420.Source3.Modulation3.BaseBandGainBalance = vsgModel.IQAdjustmentsEnabled ? vsgModel.IQGainBalance : 0;
                // Baseband shift in frequency and phase
                ktM9420.Source3.Modulation3.BasebandPower = 0;
                // Baseband power and frequency offsets are forced to zero on every update.
                ktM9420.Source3.Modulation3.BasebandFrequency = 0;

                #region IQScaling
                //IQ scale down (runtime scaling), sample clock -Ts and bandwidth
                double rmsValue = 0, sampleClock = 0, scaleFactor = 0;
                // The header of the already uploaded waveform supplies the RMS value that is
                // written back below.
                ktM9420.Source3.Modulation3.IQ.ArbInformation(CurrentPlayingFile, ref sampleClock, ref rmsValue, ref scaleFactor);
                // Waveforms whose header RMS is below 0.1 are rejected before anything is played.
                if (rmsValue < 0.1)
                {
                    throw new Exception("Rms power of waveform is less than 0.1,need apply CFR to reduce PAPR firstly");
                }
                // the value of dynamic range(power, papr), vsg is 10 to 85; vsa is 12 to 100)
                scaleFactor = vsgModel.RuntimeScaling * 0.01;

                // the sample clock as defined by the Arbitrary File Header
                sampleClock = vsgModel.SampleClock;

                // The model's runtime scaling is a percentage, so 70 becomes a scale factor of
                // 0.7. The sample clock is written together with the stored RMS.
                ktM9420.Source3.Modulation3.IQ.EditArbInformation(CurrentPlayingFile, sampleClock, rmsValue, scaleFactor);
                #endregion


                // With burst shaping, a pulse arb sequence built from the duty cycle replaces
                // plain playback, configured through the Source rather than the Source3 interface.
                if (BurstShappingMask)  //if check the burst shaping maks, then we need enable burst enable singal when uploading,otherwise disable it
                {
                    #region BurstEnabling
                    //AC PA power measurement including "burst ramp-up/down" which happened in the waveforms the start and ending 10ms
                    //if ignore that signal, mean value of PA power will become large,so we add burst enble signa during uploading/editing file (for VSG)
                    //For simplify, we configure CH0 only with some marker signal (CH0 Marker3) to output "burst ramp-up/down signal"
                    //Then configure Sync output Marker3 to map CH0 Marker3 to the rare of Trigger output
                    //Configure out-trigger (compsated by delay) custom level (<0.5)
                    //add burst enable singal (+/- 10ms * 2), need provide two intput 
                    //1. non-burst duration - meaning that after how much time later, then we can make the burst signal (0= to the begnning)
                    //2. PA duty cycle - sepcified in the test
                    //define first.
                    ktM9420.Source3.GeneratePulseArbSequence(CurrentPlayingFile, 0, PAEnableDutyCycle);
                    // The catalog query's return value is discarded.
                    ktM9420.Source3.Modulation3.CatalogContents();
                    //then define the play mode
                    //for PXI VSG, need preload burst asset including:
                    //CurrentPlayingFile, which passed by SelectWaveform() when clicking apply button
                    //.\\BurstShaper01-for-ACPLeft.wfm, the File name depends on PaDutyCycle and running time,the left one is the above one based on 20% PAResponseTime and 50% PADutyCycle
                    //.\\BurstShaper01-for-ACPRight.wfm,
                    ktM9420.Source.Modulation.ArbPlayConfigure(CurrentPlayingFile, KtM9420ArbPlayModeEnum.KtM9420ArbPlayModePlaySequence, 0);//time0 is at beginning of the wave (start, ramp up & end ramp up
                    #endregion
                }

                //play the waveform
                ktM9420.Source3.Modulation3.PlayArb(CurrentPlayingFile, KtM9420StartEventEnum.KtM9420StartEventImmediate);

                // Arb and baseband generator are re-enabled only after PlayArb, so nothing reaches
                // the modulator while it is being reconfigured.
                ktM9420.Source3.Modulation3.IQ.ArbEnabled = true; // VXT IQ Modulator
                ktM9420.Source3.Modulation3.Enabled = true; // Baseband Generator
                // Apply parameters to the instrument
                ktM9420.Apply();
                // A 50 ms pause after Apply, before Sem is released to other callers.
                Thread.Sleep(50);

            }
            catch (Exception ex)
            {
                //If the instrument refuse to work with the set parameters, reset the instrument and throw exception
                ktM9420.Utility.Reset();
                // Any failure resets the instrument before rethrowing, so a partial configuration
                // is not left active.
                throw new Exception("Failed to setup signal generator after uploading file: " + ex.Message);
            }
            finally
            {
                Sem.Release();
            }
        }


        /// <summary>
        /// the PXI VSG checks the status of the selected module (translate *.wfm file into *.wfmx file)
        /// </summary>
        /// <param name="pcFileName"></param>
        /// <param name="instrumentFileName"></param>
        /// <exception cref="Exception"></exception>
        public static void Download(string pcFileName, string instrumentFileName)
        {
            // The PC file is renamed to name + ".wfm", deleting any earlier file with that name
            // first. After this the original path no longer exists, so a second call with the same
            // name fails at Move.
            try
            {
                if (File.Exists(pcFileName + ".wfm")) //AWG comparability problems when both wfmx and wfm transfered
                    File.Delete(pcFileName + ".wfm");
                File.Move(pcFileName, pcFileName + ".wfm");
            }
            catch (Exception)
            {
                throw new Exception("Failed to rename the wfm file before downloading");
            }

            try
            {
                // From here on every step runs under Sem; the rename above needed no instrument
                // access.
                Sem.WaitOne();
                try
                {
                    //ensure the wfm file is available before downloading
                    FileStream fileStreamReader = File.Open(pcFileName + ".wfm", FileMode.Open, FileAccess.Read, FileShare.Read);
                    // The file is opened and closed again only to confirm it is readable before
                    // the instrument is stopped.
                    fileStreamReader.Close();
                    ktM9420.Source3.Modulation3.Stop();
                    ktM9420.Source3.Modulation3.Enabled = false;
                    ktM9420.Source3.Modulation3.IQ.ArbEnabled = false;
                    // The instrument is reset to defaults before cleanup, so any playing set-up is
                    // discarded.
                    ktM9420.Utility.ResetWithDefaults();

                    //Clean all loaded arb files
                    ktM9420.Source3.Modulation3.IQ.RemoveArb(instrumentFileName);
                    // After the named arb is removed, every remaining catalog entry is removed
                    // too, by the first comma field of each line.
                    string catalogContents = ktM9420.Source3.Modulation3.CatalogContents();
                    string[] catalogLines = catalogContents.Split('\n');
                    foreach (string catalogLine in catalogLines)
                    {
                        string[] catalogFields = catalogLine.SplitByComma();
                        ktM9420.Source3.Modulation3.IQ.RemoveArb(catalogFields[0]);
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Failed to to clean the BB Generator");
                }

                //Download the specified file
                try
                {
                    // Uploaded under the instrument name from the renamed .wfm file, through the
                    // encrypted-file upload call.
                    ktM9420.Source3.Modulation3.IQ.UploadArbEncryptedFile(instrumentFileName, pcFileName + ".wfm");
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to download waveform file: " + instrumentFileName + "," + e.Message);
                }

                #region Check error and whether downloading success
                int errorCode = 0;
                string error = "";
                // Success needs both an empty error queue and the name appearing in the catalog
                // text. A non-zero error code also resets the instrument.
                ktM9420.Utility.ErrorQuery(ref errorCode, ref error);
                if (errorCode != 0)
                {
                    ktM9420.Utility.Reset();
                    throw new Exception("PXI VSG Uploading file: " + instrumentFileName + " failed");
                }
                else
                {
                    String catalogContents = ktM9420.Source3.Modulation3.CatalogContents();
                    // Substring check on the raw catalog text; a name that only appears inside a
                    // longer entry also passes.
                    if (!catalogContents.Contains(instrumentFileName))
                        throw new Exception("PXI VSG Uploading file: " + instrumentFileName + " failed");

                    Log.WriteLine(TraceLevel.Info, instrumentFileName + " is downloaded sucessfully");
                }
                #endregion
            }
            catch (Exception e)
            {
                // Rethrown after the finally releases Sem.
                throw e;
            }
            finally
            {
                Sem.Release();
            }

        }

        /// <summary>
        /// check error queue
        /// </summary>
        /// <returns></returns>
        public static string CheckErrorQueue()
        {
            // Returns only the message text from the error queue and discards the code. It does
            // not check the connection first.
            try
            {
                Sem.WaitOne();
                int errorCode = 0;
                String detailMsg = string.Empty;
                ktM9420.Utility.ErrorQuery(ref errorCode, ref detailMsg);
                return detailMsg;
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// reset VXT with default config
        /// </summary>
        public static void Reset()
        {
            try
            {
                Sem.WaitOne();
                // Reset is skipped while disconnected, but Sem is still taken and released.
                if (isConnected)
                {
                    ktM9420.Utility.Reset();
                }
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// Based on confgurtable ranges
        /// </summary>
        /// <param name="ranges"></param>
        /// <exception cref="Exception"></exception>
        public static void InitializeVsgRanges(InstrumentModel model, Ranges ranges)
        {
            // Returns early for a non-generator model or when the instrument is closed. Driver
            // exceptions are not caught here but propagate once Sem is released.
            SignalGeneratorModel vsgModel = model as SignalGeneratorModel;
            if (vsgModel == null)
                return;
            if (isClosed) return;
            double lowerRange = 0;
            double upperRange = 0;
            try
            {
                Sem.WaitOne();
                ktM9420.Source3.RF.Limits.Frequency(ref lowerRange, ref upperRange);
                // SetAndClip receives the model's frequency setting with the hardware limits as
                // bounds.
                ranges.SetAndClip(vsgModel.FrequencySetting, lowerRange, upperRange);

                // The RF Output port is selected before the level limits are queried, as in
                // CheckOption.
                ktM9420.Source3.RF.OutputPort = KtM9420PortEnum.KtM9420PortRFOutput;
                ktM9420.Source3.RF.Limits.Level(ref lowerRange, ref upperRange);
                ranges.SetAndClip(vsgModel.AmplitudeSetting, lowerRange, upperRange);

                //IQ sample clock, iq scale, gain/delay
                ktM9420.IQAcquisition.Limits.SampleRate(ref lowerRange, ref upperRange);
                ranges.SetAndClip(vsgModel.SampleClockSetting, lowerRange, upperRange);
                // Fixed software bounds: gain balance ±1 and delay ±0.25 µs, whatever the hardware
                // reports.
                ranges.SetAndClip(vsgModel.IQGainBalanceSetting, -1, 1);
                ranges.SetAndClip(vsgModel.IQDelaySetting, -0.25e-6, 0.25e-6);

                //Process Bandwidth option
                //40MHz - B40, 100MHz - B85 - 200MHz - B1X
                if (upperRange < 60000000)
                {
                    // upperRange now holds the maximum sample rate, so the same option bands as in
                    // CheckOption are logged.
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B40");
                }
                else if (upperRange > 90000000 && upperRange < 110000000)
                {
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B85");
                }
                else if (upperRange > 190000000 && upperRange < 210000000)
                {
                    Log.WriteLine(TraceLevel.Info, "BandWidth option(Sample rate option) installed: B1X");
                }
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// Initialize ranges for VSA
        /// </summary>
        /// <param name="model"></param>
        /// <param name="ranges"></param>
        /// <exception cref="Exception"></exception>
        public static void InitializeVsaRanges(InstrumentModel model, Ranges ranges)
        {
            // Same shape as InitializeVsgRanges, but for receiver frequency and IQ acquisition
            // sample rate.
            SignalAnalyzerModel vsaModel = model as SignalAnalyzerModel;
            if (vsaModel == null)
                return;
            if (isClosed) return;
            double lowerRange = 0;
            double upperRange = 0;
            try
            {
                Sem.WaitOne();
                //RF input frequency range
                ktM9420.Receiver2.RF2.Limits.Frequency(ref lowerRange, ref upperRange);
                ranges.SetAndClip(vsaModel.FrequencySetting, lowerRange, upperRange);

                //IQ ACQ sample rate
                ktM9420.IQAcquisition.Limits.SampleRate(ref lowerRange, ref upperRange);
                ranges.SetAndClip(vsaModel.SampleRateSetting, lowerRange, upperRange);
            }
            catch (Exception error)
            {
                // Failures are rewrapped with only the message kept.
                throw new Exception(error.Message);
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// check whether wavefrom needs fitted the VSG sample rate capability
        /// </summary>
        /// <param name="waveformProfile"></param>
        public static void CheckWaveformCapabilityOfVsg(WaveformProfile waveformProfile)
        {
            // Compares with dMaxmialSampleClock, which is 40 MHz until CheckOption runs. For
            // example, 80 MHz exceeds it, logs "need install option B40 or B85" and throws. Rates
            // between 40 and 50 MHz, and exactly 200 MHz, throw with an empty hint.
            string speclInfo = "";
            if (waveformProfile.SampleRate > dMaxmialSampleClock)
            {
                if (waveformProfile.SampleRate > 50000000 && waveformProfile.SampleRate < 100000000)
                {
                    speclInfo = "need install option B40 or B85";
                }
                else if (waveformProfile.SampleRate >= 100000000 && waveformProfile.SampleRate < 200000000)
                {
                    speclInfo = "need install option B1X";
                }
                else if (waveformProfile.SampleRate > 200000000)
                {
                    speclInfo = "";   // over limitation of options
                }
                // The limit is logged in MHz before the option hint.
                Log.WriteLine(TraceLevel.Info, "options installed which only supporting maxmial sample clock " + dMaxmialSampleClock / 1000000 + " MHz");
                Log.WriteLine(TraceLevel.Info, speclInfo);
                throw new Exception("the signal generator sample clock is not enough to play processed waveform");
            }
        }

        /// <summary>
        /// Updates the AcpParameter and return maxmial count of ACP which VSA can support
        /// </summary>
        /// <param name="aCPParameter"></param>
        /// <returns></returns>
        public static int CheckAcpCapability(AcpParameter aCPParameter)
        {
            // Offsets are read as 2n+1 entries with the main channel in the middle, so n =
            // (count-1)/2 adjacent channels per side. Each key is an offset and each value a
            // bandwidth. Keys -10,-5,0,5,10 MHz give n = 2, and the result relies on the
            // enumeration order of Offsets.
            int adjoinCount = (aCPParameter.Offsets.Count - 1) / 2;
            double[] myAcpOffsets = new double[(aCPParameter.Offsets.Count - 1) / 2];
            KeyValuePair<double, double>[] myOffsets = aCPParameter.Offsets.ToArray();
            double mainChannelBandwidth = myOffsets[(myOffsets.Length - 1) / 2].Value;
            double adjacentPitch = myOffsets[(myOffsets.Length - 1) / 2 + 1].Key;
            double offset = myOffsets[(myOffsets.Length - 1)].Value;
            // Total span runs from the lower edge of the first channel to the upper edge of the
            // last. With 4 MHz channels at ±10 MHz that is |10+2 - (-10-2)| = 24 MHz.
            double span = Math.Abs(myOffsets[(myOffsets.Length - 1)].Key + myOffsets[(myOffsets.Length - 1)].Value / 2 - (myOffsets[0].Key - myOffsets[0].Value / 2)); ;
            double max = 0, min = 0;
            string specInfo = "";
            try
            {
                Sem.WaitOne();
                // Only the span limits are read under Sem; the rest of the method is plain
                // arithmetic on the values returned.
                ktM9420.SpectrumAcquisition.Limits.Span(ref min, ref max);
            }
            catch (Exception error)
            {
                throw error;
            }
            finally
            {
                Sem.Release();
            }

            // When the span fits, the method returns all n adjacent pairs without logging.
            if (span > max)
            {
                // When the span does not fit, the count restarts at 0 and is rebuilt below from
                // the offsets that fit within the maximum span.
                adjoinCount = 0;
                Log.WriteLine(TraceLevel.Info, "The maximial span which VXT can support here is: " + max / 1000000 + " MHz");
                // Hints are produced only for exact maximums of 40, 80 or 160 MHz; any other
                // maximum logs an empty hint.
                if (max == 40000000 && span < 80000000)
                {
                    specInfo = "Need install option B85 or B1X";
                }
                else if ((max == 80000000) && (span < 160000000))
                {
                    specInfo = "Need install option B1X";
                }
                else if (max == 160000000)
                {
                    specInfo = "Option B1X has been installed but still not enough to fulfill current ACP requiremment";
                }
                for (int i = 1; i <= (myOffsets.Length - 1) / 2; i++)
                {
                    // For channel i the needed span is pitch·2i + the last channel's bandwidth.
                    // With a 5 MHz pitch and 4 MHz bandwidth this gives 14 MHz for i=1 and 24 MHz
                    // for i=2, so a 20 MHz maximum keeps 1.
                    myAcpOffsets[i - 1] = adjacentPitch * i * 2 + offset;
                    if (max > myAcpOffsets[i - 1])
                    {
                        adjoinCount++;
                    }
                }
                Log.WriteLine(TraceLevel.Info, specInfo);
                if (adjoinCount == 0)
                {
                    Log.WriteLine(TraceLevel.Warning, "The span of VXT is not enough for ACP measurement even with 1 adjancent channel, then ACP measurement is skipped here");
                }
                else
                {
                    Log.WriteLine(TraceLevel.Warning, "Adjancent channels is too many to beyond the capability of PXI VSA,The count of adjancent channels is reduced to " + adjoinCount);
                }
            }
            // Returns n when the span fits, otherwise the reduced count, which is 0 when not even
            // one adjacent pair fits.
            return adjoinCount;
        }

        /// <summary>
        /// arb file 
        /// </summary>
        public static bool ArbEnabled
        {
            // Write-only. The connection is checked before Sem is taken, and both the IQ arb and
            // the baseband generator are switched together.
            set
            {
                if (isConnected)
                {
                    try
                    {
                        Sem.WaitOne();
                        ktM9420.Source3.Modulation3.IQ.ArbEnabled = value;
                        ktM9420.Source3.Modulation3.Enabled = value;
                        ktM9420.Apply();
                    }
                    finally
                    {
                        Sem.Release();
                    }
                }
            }
        }
        /// <summary>
        /// receiver frequency
        /// </summary>
        public static double ReceiverFrequency
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Receiver RF frequency, using the same live-or-cached pattern as the source
                    // properties.
                    temp = isConnected ? ktM9420.Receiver2.RF2.Frequency : receiverFrequency;
                }
                finally
                {
                    Sem.Release();
                }
                return temp;
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    // The cache is written only while disconnected.
                    if (isConnected)
                    {
                        ktM9420.Receiver2.RF2.Frequency = value;
                        ktM9420.Apply();
                    }
                    else
                    {
                        receiverFrequency = value;
                    }
                }
                finally
                {
                    Sem.Release();
                }
            }
        }

        /// <summary>
        /// sample rate
        /// </summary>
        public static double SampleRate
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Live IQ acquisition sample rate when connected; the return inside the try
                    // still releases Sem.
                    temp = isConnected ? ktM9420.IQAcquisition.SampleRate : sampleRate;
                    return temp;
                }
                finally
                {
                    Sem.Release();
                }
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    if (isConnected)
                    {
                        ktM9420.IQAcquisition.SampleRate = value;
                        ktM9420.Apply();
                    }
                    // Cached in both states, so the last requested rate is kept.
                    sampleRate = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }
        /// <summary>
        /// trigger delay
        /// </summary>
        public static double TriggerDelay
        {
            get
            {
                try
                {
                    Sem.WaitOne();
                    // Reads the delay of the acquisition trigger, or the cached value when
                    // disconnected.
                    temp = isConnected ? ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Delay : triggerDelay;
                    return temp;
                }
                finally
                {
                    Sem.Release();
                }
            }
            set
            {
                try
                {
                    Sem.WaitOne();
                    if (isConnected)
                    {
                        // Setting a delay also switches the acquisition trigger to external mode
                        // before the delay is written.
                        ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Mode = KtM9420AcquisitionTriggerModeEnum.KtM9420AcquisitionTriggerModeExternal;
                        ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Delay = value;
                        ktM9420.Apply();
                    }
                    triggerDelay = value;
                }
                finally
                {
                    Sem.Release();
                }
            }
        }
        /// <summary>
        /// trigger source
        /// </summary>
        public static SATriggerSource TriggerSource
        {
            get
            {
                // Works only on cached fields, with no Sem and no driver call. PXI trigger
                // numbering shifts by one: PXITrigger0 maps to ExternalTrigPxiTrig1, up to
                // PXITrigger5 mapping to ExternalTrigPxiTrig6.
                switch (triggerSource)
                {
                    case KtM9420TriggerEnum.KtM9420TriggerFrontPanelTrigger:
                        saTriggerSource = SATriggerSource.ExternalTrig1;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerInternalTrigger:
                        saTriggerSource = SATriggerSource.ExternalTrigIQPowerLevel;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger0:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig1;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger1:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig2;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger2:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig3;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger3:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig4;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger4:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig5;
                        break;
                    case KtM9420TriggerEnum.KtM9420TriggerPXITrigger5:
                        saTriggerSource = SATriggerSource.ExternalTrigPxiTrig6;
                        break;
                    default:
                        break;
                }
                return saTriggerSource;
            }
            set
            {
                // Inverse mapping. Any value not listed, including ExternalTrigPxiTrig6, falls to
                // PXITrigger5. The instrument sees the change only at the next SetTriggerProperty
                // or CalculateACP.
                switch (value)
                {
                    case SATriggerSource.ExternalTrig1:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerFrontPanelTrigger;
                        break;
                    case SATriggerSource.ExternalTrigIQPowerLevel:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerInternalTrigger;
                        break;
                    case SATriggerSource.ExternalTrigPxiTrig1:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger0;
                        break;
                    case SATriggerSource.ExternalTrigPxiTrig2:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger1;
                        break;
                    case SATriggerSource.ExternalTrigPxiTrig3:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger2;
                        break;
                    case SATriggerSource.ExternalTrigPxiTrig4:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger3;
                        break;
                    case SATriggerSource.ExternalTrigPxiTrig5:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger4;
                        break;
                    default:
                        triggerSource = KtM9420TriggerEnum.KtM9420TriggerPXITrigger5;
                        break;
                }
            }
        }
        /// <summary>
        /// measure and tune the IQ waveform power
        /// </summary>
        /// <param name="sampleRate"></param>
        /// <param name="measureTime"></param>
        /// <returns></returns>
        public static dynamic MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            // Holds Sem for the whole capture: it configures the receiver for an IQ record, arms,
            // waits for the trigger, reads the data and computes average power and PAPR. It
            // returns a dynamic object with papr, average and IQData.
            try
            {
                Sem.WaitOne();
                // 200 ms wait so the generator output settles before the receiver is set up.
                Thread.Sleep(200); //For stabilize the VSG to output signal, a must for VXT
                dynamic result = new ExpandoObject();
                // Sample count is rate × time truncated to int; 50e6 S/s for 1 ms gives 50000
                // samples.
                int numberOfSamples = (int)(sampleRate * measureTime);
                ktM9420.Receiver2.RF2.InputPort = KtM9420PortEnum.KtM9420PortRFInput;
                ktM9420.AcquisitionMode = KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeIQ;
                double peakPower = 30;
                double min = -100;
                // The limits call overwrites min and peakPower with the receiver's power range.
                // The receiver is then set to its maximum expected power, so the signal is not
                // overloaded before auto ranging.
                ktM9420.Receiver2.RF2.Limits.Power(ref min, ref peakPower);
                ktM9420.Receiver2.RF2.Power = peakPower;
                ktM9420.Receiver2.RF2.IFFilterAutoSetting = true;

                ktM9420.IQAcquisition.Units = KtM9420IQUnitsEnum.KtM9420IQUnitsVolts;
                ktM9420.IQAcquisition.ChannelFilter.Shape = KtM9420ChannelFilterShapeEnum.KtM9420ChannelFilterShapeNone;
                // No channel filter shape, and a bandwidth 1.25 times the sample rate (50 MHz
                // gives 62.5 MHz).
                ktM9420.IQAcquisition.ChannelFilter.Bandwidth = sampleRate * 1.25;
                // Called while Sem is held here; SetTriggerProperty takes no lock of its own.
                SetTriggerProperty(sampleRate, measureTime);

                // Abort, then Apply, then Arm. The acquisition is stopped before new settings are
                // applied and armed again afterwards.
                ktM9420.Abort(); //Need abort before apply
                ktM9420.Apply();
                ktM9420.Arm();
                bool valueExceedsMeasurementRange = false;
                // Returns false if no trigger arrives within TriggerTimeOut, so a missing external
                // trigger appears as this error.
                if (!ktM9420.WaitForData(TriggerTimeOut))
                {
                    throw new System.ApplicationException("Failed to wait for data.  No acquisition was made, please check whether trigger signal available if Trigger Source is external 1");
                }

                double[] iqData = new double[2 * numberOfSamples];
                ktM9420.IQAcquisition.ReadIQData(0, 0, numberOfSamples, ref iqData, ref valueExceedsMeasurementRange);
                Complex[] iqMeasData = new Complex[numberOfSamples];
                int i;
                for (i = 0; i < numberOfSamples; i++)
                {
                    iqMeasData[i].Real = iqData[2 * i];
                    iqMeasData[i].Imaginary = iqData[2 * i + 1];
                }
                double averagePower;
                double papr;
                // PAPR and average power come from the converted complex array; both are logged
                // before the overload check.
                StaticMethods.CalculatePAPR(iqMeasData, out papr, out averagePower);
                result.papr = papr;
                result.average = averagePower;
                Log.WriteLine(TraceLevel.Info, "Average power: " + result.average + " dBm");
                Log.WriteLine(TraceLevel.Info, "Papr: " + result.papr);
                // An overload is checked only after logging, and throws, so no result is returned
                // for an overloaded record.
                if (valueExceedsMeasurementRange)
                {
                    throw new Exception("Overload when reading IQ data to do auto ranging");
                }
                result.IQData = iqMeasData;
                return result;
            }
            catch (Exception e)
            {
                // Rethrown after the finally releases Sem.
                throw e;
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// Configures IQ mode, sample rate, an external pulse trigger from the cached triggerSource
        /// (0.5 level, rising, 50 Ω, abort on timeout) and the record length. It takes no lock, so
        /// MeasureIQWaveformPower calls it while holding Sem.
        /// </summary>
        public static void SetTriggerProperty(Double sampleRate, Double measureTime)
        {
            int numberOfSamples = (int)(sampleRate * measureTime);
            ktM9420.AcquisitionMode = KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeIQ;
            ktM9420.IQAcquisition.SampleRate = sampleRate;
            ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Mode = KtM9420AcquisitionTriggerModeEnum.KtM9420AcquisitionTriggerModeExternal;
            // The cached enum from the TriggerSource setter becomes the hardware trigger source
            // here.
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Source = triggerSource; // for M9375A
            ktM9420.Receiver2.Triggers2.AcquisitionTrigger.TimeoutMode = KtM9420TriggerTimeoutModeEnum.KtM9420TriggerTimeoutModeTimeoutAbort;
            // The same timeout value that MeasureIQWaveformPower passes to WaitForData.
            ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Timeout = TriggerTimeOut;
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Level = 0.5;
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Mode = KtM9420TriggerModeEnum.KtM9420TriggerModePulse;
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Slope = KtM9420TriggerPolarityEnum.KtM9420TriggerPolarityPositive;
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Termination = KtM9420TriggerTerminationEnum.KtM9420TriggerTermination50Ohm;
            // The record length uses the same truncated rate × time product as
            // MeasureIQWaveformPower.
            ktM9420.IQAcquisition.Samples = numberOfSamples;
            ktM9420.Receiver2.Triggers2.ExternalTrigger2.Enabled = true;
        }

        /// <summary>
        /// Capture IQ data of defined amount struct from VXT
        /// </summary>
        /// <param name="numberOfSamples">required number of samples</param>
        /// <returns>array of Complex struct with IQ data </returns>
        /// <exception cref="Exception"></exception>
        public static Complex[] Capture(int numberOfSamples)
        {
            // Applies and arms with whatever acquisition set-up is already in place, without Abort
            // and without taking Sem. It then reads numberOfSamples I/Q pairs from the first
            // record.
            ktM9420.Apply();
            ktM9420.Arm();
            bool valueExceedsMeasurementRange = false;
            if (!ktM9420.WaitForData(TriggerTimeOut))
            {
                // The same timeout and message as MeasureIQWaveformPower.
                throw new System.ApplicationException("Failed to wait for data.  No acquisition was made, please check whether trigger signal available if Trigger Source is external 1");
            }
            double[] iqData = new double[numberOfSamples * 2];
            ktM9420.IQAcquisition.ReadIQData(0, 0, numberOfSamples, ref iqData, ref valueExceedsMeasurementRange);
            Complex[] iqMeasData = new Complex[numberOfSamples];
            for (int i = 0; i < numberOfSamples; i++)
            {
                // Same de-interleaving as in MeasureIQWaveformPower: even index is I, odd index is
                // Q.
                iqMeasData[i].Real = iqData[2 * i];
                iqMeasData[i].Imaginary = iqData[2 * i + 1];
            }
            return iqMeasData;
        }

        /// <summary>
        /// Call this before the start of any measurement that acquires IQ data
        /// </summary>
        /// <param name="Power"></param>
        /// <param name="papr"></param>
        /// <returns>true (not in use)</returns>
        public static bool AdjustRange(Double Power, Double papr)
        {
            try
            {
                Sem.WaitOne();
                // The expected receiver power is the given power plus the 5 dB buffer; for
                // example, 0 dBm becomes 5 dBm. The PAPR is passed straight through.
                ktM9420.Receiver2.RF2.Power = Power + REF_POWER_BUFFER;
                ktM9420.Receiver2.RF2.PeakerToAverage = papr;
                ktM9420.Apply();
                // Always true once Apply succeeds; driver errors propagate instead.
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// calculate ACP by using FFT mode
        /// </summary>
        /// <param name="offsets">acp offsets struct deinfed in SM</param>
        /// <param name="span">session's span returned to the caller</param>
        /// <param name="rbw">session's RBW returned to the caller</param>
        /// <param name="sweepTime">session's sweeping time returned to the caller</param>
        /// <param name="refPower">session's amplitude returned to the caller</param>
        /// <param name="Result">dict store each acp subcarrier</param>
        /// <param name="traceData">whole acp section spectrum data which user can move the cursor to inspect data</param>
        /// <exception cref="Exception"></exception>
        public static void CalculateACP(Dictionary<double, double> offsets, ref double span, ref double rbw, ref double sweepTime, ref double refPower, ref Dictionary<double, double> Result, ref double[] traceData)
        {
            // Needs at least three offsets: the main channel and one on each side.
            Dictionary<double, double> Result2 = new Dictionary<double, double>();
            if (offsets.Count < 3)
            {
                throw new Exception("ACP setting at least has one 1 offset");
            }
            foreach (KeyValuePair<double, double> kvp in offsets)
            {
                if (kvp.Key == 0)				//main channel
                {
                    double mainChannelBandWidth = kvp.Value;
                }
            }
            KeyValuePair<double, double>[] myOffsets = offsets.ToArray();
            // Same edge-to-edge span as CheckAcpCapability; it sets the FFT span, the bin spacing
            // and the reported span.
            double delta = Math.Abs(myOffsets[myOffsets.Length - 1].Key + myOffsets[myOffsets.Length - 1].Value / 2 - (myOffsets[0].Key - myOffsets[0].Value / 2));
            double BW = 0;
            double acpPower;
            // Derived from the IQ reference level plus the 5 dB buffer, 30 + 5 = 35 by default,
            // before Sem is taken.
            refLevelForACPMeasure = refLevelForIQMeasure + REF_POWER_BUFFER;
            try
            {
                Sem.WaitOne();
                // Auto IF filter is enabled before the filter bandwidth is read.
                ktM9420.Receiver2.RF2.IFFilterAutoSetting = true;
                BW = (double)ktM9420.Receiver2.RF2.IFFilterBandwidth;

                // Setup fft based spectrum measurement
                ktM9420.AcquisitionMode = KtM9420AcquisitionModeEnum.KtM9420AcquisitionModeFFT;
                // FFT mode with a Hann window. The same window is what calcPowerFromFftData later
                // reads back to choose its correction factor.
                ktM9420.FFTAcquisition.Length = KtM9420FFTAcquisitionLengthEnum.KtM9420FFTAcquisitionLength_512;
                ktM9420.FFTAcquisition.WindowShape = KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeHann;
                //for 512 points FFT, it will throw an exception if sweepTime > 15ms
                sweepTime = (double)((int)KtM9420FFTAcquisitionLengthEnum.KtM9420FFTAcquisitionLength_512) / delta / 1.25 + 0.0001; // sweep time slightly larger then 1/Sr to avoid calips greater than 15ms
                // The enum's integer value is used as the point count. Sweep time is that count /
                // span / 1.25 + 0.1 ms; for a 24 MHz span and 512 points that is 17.07 µs + 100 µs
                // = 117.07 µs. The FFT span itself is set to span × 1.25, here 30 MHz.
                ktM9420.FFTAcquisition.Configure(KtM9420FFTAcquisitionLengthEnum.KtM9420FFTAcquisitionLength_512, delta * 1.25, sweepTime, KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeHann);

                //Configure trigger parameters
                ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Mode = KtM9420AcquisitionTriggerModeEnum.KtM9420AcquisitionTriggerModeExternal;
                ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Timeout = TriggerTimeOut;
                ktM9420.Receiver2.Triggers2.AcquisitionTrigger.TimeoutMode = KtM9420TriggerTimeoutModeEnum.KtM9420TriggerTimeoutModeTimeoutAbort;
                ktM9420.Receiver2.Triggers2.ExternalTrigger2.Source = triggerSource;
                ktM9420.Receiver2.Triggers2.ExternalTrigger2.Level = 0.5;
                ktM9420.Receiver2.Triggers2.ExternalTrigger2.Slope = KtM9420TriggerPolarityEnum.KtM9420TriggerPolarityPositive;
                ktM9420.Receiver2.Triggers2.ExternalTrigger2.Termination = KtM9420TriggerTerminationEnum.KtM9420TriggerTermination50Ohm;
                // Cleared before arming, so arming the receiver leaves the source playback running
                // as it is.
                ktM9420.Receiver2.RestartSourcePlayOnArm = false;
                ktM9420.Abort(); //Need abort before apply
                ktM9420.Apply();
                // 500 ms settling pause between Apply and Arm.
                Thread.Sleep(500);
                ktM9420.Arm();
                bool valueExceedsMeasurementRange = false;
                // Waits 5 s longer than the trigger timeout configured above.
                if (!ktM9420.WaitForData(ktM9420.Receiver2.Triggers2.AcquisitionTrigger.Timeout + 5000))
                {
                    throw new System.ApplicationException("Failed to wait for data,No acquisition was made");
                }
                // Sized from the driver's reported FFT sample count and kept in the static
                // fftData.
                fftData = new double[ktM9420.FFTAcquisition.Samples];
                ktM9420.FFTAcquisition.ReadMagnitudeData(0, ref fftData, ref valueExceedsMeasurementRange);
                // An overloaded FFT is logged twice and then thrown, so no results are assigned to
                // the caller's references.
                if (valueExceedsMeasurementRange == true)
                {
                    Log.WriteLine(TraceLevel.Error, "The FFT Acquisition returned an overloaded condition from the receiver.");
                    Log.WriteLine(TraceLevel.Error, "Reduce the power of the input signal, or increase expected power in the RF.Power property.");
                    throw new Exception("The FFT Acquisition returned an overloaded condition from the receiver");
                }


                KtM9420ChannelFilterShapeEnum FilterType = KtM9420ChannelFilterShapeEnum.KtM9420ChannelFilterShapeRectangular;
                // Roll-off used for the RRC weighting in calcPowerFromFftData. filtBw here is only
                // a starting value; the loop overwrites it for each channel.
                double alpha = 0.03;
                double filtBw = 5000000;

                // filter each channel of the FFT data and integrate its power
                foreach (KeyValuePair<double, double> kvp in myOffsets)
                {
                    // Dividing by 1.1 here and multiplying by 1.1 inside calcPowerFromFftData
                    // makes the integration window equal the channel bandwidth, while the RRC
                    // passband is bandwidth/1.1. For 4 MHz: filtBw is 3.636 MHz and the window is
                    // 4 MHz.
                    filtBw = kvp.Value / 1.1;
                    // Integrates the linear magnitudes. It must run before TodBm converts fftData
                    // in place.
                    acpPower = calcPowerFromFftData(kvp.Key, filtBw, (int)FilterType, alpha, ktM9420.Receiver2.RF2.Frequency, delta, fftData);
                    Result2.Add(kvp.Key, acpPower);
                }

                //translate traceData to dBm
                TodBm(ref fftData);
                double[] traceData2 = fftData;
                span = delta;
                // RBW is span divided by the FFT point count; 24 MHz / 512 = 46875 Hz.
                rbw = span / (int)ktM9420.FFTAcquisition.Length;
                refPower = ktM9420.Receiver2.RF2.Power;
                traceData = traceData2;
                // All ref outputs are assigned only on success, so the caller's values stay
                // unchanged when an exception is thrown.
                Result = Result2;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                Sem.Release();
            }
        }

        /// <summary>
        /// calculate the power of one channel from the FFT magnitude data
        /// </summary>
        /// <param name="fOffset">channel offset from the center frequency</param>
        /// <param name="filtBw">channel filter bandwidth</param>
        /// <param name="filtType">channel filter type</param>
        /// <param name="filtAlpha">roll-off factor of the RRC filter</param>
        /// <param name="frequency">center frequency</param>
        /// <param name="acprSpan">span of the FFT data</param>
        /// <param name="fftData">FFT magnitude data</param>
        /// <returns>channel power in dB</returns>
        /// <exception cref="Exception"></exception>
        private static double calcPowerFromFftData(double fOffset, double filtBw, int filtType, double filtAlpha, double frequency, double acprSpan, double[] fftData)
        {
            // Treats the FFT as 512 bins spaced span/512 apart and centred on the receiver
            // frequency. It sums the squared RRC-weighted bins of one channel and returns the
            // total in dB, less the window correction.
            KtM9420FFTAcquisitionLengthEnum FftMeasLength = KtM9420FFTAcquisitionLengthEnum.KtM9420FFTAcquisitionLength_512;
            double retVal;
            double fDelta;
            double fStart;
            double fTemp;
            double fRRCvalue;
            double fCenter = frequency;
            double filtWidth;
            double filtStart;
            int filtStartIndex;
            int filtStopIndex;
            int i;

            retVal = 0;
            fStart = fCenter;
            fDelta = acprSpan / (int)FftMeasLength;
            // First bin frequency is centre - 256·fDelta. At 1 GHz with a 24 MHz span: fDelta is
            // 46875 Hz and fStart is 988 MHz.
            fStart = fStart - (int)FftMeasLength / 2 * fDelta;
            // Undoes the 1.1 divisor applied by CalculateACP, so the window spans the full channel
            // bandwidth.
            filtWidth = filtBw * 1.1;
            filtStart = fCenter + fOffset - filtWidth / 2;

            // Floor of the start and ceiling of the stop, clamped to 0..511. Offset 5 MHz with a 4
            // MHz window: (1003 - 988) MHz / 46875 Hz = 320, and ceil(19 MHz / 46875 Hz) = 406.
            filtStartIndex = (int)Math.Floor((filtStart - fStart) / fDelta);
            filtStopIndex = (int)Math.Ceiling((filtStart - fStart + filtWidth) / fDelta);
            if (filtStartIndex < 0)
            {
                filtStartIndex = 0;
            }
            if (filtStopIndex > (int)FftMeasLength - 1)
            {
                filtStopIndex = (int)FftMeasLength - 1;
            }

            //the start and end index of FFT fetch data corresponding to the freq width of ACP channel bandwidth*1.1
            for (i = filtStartIndex; i <= filtStopIndex; i++)
            {
                // fTemp is the bin frequency relative to the channel centre, which is what the RRC
                // weight function expects.
                fTemp = fStart + (i * fDelta) - fCenter - fOffset;
                //value of main channel and adjacent channel's weight after filtered
                fRRCvalue = getRrcFilterWeight(fTemp, filtBw, filtAlpha);
                // The amplitude weight is squared because it scales magnitudes that are treated as
                // power.
                fRRCvalue = fRRCvalue * fRRCvalue;
                retVal = retVal + fftData[i] * fRRCvalue;
            }

            // adjust for FFT window factor
            double wndFctr = 1;
            // Reads the window shape currently set on the instrument. Hann gives 1.5, so
            // 10·log10(1.5) ≈ 1.76 dB is subtracted; any unlisted shape throws.
            switch (ktM9420.FFTAcquisition.WindowShape)
            {
                case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeUniform:
                        wndFctr = 1;
                        break;
                case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeHann:
                        wndFctr = 1.5;
                        break;
                case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeGaussian:
                        wndFctr = 2.215;
                        break;
                case KtM9420FFTWindowShapeEnum.KtM9420FFTWindowShapeFlatTop:
                        wndFctr = 3.8194;
                        break;
                default:
                        throw new Exception("Window Mode Not Supported:");
            }
            // A sum of zero gives negative infinity, since Math.Log10(0) returns it.
            retVal = 10 * Math.Log10(retVal);
            retVal -= 10 * Math.Log10(wndFctr);
            return retVal;
        }

        /// <summary>
        /// For efficency, port GAUSS algorithm from KThelper
        /// </summary>
        /// <param name="freq"> ACP(offset * 2) + main carrier bandwidth * 1.1</param>
        /// <param name="bandwidth">ACP offset</param>
        /// <returns></returns>
        private static double getGausFilterWeight(double freq, double bandwidth)
        {
            // Gaussian weight exp(-π(s/d)²). The scale d is chosen so that at s = bandwidth/2 the
            // weight is exp(-ln2/2) ≈ 0.707, which is half power at the band edge.
            double d= 0.5 * bandwidth / Math.Sqrt(Math.Log(2.0) / (2.0 * Math.PI));
            double s = Math.Abs(freq);
            double val = Math.Exp(-Math.PI * (s / d) * (s / d));
            return val;
        }

        /// <summary>
        /// Raised-cosine edge. The weight is 1 up to (1-α)·B/2, then falls as a cosine, then is 0
        /// beyond (1+α)·B/2. For α = 0.03 and B = 3.636 MHz the corners are 1.7636 and 1.8727 MHz.
        /// </summary>
        private static double getRrcFilterWeight(double freq, double symbolRate, double alpha)
        {
            double t1 = (1 - alpha) * symbolRate / 2;
            double t2 = (1 + alpha) * symbolRate / 2;
            double t;
            double retVal;
            double abs_freq = Math.Abs(freq);
            if (abs_freq <= t1)
            {
                retVal = 1.0;
            }
            else if (abs_freq <= t2)
            {
                // At |f| = B/2 the cosine argument is π/(2Bα) · Bα/2 = π/4, so the weight there is
                // about 0.707.
                t = Math.PI / (2 * symbolRate * alpha);
                double t3 = symbolRate * (1 - alpha) / 2;
                retVal = Math.Cos(t * (abs_freq - t3));
            }
            else
            {
                retVal = 0;
            }
            return retVal;
        }


        /// <summary>
        /// translate magnitude (random like value) to dB power value
        /// </summary>
        /// <param name="vector"></param>
        private static void TodBm(ref double[] vector)
        {
            for (int i = 0; i < vector.Length; i++)
            {
                // In-place 10·log10 of each element. Zero becomes negative infinity and a negative
                // value becomes NaN.
                vector[i] = 10 * Math.Log10(vector[i]);
            }
        }

        /// <summary>
        /// Check whether has effective idex value fomr the input of fft data array
        /// </summary>
        /// <param name="fStart"></param>
        /// <param name="fDelta"></param>
        /// <param name="length"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static int findIndex(double fStart, double fDelta, int length, double value)
        {
            // Maps a frequency to a bin index. Values at or below fStart give 0; values strictly
            // inside bin i's interval give i; values at or beyond the last bin start give
            // length-1. With length ≤ 1 the loop does not run and 0 is returned.
            int index = 0;
            for (int i = 0; i < length - 1; i++)
            {
                if (value <= fStart)
                {
                    index = 0;
                    break;
                }
                else if (value > fStart + i * fDelta && value < fStart + (i + 1) * fDelta)
                {
                    index = i;
                    break;
                }
                else if (value >= fStart + (length - 1) * fDelta)
                {
                    index = length - 1;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// check whether VSA support captuing current IQ data 
        /// </summary>
        /// <param name="waveformProfile"></param>
        /// <exception cref="Exception"></exception>
        public static void CheckWaveformCapabilityOfVsa(WaveformProfile waveformProfile)
        {
            // Three checks in order: IF bandwidth, then record length, then sample rate. The first
            // one that fails throws; only the first and third log hints.
            double max = 0;
            double min = 0;
            int maxLength = 0;
            int minLength = 0;
            string speclInfo = "";
            try
            {
                Sem.WaitOne();
                // The bandwidth limit comes from the power acquisition subsystem, not from the IQ
                // acquisition.
                ktM9420.PowerAcquisition.Limits.Bandwidth(ref min, ref max);
                if (waveformProfile.WaveformBandwidth > max)
                {
                    // Hints exist only for exact maximums of 40, 100 and 160 MHz; other maximums
                    // log an empty hint before throwing.
                    if (max == 40000000 && waveformProfile.WaveformBandwidth <= 100000000)
                    {
                        speclInfo = "Need install option B85 or B1X";
                    }
                    else if ((max == 100000000) && (waveformProfile.WaveformBandwidth <= 160000000))
                    {
                        speclInfo = "Need install option B1X";
                    }
                    else if (max == 160000000)
                    {
                        speclInfo = "No way to capture the waveform because of bandwidth limitation";
                    }
                    Log.WriteLine(TraceLevel.Info, "VXT only supporting IQ capture of signal with maxmial bandwidth: " + max / 1000000 + " MHz");
                    Log.WriteLine(TraceLevel.Info, speclInfo);
                    throw new Exception("The IF bandwidth of M9391 PXI VSA is not enough to capture the IQ data of defined waveform");
                }

                // The maximum IQ record length in samples is checked against the waveform length.
                ktM9420.IQAcquisition.Limits.Samples(ref minLength, ref maxLength);
                if (waveformProfile.SampleLength > maxLength)
                {
                    throw new Exception("IQ capture length has been beyond the VXT VSA capability: " + maxLength);
                }

                // The min and max variables are reused for the sample-rate limits. This branch
                // logs the rate but not the hint string it builds.
                ktM9420.IQAcquisition.Limits.SampleRate(ref min, ref max);
                if (waveformProfile.SampleRate > max)
                {
                    if (max == 50000000 && waveformProfile.SampleRate <= 100000000)
                    {
                        speclInfo = "Need install option B85 or B1X";
                    }
                    else if ((max == 100000000) && (waveformProfile.SampleRate <= 200000000))
                    {
                        speclInfo = "Need install option B1X";
                    }
                    else if (max == 200000000)
                    {
                        speclInfo = "";
                    }
                    Log.WriteLine(TraceLevel.Info, "Sample rate of VXT VSA is " + max / 1000000 + " MHz");
                    throw new Exception("Sample rate of this waveform has been beyond the caplibility of PXI VSA");
                }

            }
            catch (Exception e)
            {
                // Rethrown after the finally releases Sem.
                throw e;
            }
            finally
            {
                Sem.Release();
            }

        }


        /// <summary>
        /// Connect VSG and VSA method,how to connect which file is related to chassis but not signal analyzer slot,be careful
        /// </summary>
        /// <param name="ktMTrig"></param>
        /// <param name="SourceSegment"></param>
        /// <param name="DestSegment"></param>
        /// <param name="triggerLine"></param>
        private static void ConnectBackplaneTriggerLine(KtMTrig ktMTrig, int SourceSegment, int DestSegment, int triggerLine)
        {
            // Reserves the trigger line on the source and destination segments, each only when its
            // line query returns status 0, then routes source to destination on the same line
            // number.
            int SourceChassis = -1;
            int SourceSlot = -1;
            string SourceLastError = string.Empty;
            int status = -1;

            // Get information for Source
            ktMTrig.PXI9.GetLineInformation(SourceSegment, triggerLine, out status, out SourceChassis, out SourceSlot, out SourceLastError);
            if (status == 0)
            {
                ktMTrig.PXI9.SetReservation(SourceSegment, triggerLine, 1);
            }

            // Get information for the destination segment
            ktMTrig.PXI9.GetLineInformation(DestSegment, triggerLine, out status, out SourceChassis, out SourceSlot, out SourceLastError);
            if (status == 0)
            {
                ktMTrig.PXI9.SetReservation(DestSegment, triggerLine, 1);
            }

            //Connect Source PXI TRIG to the destination segment
            try
            {
                // A failed route is ignored, so SetupTriggerBus continues with the remaining
                // routes and the VXT sync set-up.
                ktMTrig.PXI9.SetRoute(SourceSegment, triggerLine, DestSegment, triggerLine);
            }
            catch (Exception)
            {
            }

        }

        #endregion
    }
}
