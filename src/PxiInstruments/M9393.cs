/*
 * Drives a PXI vector signal analyzer through the AgM9393 interop driver and exposes it as an
 * Instrument and ISignalAnalyzer. Connect looks up the address in the IVI configuration store,
 * checks the session's module list, then creates and initializes the driver; every other member
 * works through the resulting agM9393 handle and expects Connect to have succeeded. AutoRange
 * measures average power and PAPR from an IQ capture, stores the level in refLevelForIQMeasure and
 * sets the receiver's expected power. CalculateACP later reads that level, captures an averaged
 * FFT into fftData and integrates weighted bins for each offset. MeasureACP measures the same
 * offsets with the receiver's own power acquisition instead.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using Agilent.AgM9393.Interop;

namespace SignalStudio.PxiInstruments
{
    /// <summary>
    /// Exported through MEF under the Instrument contract, so a composition container can discover
    /// and create it through the public parameterless constructor.
    /// </summary>
    [Export(typeof(Instrument))]
    public class M9393 : Instrument, ISignalAnalyzer
    {
        #region Filed
        /// <summary>
        /// Milliseconds. Used both as the acquisition trigger timeout and as the WaitForData
        /// timeout for IQ captures.
        /// </summary>
        private const int TriggerTimeOut = 10000;
        /// <summary>
        /// Driver session handle. Null until Connect succeeds and set back to null when connection
        /// fails; nearly every member dereferences it without a null check.
        /// </summary>
        private Agilent.AgM9393.Interop.AgM9393 agM9393;
        /// <summary>
        /// Set by additionalSetting during connection, and read by Couple to decide whether the
        /// external reference settings are shown.
        /// </summary>
        private bool hasReferenceModule;
        /// <summary>
        /// PAPR from the last AutoRange, passed to AdjustRange as the receiver's peak-to-average
        /// setting.
        /// </summary>
        private double refPapr;
        /// <summary>
        /// Linear FFT magnitudes filled by CalculateACP and read bin by bin by
        /// CalculatePowerFromFftData; CalculateACP converts it to dB in place only after every
        /// offset power has been integrated.
        /// </summary>
        private double[] fftData;
        /// <summary>
        /// Written through the out parameter of StaticMethods.CalculatePAPR in
        /// MeasureIQWaveformPower.
        /// </summary>
        private double averagePower;
        private double papr;

        /// <summary>
        /// Average power from the last AutoRange. Stays at 30 if AutoRange never ran, so
        /// CalculateACP would then use 30 + 3 = 33 as its expected power.
        /// </summary>
        double refLevelForIQMeasure = 30;
        double refLevelForACPMeasure = 30;
        /// <summary>
        /// Headroom in dB added to a measured average power before it becomes the receiver's
        /// expected power level, in both AdjustRange and CalculateACP.
        /// </summary>
        int REF_POWER_BUFFER = 3;

        /// <summary>
        /// Range holders with no counterpart in the model; InitializeRanges fills each from the
        /// matching driver limit query.
        /// </summary>
        DoubleSetting IQAcquisition_Limits_OffsetFrequency = new DoubleSetting("IQAcquisition.Limits.OffsetFrequency");
        DoubleSetting IQAcquisitionLimits_Samples = new DoubleSetting("IQAcquisitionLimits.Samples");
        DoubleSetting RFLimits_IFBandwidth = new DoubleSetting("RFLimits.IFBandwidth");
        DoubleSetting RFLimits_Power = new DoubleSetting("RFLimits.Power");
        DoubleSetting PowerAcquisitionLimits_BandWidth = new DoubleSetting("PowerAcquisitionLimits.Bandwidth");
        DoubleSetting PowerAcquisitionLimits_OffsetFrequency = new DoubleSetting("PowerAcquisitionLimits.OffsetFrequency ");
        DoubleSetting PowerAcquisitionLimits_Duration = new DoubleSetting("PowerAcquisitionLimits.Duration");

        /// <summary>
        /// Name and DriverSetup of the IVI driver session matched by CheckModuleCombination; both
        /// are reset to empty before every lookup, and empty means no matching session was found.
        /// </summary>
        string IVI_DriverSession_Name = "";
        string IVI_DriverSession_DriverSetup = "";
        protected PxiHardwareResource hardwareResource = new PxiHardwareResource();

        /// <summary>
        /// Trigger line used by SetTriggerProperty and CalculateACP. The TriggerSource property
        /// maps it to and from SATriggerSource, and a change only takes effect at the next
        /// acquisition setup.
        /// </summary>
        private AgM9393TriggerEnum triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger2;
        #endregion

        #region Constructor
        public M9393()
            : base()
        {
        }
        #endregion

        #region Private method
        /// <summary>
        /// Check whether PXI Instance exists
        /// </summary>
        /// <returns>True for exists</returns>
        private bool CheckPXIInstance()
        {
            // A non-null handle means only that a driver object was created; it does not mean the
            // session is still initialized.
            if (agM9393 == null) return false;

            return true;
        }
        #endregion Private method

        #region Public method

        #region Connection
        /// <summary>
        /// The setter casts with as, so assigning a HardwareResource that is not a
        /// PxiHardwareResource stores null.
        /// </summary>
        public override HardwareResource HardwareResource
        {
            get
            {
                return this.hardwareResource;
            }
            set
            {
                this.hardwareResource = value as PxiHardwareResource;
            }
        }
        public override void Connect(string instrumentAddress)
        {
            // Null and empty addresses are rejected before the configuration store is read.
            if ((string.IsNullOrEmpty(instrumentAddress))) throw new Exception("Address can not null");

            try
            {
                // Fills the two IVI_DriverSession fields from the configuration store; they stay
                // empty when the address matches no session name or the store cannot be read.
                CheckModuleCombination(instrumentAddress);
                // When a named session matched, its DriverSetup must list all three module
                // strings; otherwise the address itself must look like a VISA PXI resource
                // (contains "PXI", "::" and "INSTR").
                if (IVI_DriverSession_DriverSetup != "")
                {
                    if (IVI_DriverSession_DriverSetup.Contains("M9214") && IVI_DriverSession_DriverSetup.Contains("M9365")
                                && IVI_DriverSession_DriverSetup.Contains("M9308"))
                    {
                        try
                        {
                            agM9393 = new Agilent.AgM9393.Interop.AgM9393();
                            ConnectM9393(instrumentAddress);
                        }
                        catch (Exception ex)
                        {
                            // Clears the handle so IsConnected and CheckPXIInstance report
                            // disconnected after a failed initialize; the driver's error text is
                            // replaced by a generic message.
                            this.agM9393 = null;
                            throw new Exception("Failed to connect the M9393 PXI VSA");
                        }
                    }
                    else
                    {
                        throw new Exception("Instrument resource lacks some modules , not complete M9393 PXI VSA");
                    }
                }
                else if(instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") 
                                    && instrumentAddress.Contains("INSTR"))
                {
                    try
                    {
                        agM9393 = new Agilent.AgM9393.Interop.AgM9393();
                        ConnectM9393(instrumentAddress);
                    }
                    catch (Exception ex)
                    {
                        this.agM9393 = null;
                        throw new Exception("Failed to connect the M9393 PXI VSA");
                    }
                }
                else
                {
                    throw new Exception("PXI resource is invalid, can not be indentified");
                }
            }
            catch (Exception ex)
            {
                // Rethrows with only the message text, so callers see a plain Exception whichever
                // check failed.
                throw new Exception(ex.Message);
            }

            base.Log.WriteLine(TraceLevel.Info, "M9393 PXI VSA has been connected");
        }

        /// <summary>
        /// Message-based I/O does not apply to this driver-based instrument: Send does nothing and
        /// the Query and GetErrors overloads always return an empty string.
        /// </summary>
        public override void Send(string command)
        {
        }

        public override string Query(string command)
        {
            return string.Empty;
        }

        public override string Query(string command, int timeout)
        {
            return string.Empty;
        }
        
        public override string GetErrors()
        {
            return string.Empty;
        }
        public override void Close()
        {
            // Closes only an initialized session; the handle itself is kept, so IsConnected
            // reports false afterwards.
            if (agM9393!=null && agM9393.Initialized)
            {
                agM9393.Close();
                if (Log != null)
                {
                    Log.WriteLine(TraceLevel.Info, "M9393 PXI VSA has been disconnected");
                }
            }
        }

        public override bool IsConnected()
        {
            if (agM9393 == null) return false;
            else
                return agM9393.Initialized;
        }

        public override void InitializeRanges(InstrumentModel model)
        {
            // Models that are not SignalAnalyzerModel are left untouched.
            if (!(model is SignalAnalyzerModel spectrumAnalyzerModel)) return;

            // min and max are reused by every limit query below; each query overwrites both before
            // its values are stored.
            double min = 0.0;
            double max = 0.0;
            int numOfSamples = 0;

            try
            {
                if (agM9393.Initialized)
                {
                    agM9393.RF.Limits.Frequency(AgM9393ConversionEnum.AgM9393ConversionAuto, ref min, ref max);
                    this.Ranges.SetAndClip(spectrumAnalyzerModel.FrequencySetting,min,max);

                    agM9393.IQAcquisition.Limits.SampleRate(ref min, ref max);
                    this.Ranges.SetAndClip(spectrumAnalyzerModel.SampleRateSetting, min, max);

                    agM9393.IQAcquisition.Limits.OffsetFrequency(ref min, ref max);
                    this.Ranges.SetAndClip(IQAcquisition_Limits_OffsetFrequency, min, max);

                    agM9393.IQAcquisition.Limits.Samples(AgM9393SampleSizeEnum.AgM9393SampleSize64Bits, ref numOfSamples);
                    // The lower bound is fixed at 1000 samples, and only the upper bound comes
                    // from the driver for 64-bit samples, the same size SetTriggerProperty
                    // selects.
                    this.Ranges.SetAndClip(IQAcquisitionLimits_Samples, 1000, numOfSamples);

                    agM9393.PowerAcquisition.Limits.Bandwidth(ref min, ref max);
                    this.Ranges.SetAndClip(PowerAcquisitionLimits_BandWidth, min, max);

                    agM9393.PowerAcquisition.Limits.OffsetFrequency(ref min, ref max);
                    this.Ranges.SetAndClip(PowerAcquisitionLimits_OffsetFrequency, min, max);

                    agM9393.PowerAcquisition.Limits.Duration(ref min, ref max);
                    this.Ranges.SetAndClip(PowerAcquisitionLimits_Duration, min, max);

                    agM9393.RF.Limits.IFBandwidth(ref min, ref max);
                    this.Ranges.SetAndClip(RFLimits_IFBandwidth, min, max);

                    // The power range is read with the preamplifier off, matching how Capture and
                    // MeasureIQWaveformPower configure the input.
                    agM9393.RF.Limits.Power(AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff, ref min, ref max);
                    this.Ranges.SetAndClip(RFLimits_Power, min, max);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Converts the sample count to a duration, e.g. 10000 samples at 10e6 Sa/s gives 1e-3 s,
        /// which SetTriggerProperty and MeasureIQWaveformPower turn back into a count. Always
        /// returns true; failures surface as exceptions.
        /// </summary>
        public bool AutoRange(double sampleRate, int numberOfSamples)
        {
            double captureDuration = numberOfSamples / sampleRate;

            // Configures IQ mode, trigger and sample count without applying them;
            // MeasureIQWaveformPower calls Apply after adding its own RF settings.
            SetTriggerProperty(sampleRate, captureDuration);

            dynamic result = MeasureIQWaveformPower(sampleRate, captureDuration);

            // Remembered for CalculateACP, which adds REF_POWER_BUFFER to it as its expected
            // power.
            refLevelForIQMeasure = result.average;

            refPapr = result.papr;

            // Sets expected power to the average plus 3 dB and the peak-to-average to the measured
            // PAPR, then applies.
            AdjustRange(refLevelForIQMeasure, refPapr);

            return true;
        }

        /// <summary>
        /// Uses whatever acquisition, trigger and sample settings are already applied, e.g. from
        /// AutoRange; it only forces the preamplifier off before arming.
        /// </summary>
        public Complex[] Capture(int numberOfSamples)
        {
            agM9393.Modules.Downconverter.RFInput.PreamplifierMode = AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff;
            agM9393.Apply();

            // Fixed 200 ms pauses after Apply and after Arm before waiting for the trigger.
            Thread.Sleep(200);

            agM9393.Arm();

            Thread.Sleep(200);

            //do we wait for the data?
            bool WaitForDataTimedOut = agM9393.WaitForData(TriggerTimeOut);
            // A false result from WaitForData within TriggerTimeOut is treated as no acquisition
            // and throws.
            if (!WaitForDataTimedOut)
            {
                throw new System.ApplicationException("Failed to wait for data.  No acquisition was made");
            }

            double[] interleavedData = new double[numberOfSamples * 2];
            bool overload = false;

            // Reads numberOfSamples samples in volts starting at offset 0; overload is reported
            // through the ref flag rather than as an exception.
            agM9393.IQAcquisition.ReadIQData(0, AgM9393IQUnitsEnum.AgM9393IQUnitsVolts, 0, numberOfSamples, ref interleavedData, ref overload);

            if (overload)
                throw new System.Exception("Overload when reading IQ data to do auto-range");

            Complex[] captureData = new Complex[numberOfSamples];
            double NORMALIZE_FACTOR = Math.Sqrt(2);

            for (int index = 0; index < numberOfSamples; index++)
            {
                captureData[index].Real = (float)interleavedData[2 * index] * NORMALIZE_FACTOR;
                captureData[index].Imaginary = (float)interleavedData[2 * index + 1] * NORMALIZE_FACTOR;
            }

            return captureData;
        }
        #endregion

        #region IAWG CouplingStatus
        /// <summary>
        /// Clips the model's values first, then decides which settings are visible; models that are
        /// not SignalAnalyzerModel are left after clipping.
        /// </summary>
        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            ClipValues(model);
            if (!(model is SignalAnalyzerModel spectrumAnalyzerModel)) return;

            // Re-reads the configuration store using the model's address, so DriverSetup here
            // reflects that address even if a different one was connected.
            CheckModuleCombination(model.Address);

            // External reference settings are shown when the session lists "M9300A" or when a
            // reference module answered during connection; the frequency field is shown only while
            // external reference is enabled.
            if (IVI_DriverSession_DriverSetup.Contains("M9300A") || hasReferenceModule)
            {
                spectrumAnalyzerModel.ExternalReferenceEnabledSetting.Visible = true;
                spectrumAnalyzerModel.ExternalReferenceFrequencySetting.Visible =
                  spectrumAnalyzerModel.ExternalReferenceEnabled;
            }
            else
            {
                spectrumAnalyzerModel.ExternalReferenceEnabledSetting.Visible = false;
                spectrumAnalyzerModel.ExternalReferenceFrequencySetting.Visible = false;
            }

            spectrumAnalyzerModel.TriggerSourceSetting.
                ValidValues(SATriggerSource.ExternalFrontPanel);
            spectrumAnalyzerModel.TriggerSourceSetting.ReadOnly = false;
        }
        #endregion
        #region Reference
        /// <summary>
        /// Applies the external reference settings first, then enables the backplane reference and
        /// initializes the synchronization clocks, and finally waits for lock. Does nothing if the
        /// session is not initialized.
        /// </summary>
        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            if (agM9393.Initialized)
            {
                agM9393.Modules.Reference.ExternalReferenceEnabled = externelReferenceEnabled;
                agM9393.Modules.Reference.ExternalReferenceFrequency = externelRerenceSignalFrequency;
                agM9393.Apply();

                agM9393.Modules.Reference.BackPlaneReferenceEnabled = true;
                agM9393.MultiChannelSync.InitializeSynchronizationClocks();
                checkReferenceLockStatus();
            }
        }
        /// <summary>
        /// Polls the lock flag every 100 ms up to 5 times, so it waits at most about 500 ms, then
        /// throws if the reference is still unlocked.
        /// </summary>
        private void checkReferenceLockStatus()
        {
            int waitCount = 5;
            do
            {
                Thread.Sleep(100);
                waitCount--;
            } while (!agM9393.Modules.Reference.Locked && waitCount > 0);
            if (!agM9393.Modules.Reference.Locked)
            {
                throw new Exception("Failed to lock reference signal");
            }
            // Uses the Log overload without a trace level.
            Log.WriteLine("Reference locked successfully");
        }

        /// <summary>
        /// Each setter applies the change immediately and then waits for lock, so setting these
        /// throws if the reference does not lock within about 500 ms.
        /// </summary>
        public bool ExternalReferenceEnabled
        {
            get
            {
                return agM9393.Modules.Reference.ExternalReferenceEnabled;
            }
            set
            {
                agM9393.Modules.Reference.ExternalReferenceEnabled = value;
                agM9393.Apply();
                this.checkReferenceLockStatus();
            }
        }

        public double ExternalReferenceFrequency
        {
            get
            {
                return agM9393.Modules.Reference.ExternalReferenceFrequency;
            }
            set
            {
                agM9393.Modules.Reference.ExternalReferenceFrequency = value;
                // The frequency is applied on the reference module and then on the whole
                // instrument before the lock check.
                agM9393.Modules.Reference.Apply();
                agM9393.Apply();
                this.checkReferenceLockStatus();
            }
        }
        #endregion

        /// <summary>
        /// Setting the center frequency applies it at once; CalculateACP and
        /// CalculatePowerFromFftData read it back as the FFT center.
        /// </summary>
        public double Frequency
        {
            get
            {
                return agM9393.RF.Frequency;
            }
            set
            {
                agM9393.RF.Frequency = value;
                agM9393.Apply();
            }
        }
        /// <summary>
        /// Restores driver defaults, which also clears any trigger, reference and range settings
        /// applied through this class.
        /// </summary>
        public override void Reset()
        {
            agM9393.RestoreDefaultProperties();
        }

        #region Private macros
        /// <summary>
        /// Measures the signal at a high expected level so the first capture of an unknown signal
        /// should not overload, then returns an ExpandoObject with members papr and average (dBm)
        /// that AutoRange reads dynamically.
        /// </summary>
        public object MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            Log.WriteLine(TraceLevel.Info, "auto-ranging");

            Thread.Sleep(200);

            dynamic returnValue = new System.Dynamic.ExpandoObject();
            // The int cast truncates, e.g. 10e6 Sa/s for 1e-3 s gives 10000 samples.
            int numberOfSamples = (int)(sampleRate * measureTime);
            agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeIQ;

            //fix CR 7715. Always set preamp off. for M9391, if preamp is on, it would be very strange to get measuremt result
            agM9393.Modules.Downconverter.RFInput.PreamplifierMode = AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff;

            double refRFPower = 30;
            double minRFpower = -100;
            // Fetches the power limits with the preamplifier off and sets the expected power to
            // the upper limit, the largest input the receiver accepts.
            agM9393.RF.Limits.Power(AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff, ref minRFpower, ref refRFPower);
            agM9393.RF.Power = refRFPower;

            double IFBW_min = 0;
            double IFBW_max = 0;
            agM9393.RF.Limits.IFBandwidth(ref IFBW_min, ref IFBW_max);
            // Widest IF bandwidth, and the channel filter shape set to none with a bandwidth of
            // 1.25 times the sample rate, e.g. 12.5e6 for 10e6 Sa/s.
            agM9393.RF.IFBandwidth = IFBW_max;
            agM9393.IQAcquisition.ChannelFilter.Shape = AgM9393ChannelFilterShapeEnum.AgM9393ChannelFilterShapeNone;
            agM9393.IQAcquisition.ChannelFilter.Bandwidth = sampleRate * 1.25;

            // Sets IQ mode, memory mode, sample rate, trigger and sample count; all pending
            // settings take effect at the Apply that follows.
            SetTriggerProperty(sampleRate, measureTime);

            agM9393.Apply();

            Thread.Sleep(200);

            agM9393.Arm();

            //do we wait for the data?
            bool WaitForDataTimedOut = agM9393.WaitForData(TriggerTimeOut);
            if (!WaitForDataTimedOut)
            {
                // The message points to the M9214 trigger 1 port as the place to look for a
                // missing trigger.
                throw new System.ApplicationException("Failed to wait for data. No acquisition was made,please check whether trigger signal available at the M9214 trigger 1 port");
            }

            double[] interleavedData = new double[numberOfSamples * 2];
            bool overload = false;
            agM9393.IQAcquisition.ReadIQData(0, AgM9393IQUnitsEnum.AgM9393IQUnitsVolts, 0, numberOfSamples, ref interleavedData, ref overload);

            Complex[] captureData = new Complex[numberOfSamples];
            double NORMALIZE_FACTOR = Math.Sqrt(2);

            for (int index = 0; index < numberOfSamples; index++)
            {
                captureData[index].Real = interleavedData[2 * index] * NORMALIZE_FACTOR;
                captureData[index].Imaginary = interleavedData[2 * index + 1] * NORMALIZE_FACTOR;
            }

            double papr;
            // PAPR goes to a local that hides the papr field; average power goes into the
            // averagePower field.
            StaticMethods.CalculatePAPR(captureData, out papr, out averagePower);

            returnValue.papr = papr;
            returnValue.average = averagePower;

            Log.WriteLine(TraceLevel.Info, "Average power: " + returnValue.average + " dBm");
            Log.WriteLine(TraceLevel.Info, "Papr: " + returnValue.papr);

            // The overload check comes after the results are logged, so the log shows the values
            // even when the method then throws.
            if (overload == true)
                throw new System.Exception("Overload when reading IQ data to do auto-range");

            return returnValue;
        }

        /// <summary>
        /// Measure power at each test loation
        /// </summary>
        /// <param name="offsets">Key is the offset frequency,value is the offset bandwitdh</param>
        /// <returns>Key  is te  offset frequency ,value means the measured power</returns>
        public Dictionary<double, double> MeasureACP(Dictionary<double,double> offsets)
        {
            Dictionary<double, double> result = new Dictionary<double, double>();

            if (!CheckPXIInstance()) throw new Exception("PXI VSA has not been connected");
            // Fewer than three entries leave no offset on one side of the carrier.
            if (offsets.Count < 3) throw new Exception("ACP setting at least has one 1 offset");

            var spanOffsets = offsets.ToArray();
            // Span from the lower edge of the first entry to the upper edge of the last, e.g. keys
            // -10e6, 0, 10e6 each 5e6 wide gives |12.5e6 - (-12.5e6)| = 25e6, used as the IF
            // bandwidth.
            double spanFrequency = Math.Abs((spanOffsets[spanOffsets.Length - 1].Key + spanOffsets[spanOffsets.Length - 1].Value / 2) - (spanOffsets[0].Key - spanOffsets[0].Value / 2));
            bool overload = false;
            double readoutPower = 0;
            agM9393.RF.IFBandwidth = spanFrequency;
            agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModePower;
            // Measures entries before the middle index (Count - 1) / 2; with 5 entries that is
            // indices 0 and 1, the carrier is index 2, and indices 3 and 4 follow.
            for (int i=0;i< (offsets.Count - 1) / 2; i++)
            {
                agM9393.PowerAcquisition.OffsetFrequency = spanOffsets[i].Key;
                agM9393.PowerAcquisition.Bandwidth = spanOffsets[i].Value;

                agM9393.Apply();
                // Each reading arms and then reads the power at once, with no WaitForData in
                // between.
                agM9393.Arm();
                agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref readoutPower, ref overload);

               // Any overloaded reading aborts the whole measurement; earlier results are lost
               // with the exception.
               if (overload == true) throw new Exception("PXI VSA is overloaded when testing the power of offset frequency "
                                  + spanOffsets[i].Key.ToString() + " measured power is: " + readoutPower.ToString());

                result.Add(spanOffsets[i].Key, readoutPower);
            }

            //Test the carrier
            agM9393.PowerAcquisition.OffsetFrequency = 0;
            agM9393.PowerAcquisition.Bandwidth = spanOffsets[(offsets.Count - 1) / 2].Value;

            agM9393.Apply();
            agM9393.Arm();
            agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref readoutPower, ref overload);

            if (overload == true) throw new Exception("PXI VSA is overloaded when testing the carrier power "
                                                            + spanOffsets[(offsets.Count - 1) / 2].Key.ToString() + " measured power is: " + readoutPower.ToString());

            result.Add(0, readoutPower);

            for (int i=(offsets.Count - 1) / 2+1;i<offsets.Count;i++)
            {
                agM9393.PowerAcquisition.OffsetFrequency = spanOffsets[i].Key;
                agM9393.PowerAcquisition.Bandwidth = spanOffsets[i].Value;

                agM9393.Apply();
                agM9393.Arm();
                agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref readoutPower, ref overload);

                if (overload == true) throw new Exception("PXI VSA is overloaded when testing the power of offset frequency "
                                   + spanOffsets[i].Key.ToString() + " measured power is: " + readoutPower.ToString());

                result.Add(spanOffsets[i].Key, readoutPower);
            }

            return result;
        }

        /// <summary>
        /// Captures one averaged 512-point FFT over the whole offset span and integrates power for
        /// each offset from it, returning per-offset powers, the trace in dB, span, RBW and the
        /// expected power used. If the session is not initialized, Result is an empty dictionary,
        /// traceData is null and the other ref values are left unchanged.
        /// </summary>
        void ISignalAnalyzer.CalculateACP(Dictionary<double,double> offsets, ref double span, ref double rbw, ref double sweepTime, ref double refPower, 
            ref Dictionary<double, double> Result, ref double[] traceData)
        {
            Dictionary<double, double> result = new Dictionary<double, double>();
            if (!CheckPXIInstance()) throw new Exception("PXI VSA has not been connected");
            // Same offset layout and span rule as MeasureACP.
            if (offsets.Count < 3) throw new Exception("ACP setting need at least one 1 offset");

            var spanOffsets = offsets.ToArray();
            double spanFrequency = Math.Abs((spanOffsets[spanOffsets.Length - 1].Key + spanOffsets[spanOffsets.Length - 1].Value / 2) - (spanOffsets[0].Key - spanOffsets[0].Value / 2));
            double[] traceOutput = null;

            // Expected power is the last AutoRange level plus 3 dB, e.g. -10 dBm measured gives
            // -7; without AutoRange it is 33.
            refLevelForACPMeasure = refLevelForIQMeasure + REF_POWER_BUFFER;

            if (agM9393.Initialized)
            {
                agM9393.RF.Power = refLevelForACPMeasure;
                agM9393.RF.Conversion = AgM9393ConversionEnum.AgM9393ConversionAuto;
                double dummy = agM9393.RF.Frequency;
                agM9393.RF.IFBandwidth = spanFrequency;

                // FFT mode with large acquisition memory replaces the IQ settings left by
                // AutoRange; later IQ captures rely on SetTriggerProperty to switch back.
                agM9393.MemoryMode = AgM9393MemoryModeEnum.AgM9393MemoryModeLargeAcquisition;
                agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeFFT;

                // configure FFT
                agM9393.FFTAcquisition.Length = AgM9393FFTAcquisitionLengthEnum.AgM9393FFTAcquisitionLength_512;
                agM9393.FFTAcquisition.WindowShape = AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeHann;
                agM9393.FFTAcquisition.AveragingCount = 10;
                // The span passed here also sets the bin spacing CalculatePowerFromFftData
                // assumes: span / 512 per bin.
                agM9393.FFTAcquisition.Configure(agM9393.FFTAcquisition.Length, spanFrequency,
                 10/*averagingCount*/, agM9393.FFTAcquisition.WindowShape, 0);


                // configure triggers
                agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal;
                agM9393.Triggers.AcquisitionTrigger.TimeoutMode = AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeTimeoutAbort;
                // Timeout of 20000 ms that aborts on expiry; WaitForData below gets 5000 ms more,
                // so the trigger timeout normally ends first.
                agM9393.Triggers.AcquisitionTrigger.Timeout = 20000;
                agM9393.Triggers.ExternalTrigger.Source = this.triggerSource;
                // A front-panel trigger uses a 0.5 level here, while SetTriggerProperty uses 1.0
                // for IQ captures.
                if (agM9393.Triggers.ExternalTrigger.Source == AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1)
                    agM9393.Triggers.ExternalTrigger.Level = 0.5;
                agM9393.Triggers.ExternalTrigger.Slope = AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive;
                agM9393.Triggers.ExternalTrigger.Termination = AgM9393TriggerTerminationEnum.AgM9393TriggerTermination50Ohm;
                agM9393.Apply();
                agM9393.Arm();

                bool overload = false;
                if (!agM9393.WaitForData(agM9393.Triggers.AcquisitionTrigger.Timeout + 5000))
                {
                    throw new System.ApplicationException("Failed to wait for data. No acquisition was made");
                }

                //read FFT magnitude data
                fftData = new double[agM9393.FFTAcquisition.Samples];
                agM9393.FFTAcquisition.ReadMagnitudeData(0, ref fftData, ref overload);

                if (overload)
                {
                    // the FFT did not have the resolution required to resolve beyond the largest signal power, plus the attenuation and preselection
                    // to handle large signal powers, reduce the power of the input RF signal, or increase the expected signal power level in the RF.Power property
                    Log.WriteLine(TraceLevel.Error, "The FFT Acquisition returned an overloaded condition from the receiver.");
                    Log.WriteLine(TraceLevel.Error, "Reduce the power of the input signal, or increase expected power in the RF.Power property.");
                    throw new System.Exception("The FFT Acquisition returned an overloaded condition from the receiver");
                }

                AgM9393ChannelFilterShapeEnum offsetFilterType = AgM9393ChannelFilterShapeEnum.AgM9393ChannelFilterShapeRectangular;
                double channelFilterAlpha = 0.03;
                double offsetFilterBW = 5e+006;       // offset channel filter bandwidth

                // Integrates every entry, carrier included, under its own key. Dividing by 1.1
                // here is undone inside CalculatePowerFromFftData, so the integration window
                // equals the entry's bandwidth, e.g. 5e6 → 4.545e6 filter → 5e6 window.
                foreach (var offset in spanOffsets)
                {
                    offsetFilterBW = offset.Value/1.1;
                    double offsetPower = CalculatePowerFromFftData(offset.Key,
                       offsetFilterBW, (int)offsetFilterType, channelFilterAlpha, this.agM9393.RF.Frequency,
                        spanFrequency);
                    result.Add(offset.Key, offsetPower);
                }


                // Converts to dB only after all offsets are integrated, because the integration
                // sums linear magnitudes from fftData.
                TodBm(ref fftData);
                traceOutput = fftData;
                span = spanFrequency;
                // RBW is the bin spacing, e.g. 25e6 / 512 ≈ 48.8 kHz.
                rbw = span / (int)agM9393.FFTAcquisition.Length;
                refPower = agM9393.RF.Power;
            }
            traceData = traceOutput;
            Result = result;
        }

        /// <summary>
        /// Sums linear FFT bins around one offset, each weighted by the squared raised-cosine
        /// weight, and returns the total in dB corrected for the window's noise bandwidth. It
        /// assumes fftData holds at least 512 linear bins centered on frequency and spanning
        /// acprSpan.
        /// </summary>
        private double CalculatePowerFromFftData(double fOffset, double filtBw, int filtType, double filtAlpha, double frequency, double acprSpan)
        {
            //FFT acquisition length
            AgM9393FFTAcquisitionLengthEnum FftAcquisitionLength = AgM9393FFTAcquisitionLengthEnum.AgM9393FFTAcquisitionLength_512;

            double sumPower = 0;
            double rfCenter = frequency;       //RF center frequency
            double startFreq = 0;
            double frequencySpacing = 0;

            // With a 25e6 span and 512 bins, spacing is 48828.125 Hz and startFreq is center - 256
            // × spacing = center - 12.5e6.
            frequencySpacing = acprSpan / (int)FftAcquisitionLength;

            startFreq = rfCenter - ((int)FftAcquisitionLength / 2) * frequencySpacing;

            double localBw = filtBw * 1.1;  //array of 10% additional points for windowing margin

            double startFreqInBw = fOffset + rfCenter - localBw / 2.0;

            // Example: offset 10e6, filtBw 4.545e6 gives a 5e6 window from center + 7.5e6; start
            // index floor(20e6 / 48828.125) = 409 and final index ceil(25e6 / 48828.125) = 512.
            int indexStartSample = (int)Math.Floor((startFreqInBw - startFreq) / frequencySpacing);
            int indexFinalSample = (int)Math.Ceiling((startFreqInBw - startFreq + localBw) / frequencySpacing);

            if (indexStartSample < 0)
                indexStartSample = 0;

            // Indices are clamped to 0..511, so the example's 512 becomes 511 and a window running
            // past the span edge is cut off.
            if (indexFinalSample > (int)FftAcquisitionLength - 1)
                indexFinalSample = (int)FftAcquisitionLength - 1;

            double curBw = 0.0;
            double curBwWeight = 0.0;

            for (int index = indexStartSample; index <= indexFinalSample; index++)
            {
                // Frequency of this bin relative to the offset center; the weight is squared
                // because it is an amplitude response applied to power.
                curBw = startFreq + index * frequencySpacing - rfCenter - fOffset;
                curBwWeight = getRrcFilterWeight(curBw, filtBw, filtAlpha);
                curBwWeight *= curBwWeight;

                sumPower += fftData[index] * curBwWeight;
            }

            // Noise-bandwidth factor of the driver's current window shape, in bins; CalculateACP
            // selects Hann, so 10·log10(1.5) ≈ 1.76 dB is subtracted.
            double fftDataByNBW = 1.0;

            switch (agM9393.FFTAcquisition.WindowShape)
            {
                case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeUniform:
                    fftDataByNBW = 1.0;
                    break;
                case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeHann:
                    fftDataByNBW = 1.5;
                    break;
                case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeGaussian:
                    fftDataByNBW = 2.215;
                    break;
                case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeFlatTop:
                    fftDataByNBW = 3.8194;

                    break;
                default:
                    // Any other window shape throws, so a new shape needs its own factor here.
                    throw new System.Exception("Window Mode Not Supported:");
            }
            // A window with all-zero weights or bins gives a sum of 0, and Log10 of 0 yields
            // negative infinity.
            sumPower = 10 * Math.Log10(sumPower);

            sumPower -= 10 * Math.Log10(fftDataByNBW);

            return sumPower;
        }
        /// <summary>
        /// Gaussian weight exp(-π·(f/σ)²) with σ derived from the bandwidth; 1 at f = 0 and falling
        /// symmetrically with |f|.
        /// </summary>
        private double getGausFilterWeight(double freq, double bandwidth)
        {
            double sgm = 0.5 * bandwidth / Math.Sqrt(Math.Log(2.0) / (2.0 * Math.PI));
            double fAbs = Math.Abs(freq);
            double weight = Math.Exp(-Math.PI * (fAbs / sgm) * (fAbs / sgm));

            return weight;
        }
        /// <summary>
        /// Raised-cosine amplitude weight: 1 up to (1 - alpha)·rate/2, 0 beyond (1 + alpha)·rate/2,
        /// and a cosine taper between. With rate 4.545e6 and alpha 0.03 the flat part ends near
        /// 2.204e6 and the taper reaches 0 near 2.341e6.
        /// </summary>
        private double getRrcFilterWeight(double freq, double symbolRate, double alpha)
        {
            double fStart = (1.0 - alpha) * symbolRate / 2.0;
            double fFinal = (1.0 + alpha) * symbolRate / 2.0;
            double weight;
            double fAbs = Math.Abs(freq);

            if (fAbs <= fStart)
            {
                weight = 1.0;
            }
            else if (fAbs <= fFinal)
            {
                double firstCoefs = Math.PI / (2.0 * symbolRate * alpha);
                double secCoefs = symbolRate * (1.0 - alpha) / 2.0;

                // At the taper's start the cosine argument is 0 (weight 1); at its end it is
                // π/(2·rate·alpha) × alpha·rate = π/2 (weight 0), so the pieces join continuously.
                weight = Math.Cos(firstCoefs * (fAbs - secCoefs));
            }
            else
            {
                weight = 0.0;
            }

            return weight;
        }
        /// <summary>
        /// Replaces each element with 10·log10 of itself in place; a value of 0 becomes negative
        /// infinity.
        /// </summary>
        private void TodBm(ref double[] vector)
        {
            for (int i = 0; i < vector.Length; i++)
                vector[i] = 10 * Math.Log10(vector[i]);
        }
        /// <summary>
        /// Returns the bin index i with fStart + i·fDelta &lt; value &lt; fStart + (i+1)·fDelta, 0
        /// for values at or below fStart, and length - 1 for values at or beyond the last bin
        /// start. With length 1 the loop does not run and 0 is returned.
        /// </summary>
        private int findIndex(double fStart, double fDelta, int length, double value)
        {
            int index = 0;
            for (int i = 0; i < length - 1; i++)
            {
                if (value <= fStart)
                {
                    index = 0;
                    break;
                }

                if (value > fStart + i * fDelta && value < fStart + (i + 1) * fDelta)
                {
                    index = i;
                    break;
                }

                if (value >= fStart + (length - 1) * fDelta)
                {
                    index = length - 1;
                    break;
                }
            }

            return index;
        }

        #endregion

        #region ISignalAnalyzer Members


        /// <summary>
        /// Setting the sample rate applies it at once; SetTriggerProperty overwrites it with its
        /// own argument at the next IQ setup.
        /// </summary>
        public double SampleRate
        {
            get
            {
                return agM9393.IQAcquisition.SampleRate;
            }
            set
            {
                agM9393.IQAcquisition.SampleRate = value;
                agM9393.Apply();
            }
        }

        public double TriggerDelay
        {
            get
            {
                return agM9393.Triggers.AcquisitionTrigger.Delay;
            }
            set
            {
                // Always configures external trigger mode with the given delay and an infinite
                // wait, positive slope and zero level; this replaces the timeout settings made by
                // SetTriggerProperty until that runs again.
                agM9393.Triggers.AcquisitionTrigger.Configure(AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal,
                                                            value, 0,
                                                            AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeWaitInfinite,
                                                            0,
                                                            AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive,
                                                            0.0, 0.0);
                agM9393.Apply();
            }
        }

        public SATriggerSource TriggerSource
        {
            get
            {
                if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger0)
                    return SATriggerSource.TriggerPort0;
                else if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger1)
                    return SATriggerSource.TriggerPort1;
                else if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger2)
                    return SATriggerSource.TriggerPort2;
                else if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger3)
                    return SATriggerSource.TriggerPort3;
                else if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger4)
                    return SATriggerSource.TriggerPort4;
                else if (triggerSource == AgM9393TriggerEnum.AgM9393TriggerPXITrigger5)
                    return SATriggerSource.TriggerPort5;
                else
                    return SATriggerSource.ExternalFrontPanel;
            }
            set
            {
                // Values with no mapping leave the stored trigger unchanged.
                if (value == SATriggerSource.ExternalFrontPanel)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1;
                else if (value == SATriggerSource.TriggerPort0)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger0;
                else if (value == SATriggerSource.TriggerPort1)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger1;
                else if (value == SATriggerSource.TriggerPort2)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger2;
                else if (value == SATriggerSource.TriggerPort3)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger3;
                else if (value == SATriggerSource.TriggerPort4)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger4;
                else if (value == SATriggerSource.TriggerPort5)
                    triggerSource = AgM9393TriggerEnum.AgM9393TriggerPXITrigger5;
            }
        }
        /// <summary>
        /// Sets expected power to Power + 3 dB and peak-to-average to papr, then applies. Always
        /// returns true.
        /// </summary>
        public bool AdjustRange(double Power, double papr)
        {
            agM9393.RF.Power = Power + REF_POWER_BUFFER;
            agM9393.RF.PeakToAverage = papr;

            agM9393.Apply();

            return true;
        }

        /// <summary>
        /// Searches only the first DriverSessions element of the IVI configuration store for a
        /// session whose Name equals the address, copying its DriverSetup. Any failure, such as a
        /// missing file, is swallowed and leaves both fields empty.
        /// </summary>
        private void CheckModuleCombination(string instumentAddress)
        {
            IVI_DriverSession_Name = "";
            IVI_DriverSession_DriverSetup = "";
            // An empty address skips the file read and leaves both fields empty.
            if (instumentAddress == "") return;
            try
            {

                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // No resolver is set, so external references in the XML are not fetched while
                // loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(@"C:\ProgramData\IVI Foundation\IVI\IviConfigurationStore.xml");
                System.Xml.XmlElement root = xmlDocument.DocumentElement;

                System.Xml.XmlNodeList driverSessions = root.GetElementsByTagName("DriverSessions");

                foreach (System.Xml.XmlNode driverSession in driverSessions)
                {
                    var iviDriverSessions = ((System.Xml.XmlElement)driverSession).GetElementsByTagName("IviDriverSession");
                    foreach (System.Xml.XmlNode iviDriverSession in iviDriverSessions)
                    {
                        foreach (System.Xml.XmlNode node in iviDriverSession)
                        {
                            if (node.Name == "Name")
                            {
                                IVI_DriverSession_Name = node.InnerText;
                            }

                            if (node.Name == "DriverSetup")
                            {
                                IVI_DriverSession_DriverSetup = node.InnerText;
                            }
                        }
                        // On a match both fields keep the matched values; otherwise they are
                        // cleared before the next session, so a non-matching last session does not
                        // leak its values.
                        if (IVI_DriverSession_Name == instumentAddress) break;
                        IVI_DriverSession_Name = "";
                        IVI_DriverSession_DriverSetup = "";
                    }
                    // Stops after the first DriverSessions element.
                    break;
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Connect to specific M9393 PXI VSA Instance
        /// </summary>
        /// <param name="instrumentAddress"></param>
        private void ConnectM9393(string instrumentAddress)
        {
            // Assumes Connect has already created agM9393.
            if (instrumentAddress == "") throw new Exception("Address can not be null");

            bool Simulate = false;
            // Builds the driver option string with simulation off, instrument status queries off,
            // the reference VISA session shared and tracing off.
            string InitString = string.Format("QueryInstrStatus=false, Simulate={0}, ShareReferenceVisaSession=1,DriverSetup= Model=, Trace=false",
                Simulate == true ? "true" : "false");

            int ErrorCode = 0;
            string Message = string.Empty;

            try
            {
                agM9393.Initialize(instrumentAddress, true, true, InitString);

                if (agM9393.Initialized)
                {
                    // A non-zero error code after initialization is only logged as a warning; the
                    // connection still counts as successful.
                    agM9393.Utility.ErrorQuery(ref ErrorCode, ref Message);
                    hardwareResource.UpdateConnection(agM9393);
                    if (ErrorCode != 0)
                    {
                        this.Log.WriteLine(TraceLevel.Warning, "Initilized successfully,but " + Message);
                    }

                    // Probes for a reference module after every successful initialization.
                    additionalSetting();
                }
                else
                {
                    throw new Exception("Failed to initilize PXI VSA");
                }
            }
            catch (Exception ex)
            {
                // Clears the hardware resource data and rethrows only the message.
                hardwareResource.ClearData();
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reading Reference.Locked throws when no reference module exists, so hasReferenceModule
        /// becomes true only if that read succeeds.
        /// </summary>
        private void additionalSetting()
        {
            try
            {
                hasReferenceModule = false;
                bool locked = this.agM9393.Modules.Reference.Locked;
                hasReferenceModule = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(TraceLevel.Info, "No reference module included");
            }
        }

        /// <summary>
        /// Prepares an IQ capture without applying it; the caller must call Apply before Arm. The
        /// sample count truncates sampleRate × measureTime, e.g. 10e6 × 1e-3 = 10000.
        /// </summary>
        private void SetTriggerProperty(double sampleRate, double measureTime)
        {
            int numberOfSamples = (int)(sampleRate * measureTime);

            agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeIQ;
            agM9393.MemoryMode = AgM9393MemoryModeEnum.AgM9393MemoryModeNormal;

            agM9393.IQAcquisition.SampleRate = sampleRate;
            agM9393.IQAcquisition.SampleSize = AgM9393SampleSizeEnum.AgM9393SampleSize64Bits;

            agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal;
            // Uses the stored triggerSource, so a TriggerSource change made earlier takes effect
            // here.
            agM9393.Triggers.ExternalTrigger.Source = this.triggerSource;
            agM9393.Triggers.AcquisitionTrigger.TimeoutMode = AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeTimeoutAbort;

            agM9393.Triggers.AcquisitionTrigger.Timeout = TriggerTimeOut; //10 second
            if (agM9393.Triggers.ExternalTrigger.Source == AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1)
                agM9393.Triggers.ExternalTrigger.Level = 1.0;
            agM9393.Triggers.ExternalTrigger.Slope = AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive;

            agM9393.IQAcquisition.Samples = numberOfSamples;
        }

        /// <summary>
        /// Checks a waveform against three driver limits in order (power acquisition bandwidth,
        /// 64-bit IQ sample count, IQ sample rate) and throws at the first exceeded one after
        /// logging. Passing all three returns silently.
        /// </summary>
        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {
            double maxValue = 0;
            double minValue = 0;

            int maxNumSamples = 0;

            string instrumentOption = hardwareResource.Options;
            string logMessage = "";
            this.agM9393.PowerAcquisition.Limits.Bandwidth(ref minValue, ref maxValue);

            if (waveformProfile.WaveformBandwidth > maxValue)
            {
                // The hint depends on the exact reported limit, e.g. a 40e6 limit with an 80e6
                // waveform logs "Need install option B10 or B16"; other limits leave the message
                // empty.
                if ((maxValue == 40e+006) && waveformProfile.WaveformBandwidth <= 100e+006)
                {
                    logMessage = "Need install option B10 or B16";
                }
                else if ((maxValue == 100e+006) && waveformProfile.WaveformBandwidth <= 160e+006)
                {
                    logMessage = "Need install option B16";
                }
                else if (maxValue == 160e+006)
                {
                    logMessage = "";
                }

                this.Log.WriteLine( TraceLevel.Info,
                    "options " + instrumentOption + " are installed which only supporting IQ capture of signal with maxmial bandwidth: "  
                    + (maxValue / 1e+6) + " MHz");
                this.Log.WriteLine(TraceLevel.Info, logMessage );

                throw new Exception("The IF bandwidth of M9393 PXI VSA is not enough to capture the IQ data of defined waveform");
            }

            this.agM9393.IQAcquisition.Limits.Samples(AgM9393SampleSizeEnum.AgM9393SampleSize64Bits, ref maxNumSamples);

            // Limit checked for 64-bit samples, the size SetTriggerProperty uses.
            if (waveformProfile.SampleLength > maxNumSamples)
            {
                throw new Exception("IQ capture length has been beyond the M9393 PXI VSA capability");
            }

            this.agM9393.IQAcquisition.Limits.SampleRate(ref minValue, ref maxValue);
            if (waveformProfile.SampleRate > maxValue)
            {
                // The option hint for sample rate is chosen but only the maximum rate is written
                // to the log.
                if ((maxValue == 50e+006) && waveformProfile.SampleRate <= 125e+006)
                {
                    logMessage = "Need install option B10 or B16";
                }
                else if ((maxValue == 125e+006) && waveformProfile.SampleRate <= 200e+006)
                {
                    logMessage = "Need install option B16";
                }
                else if (maxValue == 200e+006)
                {
                    logMessage = "";
                }

                this.Log.WriteLine(TraceLevel.Info, 
                                       "Sample rate of this M9393 PXI VSA is " + (maxValue / 1e+6) + " MHz");
                throw new Exception("Sample rate of this waveform has been beyond the caplibility of PXI VSA");
            }
        }

        /// <summary>
        /// Returns how many adjacent channel pairs the analyzer can measure: (Count - 1) / 2 when
        /// the full span fits the driver's spectrum span limit or no session exists, otherwise a
        /// reduced count that can be 0.
        /// </summary>
        public override int CheckAcpCapability(AcpParameter aCPParameter)
        {
            int acpPairsNumLimit = (aCPParameter.Offsets.Count - 1) / 2;

            double[] dimOffsetCapability = new double[(aCPParameter.Offsets.Count - 1) / 2];

            var offsetKey = aCPParameter.Offsets.ToArray();

            // Positions assume the same odd-sized ordered layout as MeasureACP, with the carrier
            // at the middle index.
            double offsatKeyEnd = offsetKey[(offsetKey.Length - 1) / 2].Value;    // Cur channel offset

            // The key of the first entry above the carrier is used as the channel step in the span
            // estimate below.
            double firstAdjacentChannelBandwidth = offsetKey[(offsetKey.Length - 1) / 2 + 1].Key;

            double acpSpan = offsetKey[offsetKey.Length - 1].Value;

            // Same edge-to-edge span formula as MeasureACP, e.g. 25e6 for keys -10e6, -5e6, 0,
            // 5e6, 10e6 each 5e6 wide.
            double acprSpanAcquired = Math.Abs((offsetKey[offsetKey.Length-1].Key + offsetKey[offsetKey.Length - 1].Value/2) 
                - (offsetKey[0].Key - offsetKey[0].Value/2));

            double max_span = 0;
            double min_span = 0;

            string instrumentOption = hardwareResource.Options;
            string logMessage = "";

            if (agM9393 != null)
            {
                this.agM9393.SpectrumAcquisition.Limits.Span(ref min_span, ref max_span);
                if (acprSpanAcquired > max_span)
                {
                    // When the span is too wide the count restarts from 0 and each pair i is
                    // counted while max_span is strictly greater than 2·i·step + last bandwidth.
                    acpPairsNumLimit = 0;

                    this.Log.WriteLine(TraceLevel.Info, 
                                        "The maximial span which M9391 PXI VSA can support here is: " + (max_span / 1e+6) + " MHz");

                    if ((max_span == 40e+006) && acprSpanAcquired <= 100e+006)
                    {
                        logMessage = "Need install option B10 or B16";
                    }
                    else if ((max_span == 100e+006) && acprSpanAcquired <= 160e+006)
                    {
                        logMessage = "Need install option B16";
                    }
                    else if (max_span == 160e+006)
                    {
                        logMessage = "";
                    }

                    for (int i = 1; i <= (offsetKey.Length - 1 )/ 2; i++)
                    {
                        // Example: step 5e6, last bandwidth 5e6, max_span 20e6: pair 1 needs 15e6
                        // and is counted, pair 2 needs 25e6 and is not, so 1 is returned.
                        dimOffsetCapability[i - 1] = firstAdjacentChannelBandwidth * i * 2 + acpSpan;

                        if (max_span > dimOffsetCapability[i - 1]) acpPairsNumLimit ++;
                    }

                    this.Log.WriteLine(TraceLevel.Info, "options " + instrumentOption + " are installed which only supporting ACP measurement of total span: " 
                                                                           + (max_span / 1e+6) + " MHz");
                    this.Log.WriteLine(TraceLevel.Info, logMessage);

                    // A result of 0 means the caller should skip the ACP measurement; otherwise it
                    // should cut the adjacent channels to the returned count.
                    if (acpPairsNumLimit == 0)
                    {
                        this.Log.WriteLine(TraceLevel.Warning, 
                            "The span of M9393 PXI VSA is not enough for ACP measurement even with 1 adjancent channel, then ACP measurement is skipped here");
                    }
                    else
                    {
                        this.Log.WriteLine(TraceLevel.Warning, 
                            "Adjancent channels is too many to beyond the capability of PXI VSA,The count of adjancent channels is reduced to "
                            + acpPairsNumLimit);
                    }
                }
            }

            return acpPairsNumLimit;
        }
        #endregion

        #endregion Public method 

        #region Instance field
        /// <summary>
        /// Plain auto-property with no link to the driver; Capture takes its sample count from its
        /// argument instead.
        /// </summary>
        public int CaptureLength { get; set; }
        #endregion
        #region Instance IDispose
        
        #region ICloneable Members
        public override object Clone()
        {
            // Returns the same instance, so a clone shares the driver session and all state.
            return this;
        }

        #endregion

        #region IDisposable Members
        public override void Dispose()
        {
            // Only suppresses finalization; the driver session is closed through Close, not here.
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
        }
        #endregion
        #endregion Instance IDispose
    }

}
