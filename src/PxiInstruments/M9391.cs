/*
 * Drives a PXI vector signal analyser through an AgM9391 driver object, exported through MEF as an
 * Instrument that also implements ISignalAnalyzer. Connect first looks the address up in the IVI
 * configuration store (CheckModuleCombination) and checks the session's driver setup or the
 * address format, then ConnectM9391 initializes the driver and probes for a reference module.
 * AutoRange captures IQ data to measure average power and PAPR and sets the RF range from them;
 * Capture and MeasureACP then measure with the settings left in place. CalculateACP runs one FFT
 * acquisition into the shared fftData buffer, which calcPowerFromFftData integrates per offset.
 * Most members use agM9391 without a null check, so Connect must have succeeded first.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Agilent.AgM9391.Interop;
using System.Threading;
using System.Xml;


namespace SignalStudio.PxiInstruments
{
    /// <summary>
    /// The MEF export lets a composition container discover this analyser under the Instrument
    /// contract.
    /// </summary>
    [Export(typeof(Instrument))]
    public class M9391 : Instrument, ISignalAnalyzer
    {
        #region meta data
        #region private 

        /// <summary>
        /// Overwritten by AutoRange with the measured average power and read by CalculateACP. It
        /// stays at 30 until AutoRange has run.
        /// </summary>
        private double refLevelForIQMeasure = 30;
        /// <summary>
        /// Written by CalculateACP as the IQ level plus REF_POWER_BUFFER. For example, 30 + 3 gives
        /// 33.
        /// </summary>
        private double refLevelForACPMeasure = 30;
        /// <summary>
        /// Headroom in dB that AdjustRange adds to a measured average power before writing
        /// RF.Power. For example, -12 dBm measured becomes a -9 dBm setting.
        /// </summary>
        private int REF_POWER_BUFFER = 3;


        /// <summary>
        /// Range-holder settings that InitializeRanges fills from driver limits through
        /// Ranges.SetAndClip; each is keyed by the string passed to its constructor.
        /// </summary>
        private DoubleSetting IQAcquisition_Limits_OffsetFrequency = new DoubleSetting("IQAcquisition.Limits.OffsetFrequency");

        private DoubleSetting IQAcquisitionLimits_Samples = new DoubleSetting("IQAcquisitionLimits.Samples");


        private DoubleSetting RFLimits_IFBandwidth = new DoubleSetting("RFLimits.IFBandwidth");
        private DoubleSetting RFLimits_Power = new DoubleSetting("RFLimits.Power");

        private DoubleSetting PowerAcquisitionLimits_BandWidth = new DoubleSetting("PowerAcquisitionLimits.Bandwidth");
        private DoubleSetting PowerAcquisitionLimits_OffsetFrequency = new DoubleSetting("PowerAcquisitionLimits.OffsetFrequency ");
        private DoubleSetting PowerAcquisitionLimits_Duration = new DoubleSetting("PowerAcquisitionLimits.Duration");

        /// <summary>
        /// Filled by CheckModuleCombination and reset to empty at the start of every call. A
        /// non-empty DriverSetup means a session whose Name matched the address was found, and
        /// Connect then checks modules instead of the address format.
        /// </summary>
        private string IVI_DriverSession_Name = "";
        private string IVI_DriverSession_DriverSetup = "";

        #region protected

        /// <summary>
        /// Replaced through the HardwareResource setter and updated with the live driver in
        /// ConnectM9391.
        /// </summary>
        protected PxiHardwareResource hardwareResource = new PxiHardwareResource();


       #endregion
  
     

        #endregion

        #endregion
       

        #region public

        /// <summary>
        /// The same number is used both as the WaitForData timeout in Capture and
        /// MeasureIQWaveformPower and as AcquisitionTrigger.Timeout in SetTriggerProperty.
        /// </summary>
        private const int TriggerTimeOut = 10000; 

        /// <summary>
        /// Null until Connect creates it. Connect resets it to null when initialization fails, so
        /// IsConnected and CheckPXIInstance then report no connection.
        /// </summary>
        AgM9391 agM9391;

        /// <summary>
        /// Only the stored choice; it reaches the hardware when SetTriggerProperty or CalculateACP
        /// writes it to ExternalTrigger.Source.
        /// </summary>
        private AgM9391TriggerEnum triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger2;

        /// <summary>
        /// Set by the probe in ConnectM9391 and read by Couple to decide whether the external
        /// reference settings are shown.
        /// </summary>
        bool hasReferenceModule = false;

        #endregion

        #region private
        //if return false, please build a connection of M9391 PXI instance first.
        private bool CheckPXIInstance()
        {
            // Only tests for a driver object; it does not check Initialized.
            if (agM9391 == null)
            {
                return false;
            }
            
            return true;
        }
       #endregion 

        public override HardwareResource HardwareResource
        {
            get
            {
                return hardwareResource;
            }
            set
            {
                // The as cast means that assigning any other HardwareResource type stores null.
                hardwareResource = value as PxiHardwareResource;
            }
        }
        public override void Connect(string instrumentAddress)
        {
            // Null or empty addresses are rejected before the configuration store is read.
            if (instrumentAddress == null || instrumentAddress == "")
            {
                throw new Exception("Address can not null");
            }

            try
            {
                // Refreshes the IVI session fields for this address. Errors while reading the
                // store are swallowed there, so the fields are simply left empty.
                CheckModuleCombination(instrumentAddress);
                // A non-empty setup means a matching named session was found, so the module list
                // decides compatibility rather than the address text.
                if (IVI_DriverSession_DriverSetup != "")
                {
                    // All three module names must appear in the setup text. A setup naming M9214
                    // and M9350 but not M9301 falls through to the compatibility error.
                    if (IVI_DriverSession_DriverSetup.Contains("M9214") && IVI_DriverSession_DriverSetup.Contains("M9350") && IVI_DriverSession_DriverSetup.Contains("M9301"))
                    {
                        try
                        {
                            agM9391 = new AgM9391();
                            ConnectM9391(instrumentAddress);
                        }
                        catch (Exception e)
                        {
                            // Dropping the half-initialized driver keeps IsConnected false after a
                            // failed attempt.
                            agM9391 = null;
                            throw new Exception("Failed to connect M9391 PXI VSA," + e.Message);
                        }
                    }
                    else if (instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") && instrumentAddress.Contains("INSTR"))
                    {
                        throw new Exception("Instrument modules are not compatible with M9391 PXI VSA.");
                    }
                    else
                    {
                        throw new Exception("Instrument modules are not compatible with M9391 PXI VSA.");
                    }

                }
                else if(instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") && instrumentAddress.Contains("INSTR"))
                {
                    try
                    {
                        agM9391 = new AgM9391();
                        ConnectM9391(instrumentAddress);
                    }
                    catch (Exception e)
                    {
                        agM9391 = null;
                        throw new Exception("Failed to connect M9391 PXI VSA," + e.Message);
                    }
                }
                else
                {
                    throw new Exception("Invalid PXI resource.");
                }
            }
            catch (Exception ex)
            {
                // Every failure reaches the caller as a plain Exception that carries only the
                // inner message.
                throw new Exception(ex.Message);
            }

            // The log line is written only after a successful connection, and only when a log is
            // attached.
            if (Log != null)
                Log.WriteLine(TraceLevel.Info, "M9391 PXI VSA is connected.");
        }
        /// <summary>
        /// The analyser is driven through the driver's object model, so this text-command entry
        /// point ignores its input, and the Query overloads and GetErrors return empty strings.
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
            // Closes only an initialized session. The agM9391 reference is kept, so IsConnected
            // then returns whatever Initialized reports.
            if (agM9391 != null&&agM9391.Initialized==true)
            {
                agM9391.Close();
                if (Log != null)
                    Log.WriteLine(TraceLevel.Info, "M9391 PXI VSA has been disconnected");
            }
        }

        /// <summary>
        /// Reports false until Connect has created the driver, then follows the driver's
        /// Initialized flag.
        /// </summary>
        public override bool IsConnected()
        {
            if ((agM9391 == null))
                return false;
            return this.agM9391.Initialized;
        }

        /// <summary>
        /// Copies the hardware limits into the model's frequency and sample-rate settings and into
        /// the private range holders. It returns without change for a non-analyser model or an
        /// uninitialized driver.
        /// </summary>
        public override void InitializeRanges(InstrumentModel model)
        {
             
            SignalAnalyzerModel signalAnalyzerModel = model as SignalAnalyzerModel;
            if (signalAnalyzerModel == null)
                return;

            // min and max are reused by every limits query; each ref call overwrites them before
            // SetAndClip reads them.
            double min = 0.0;
            double max = 0.0;
            int intMax = 0;

            try
            {
                if (!agM9391.Initialized)
                {
                    return;
                }

                agM9391.RF.Limits.Frequency(AgM9391ConversionEnum.AgM9391ConversionAuto, ref min, ref max);
                Ranges.SetAndClip(signalAnalyzerModel.FrequencySetting, min, max);

                agM9391.IQAcquisition.Limits.SampleRate(ref min, ref max);
                Ranges.SetAndClip(signalAnalyzerModel.SampleRateSetting, min, max);

                agM9391.IQAcquisition.Limits.OffsetFrequency(ref min, ref max);
                Ranges.SetAndClip(IQAcquisition_Limits_OffsetFrequency, min, max);

                agM9391.IQAcquisition.Limits.Samples(AgM9391SampleSizeEnum.AgM9391SampleSize64Bits, ref intMax);
                // The sample-count range uses a fixed lower bound of 1000 and the driver maximum
                // for 64-bit samples, the sample size SetTriggerProperty selects.
                Ranges.SetAndClip(IQAcquisitionLimits_Samples, 1000, intMax);

                agM9391.PowerAcquisition.Limits.Bandwidth(ref min,ref max);
                Ranges.SetAndClip(PowerAcquisitionLimits_BandWidth, min, max);

                agM9391.PowerAcquisition.Limits.OffsetFrequency(ref min, ref max);
                Ranges.SetAndClip(PowerAcquisitionLimits_OffsetFrequency, min, max);

                agM9391.PowerAcquisition.Limits.Duration(ref min, ref max);
                Ranges.SetAndClip(PowerAcquisitionLimits_Duration, min, max);

                agM9391.RF.Limits.IFBandwidth(ref min, ref max);
                Ranges.SetAndClip(RFLimits_IFBandwidth, min, max);

                // Power limits are read for preamplifier off, the mode Capture and
                // MeasureIQWaveformPower force.
                agM9391.RF.Limits.Power(AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff, ref min, ref max);
                Ranges.SetAndClip(RFLimits_Power, min, max);
            }
            catch (Exception ex)
            {
                // Driver errors are rethrown carrying only their message.
                throw new Exception(ex.Message);
            }



        }

        /// <summary>
        /// Derives capture time as samples divided by rate. For example, 100000 samples at 50e6
        /// gives 2 ms. It then measures power and PAPR and ranges the receiver from them. It
        /// returns true whenever it does not throw.
        /// </summary>
        public bool AutoRange(double sampleRate, int numberOfSamples)
        {
            
            double captureSampleTime = (double)numberOfSamples / sampleRate;

            // MeasureIQWaveformPower calls SetTriggerProperty again with the same arguments, so
            // the trigger setup ends up identical either way.
            SetTriggerProperty(sampleRate, captureSampleTime);

            dynamic result = MeasureIQWaveformPower(sampleRate, captureSampleTime);

            // Kept so a later CalculateACP can base its reference level on this measurement.
            refLevelForIQMeasure = result.average;

            refPapr =result.papr;
            // RF.Power becomes average plus REF_POWER_BUFFER, and PeakToAverage becomes the
            // measured PAPR.
            AdjustRange(refLevelForIQMeasure, refPapr);
                       
            return true;
        }

        /// <summary>
        /// Relies on the acquisition mode, sample rate, sample count and trigger already
        /// configured, for example by AutoRange through SetTriggerProperty. It only forces the
        /// preamplifier off before arming.
        /// </summary>
        public Complex[] Capture(int numberOfSamples)
        {
            //atten is always off forother measurements
            agM9391.Modules.Downconverter.PreamplifierMode = AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff;

            // Apply pushes the preamplifier change to the hardware before Arm starts the
            // acquisition.
            agM9391.Apply();

            //initialize measurment
            agM9391.Arm();


            // Call WaitForData to wait for the measurement(s) to complete
            if (!agM9391.WaitForData(TriggerTimeOut))
            {
                //The acquisition did not complete, so abort the acquisition
                throw new ApplicationException("Failed to wait for data, No acquisition was made.");
            }

            //allocate array for IQ data
            var iqData = new double[numberOfSamples * 2];
            // Set by ReadIQData when the receiver input was overloaded during the capture.
            bool overloadOccured = false;

            //retrieve IQ data captured in acquistion
            agM9391.IQAcquisition.ReadIQData(0, AgM9391IQUnitsEnum.AgM9391IQUnitsVolts, 0, numberOfSamples, ref iqData, ref overloadOccured);

            // An overloaded capture is rejected rather than returned as clipped samples.
            if (overloadOccured)
            {
                throw new Exception("Overload when reading IQ data to do auto ranging");
            }
           

            //convert IQ data to complex data structure
            Complex[] complxData = new Complex[numberOfSamples];

            for (int i = 0; i < numberOfSamples; i++)
            {
                complxData[i].Real = iqData[2 * i];
                complxData[i].Imaginary = iqData[2 * i + 1];
            }

            return complxData;
        }

        /// <summary>
        /// Clips values, then shows the external reference controls only when the session setup
        /// names M9300A or a reference module was detected. The frequency control is visible only
        /// while external reference is enabled. Trigger choice is limited to PXITrigger2 and
        /// External.
        /// </summary>
        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            ClipValues(model);
             
            SignalAnalyzerModel signalAnalyzerModel = model as SignalAnalyzerModel;
            if (signalAnalyzerModel == null)
                return;
            
            //External reference
            CheckModuleCombination(signalAnalyzerModel.Address);           

            // CheckModuleCombination has just re-read the session for the model's address, so this
            // test reflects that address and not necessarily the one passed to Connect.
            if (IVI_DriverSession_DriverSetup.Contains("M9300A") || hasReferenceModule)
            {
                signalAnalyzerModel.ExternalReferenceEnabledSetting.Visible = true;
                signalAnalyzerModel.ExternalReferenceFrequencySetting.Visible = signalAnalyzerModel.ExternalReferenceEnabled;
            }
            else
            {
                signalAnalyzerModel.ExternalReferenceEnabledSetting.Visible = false;
                signalAnalyzerModel.ExternalReferenceFrequencySetting.Visible = false;
            }



            signalAnalyzerModel.TriggerSourceSetting.ValidValues(SATriggerSource.PXITrigger2, SATriggerSource.External);
            signalAnalyzerModel.TriggerSourceSetting.ReadOnly = false; 
        }

        /// <summary>
        /// Enables the backplane reference, sets the external reference state and frequency, and
        /// initializes the synchronization clocks. One Apply commits them all before the lock poll,
        /// which throws if the reference does not lock.
        /// </summary>
        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            agM9391.Modules.Reference.ExternalReferenceEnabled = externelReferenceEnabled;
            agM9391.Modules.Reference.ExternalReferenceFrequency = externelRerenceSignalFrequency;
            agM9391.Modules.Reference.BackPlaneReferenceEnabled = true;           
            agM9391.MultiChannelSync.InitializeSynchronizationClocks();
            agM9391.Apply();
            checkReferenceLockStatus();

        }

        /// <summary>
        /// Waits 100 ms up to five times, about half a second in all, for the reference to report
        /// locked. At least one 100 ms sleep always happens, even if it is already locked.
        /// </summary>
        void checkReferenceLockStatus()
        {
            int  lockCheckCount=5;
            do
            {
                Thread.Sleep(100);
                lockCheckCount-=1;            
            }
            while(!agM9391.Modules.Reference.Locked&&lockCheckCount>0); 
            
            // A final check after the loop, so reaching the retry limit without a lock raises an
            // exception.
            if (!agM9391.Modules.Reference.Locked)
            {
                throw new Exception("Failed to lock reference signal");
            }

            Log.WriteLine("Reference locked successfully");

        }

        /// <summary>
        /// Each write is applied at once and followed by the lock poll, so switching this off also
        /// waits for, and requires, a locked reference.
        /// </summary>
        public bool ExternalReferenceEnabled
        {
            get
            {
                return agM9391.Modules.Reference.ExternalReferenceEnabled;
            }
            set
            {
                agM9391.Modules.Reference.ExternalReferenceEnabled = value;
                agM9391.Apply();
                checkReferenceLockStatus();
            }
        }

        /// <summary>
        /// As with the enable flag, a new frequency is applied immediately and must lock within the
        /// poll period.
        /// </summary>
        public double ExternalReferenceFrequency
        {
            get
            {
                return agM9391.Modules.Reference.ExternalReferenceFrequency;
            }
            set
            {
                agM9391.Modules.Reference.ExternalReferenceFrequency = value;
                agM9391.Apply();
                checkReferenceLockStatus();
            }
        }
        /// <summary>
        /// Centre frequency. CalculateACP passes the value read back here to calcPowerFromFftData
        /// as the FFT centre.
        /// </summary>
        public double Frequency
        {
            get
            {
                return agM9391.RF.Frequency;               
            }
            set
            {
                agM9391.RF.Frequency = value;
                agM9391.Apply();
            }
        }

        /// <summary>
        /// Measures channel power with one power acquisition per entry. Keys are offset frequencies
        /// and values are bandwidths, taken in dictionary enumeration order. The first (Count-1)/2
        /// entries are the left offsets, the middle entry is the carrier, and the rest are the
        /// right offsets. Results are keyed by offset, with the carrier under 0.
        /// </summary>
        public Dictionary<double, double> MeasureACP(Dictionary<double, double> offsets)
        {
            Dictionary<double, double> measuredData = new Dictionary<double, double>();
            if (!CheckPXIInstance())
            {
                throw new Exception("PXI VSA has not been connected");
            }
            // At least three entries are required: one offset on each side of the carrier.
            if (offsets.Count < 3)
            {
                throw new Exception("ACP setting need at least one 1 offset");
            }
            KeyValuePair<double, double>[] offsetArray = offsets.ToArray<KeyValuePair<double, double>>();

            //caclulate ifbw
            double spanBW = Math.Abs(offsetArray[offsetArray.Length - 1].Key +
                                    offsetArray[offsetArray.Length - 1].Value / 2 -
                                    offsetArray[0].Key +
                                    offsetArray[0].Value / 2);

            // The overload flag and result are shared by every ReadPower call and overwritten by
            // each one.
            bool overloadOccured = false;
            double measuredResult = 0.0;
            // With an uninitialized driver, an empty dictionary is returned.
            if (agM9391 != null && agM9391.Initialized == true)
            {
                agM9391.RF.IFBandwidth = spanBW;
                agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModePower;

                //the left 
                for (int i = 0; i < ((offsets.Count - 1) / 2); i++)
                {

                    agM9391.PowerAcquisition.OffsetFrequency = offsetArray[i].Key;
                    agM9391.PowerAcquisition.Bandwidth = offsetArray[i].Value;

                    // Offset and bandwidth must be applied before each Arm, because every reading
                    // uses the settings committed at that point.
                    agM9391.Apply();

                    agM9391.Arm();
                    agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref measuredResult, ref overloadOccured);
                    if (overloadOccured)
                        throw new Exception("PXI VSA is overloaded when testing the power of offset frequency " + offsetArray[i].Key.ToString() + " measured power is: " + measuredResult.ToString());

                    // Each offset key must differ from 0 and from the others, or Add throws when
                    // the carrier or a later offset is stored.
                    measuredData.Add(offsetArray[i].Key, measuredResult);
                }
                //measure input signal power
                agM9391.PowerAcquisition.OffsetFrequency = 0;
                // The carrier is measured at zero offset with the middle entry's bandwidth,
                // whatever that entry's key is.
                agM9391.PowerAcquisition.Bandwidth = offsetArray[(offsets.Count - 1) / 2].Value;
                agM9391.Apply();

                agM9391.Arm();
                agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref measuredResult, ref overloadOccured);
                if (overloadOccured)
                    throw new Exception("PXI VSA is overloaded when testing the carrier power " + offsetArray[(offsets.Count - 1) / 2].Key.ToString() + " measured power is: " + measuredResult.ToString());
                // Stored under key 0 regardless of the middle entry's own key.
                measuredData.Add(0, measuredResult);

                //the right
                for (int i = ((offsets.Count - 1) / 2 + 1); i < offsets.Count; i++)
                {

                    agM9391.PowerAcquisition.OffsetFrequency = offsetArray[i].Key;
                    agM9391.PowerAcquisition.Bandwidth = offsetArray[i].Value;

                    agM9391.Apply();

                    agM9391.Arm();
                    agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref measuredResult, ref overloadOccured);
                    if (overloadOccured)
                        throw new Exception("PXI VSA is overloaded when testing the power of offset frequency " + offsetArray[i].Key.ToString() + " measured power is: " + measuredResult.ToString());
                    measuredData.Add(offsetArray[i].Key, measuredResult);
                }
            }
            return measuredData;
        }


        #region ISignalAnalyzer Members


        /// <summary>
        /// Makes one 512-point FFT acquisition across the whole ACP span and integrates each
        /// offset's power from it. It returns the per-offset dBm results, the trace in dB, the
        /// span, rbw = span/512 and the RF power setting. If the driver is not initialized, Result
        /// is empty, traceData is null and span, rbw and refPower keep their incoming values.
        /// </summary>
        void ISignalAnalyzer.CalculateACP(Dictionary<double, double> offsets, ref double span,
          ref double rbw, ref double sweepTime, ref double refPower, ref Dictionary<double, double> Result,
        ref double[] traceData)
        {
            Dictionary<double, double> measuredData =new Dictionary<double,double>() ;
            if (!CheckPXIInstance())
            {
                throw new Exception("PXI VSA has not been connected");
            }
            
            // Requires the same three-entry minimum as MeasureACP.
            if (offsets.Count < 3)
                throw new Exception("ACP setting at least has one 1 offset");

            KeyValuePair<double, double>[] offsetArray = offsets.ToArray<KeyValuePair<double, double>>();
            //caclulate ifbw
            double spanBW = Math.Abs(offsetArray[offsetArray.Length - 1].Key +
                                    offsetArray[offsetArray.Length - 1].Value / 2 -
                                    offsetArray[0].Key +
                                    offsetArray[0].Value / 2);

            //calculate sa ref level version
            refLevelForACPMeasure = refLevelForIQMeasure + REF_POWER_BUFFER;


            double[] traceOutput = null;

            // CheckPXIInstance has already ensured the driver object exists.
            if (agM9391.Initialized)
            {

                agM9391.RF.Conversion = AgM9391ConversionEnum.AgM9391ConversionAuto;
                double frequency = agM9391.RF.Frequency;
                agM9391.RF.IFBandwidth = spanBW;
                bool overloadOccured = false;

                // Large-acquisition memory is set here; SetTriggerProperty sets Normal again, so
                // IQ and FFT paths switch the mode on every call.
                agM9391.MemoryMode = AgM9391MemoryModeEnum.AgM9391MemoryModeLargeAcquisition;
                agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeFFT;
                // The 512-point length is also hard-coded in calcPowerFromFftData, and rbw is
                // derived from it, so these must change together.
                agM9391.FFTAcquisition.Length = AgM9391FFTAcquisitionLengthEnum.AgM9391FFTAcquisitionLength_512;

                agM9391.FFTAcquisition.WindowShape = AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeHann;
                // Configure receives the length, span, an averaging count of 10, the window shape
                // and 0 as one call.
                agM9391.FFTAcquisition.AveragingCount = 10;
                agM9391.FFTAcquisition.Configure(agM9391.FFTAcquisition.Length, spanBW, 10, agM9391.FFTAcquisition.WindowShape, 0);

                // External trigger with a 20000 timeout that aborts the acquisition on expiry. The
                // level and termination differ from the IQ trigger setup.
                agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal;
                agM9391.Triggers.AcquisitionTrigger.TimeoutMode = AgM9391TriggerTimeoutModeEnum.AgM9391TriggerTimeoutModeTimeoutAbort;
                agM9391.Triggers.AcquisitionTrigger.Timeout = 20000;
                agM9391.Triggers.ExternalTrigger.Source = triggerSource; 
                agM9391.Triggers.ExternalTrigger.Level = 0.5;
                agM9391.Triggers.ExternalTrigger.Slope = AgM9391TriggerSlopeEnum.AgM9391TriggerSlopePositive;
                agM9391.Triggers.ExternalTrigger.Termination = AgM9391TriggerTerminationEnum.AgM9391TriggerTermination50Ohm;

                agM9391.Apply();

                agM9391.Arm();

                overloadOccured = false;
                // The wait allows the trigger timeout plus 5000, 25000 in all, so the trigger
                // times out before the wait gives up.
                if (!agM9391.WaitForData(agM9391.Triggers.AcquisitionTrigger.Timeout + 5000))
                {
                    throw new ApplicationException("Failed to wait for data,No acquisition was made");
                }


                // Sized from the driver's reported FFT sample count; calcPowerFromFftData indexes
                // at most bin 511.
                fftData = new double[agM9391.FFTAcquisition.Samples];

                agM9391.FFTAcquisition.ReadMagnitudeData(0, ref fftData, ref overloadOccured);
                // The overload is logged with guidance and then raised, and no results are
                // returned.
                if (overloadOccured)
                {
                    Log.WriteLine(TraceLevel.Error, "The FFT Acquisition returned an overloaded condition from the receiver.");
                    Log.WriteLine(TraceLevel.Error, "Reduce the power of the input signal, or increase expected power in the RF.Power property.");
                    throw new Exception("The FFT Acquisition returned an overloaded condition from the receiver");
                }
                AgM9391ChannelFilterShapeEnum FilterType = AgM9391ChannelFilterShapeEnum.AgM9391ChannelFilterShapeRectangular;
                // Roll-off factor for the raised-cosine weighting applied to every offset.
                double FilterAlpha = 0.03;
                double FilterBw = 5000000;
                //get power
                foreach (KeyValuePair<double, double> kvPair in offsets)
                {
                    // Divided by 1.1 because calcPowerFromFftData multiplies by 1.1 again, so the
                    // integration window equals the entry's bandwidth. For example, 5e6 gives a
                    // filter of about 4.545e6 and a 5e6 window.
                    FilterBw = kvPair.Value / 1.1;

                    //根据获取的数据计算功率
                    double calcpower = calcPowerFromFftData(kvPair.Key, FilterBw, (int)FilterType, FilterAlpha, agM9391.RF.Frequency, spanBW);

                    //存储每个通道的链路功率
                    measuredData.Add(kvPair.Key, calcpower);
                }

                //convert data in Volt to dBm
                TodBm(ref fftData);
                // The per-offset integration above needed linear magnitudes. After TodBm, the same
                // array now holds dB values and is handed out as the trace.
                traceOutput = fftData;
                span = spanBW;
                // For a 25e6 span, this gives 25e6/512, about 48.8 kHz per bin.
                rbw = span / (int)agM9391.FFTAcquisition.Length;
                refPower = agM9391.RF.Power;
            }
            traceData = traceOutput;
            Result = measuredData;


        }

        /// <summary>
        /// Bin spacing is span/512, and bin 0 lies 256 bins below centre. It sums the bins across a
        /// window of 1.1 times filtBw centred on centre+offset, each weighted by the squared
        /// raised-cosine weight, then converts the sum to dB. Example with span 25e6 at 1e9 and
        /// offset 10e6: delta 48828.125, start 987.5e6, start index floor(409.6)=409, end index
        /// ceil(512)=512 clamped to 511.
        /// </summary>
        double calcPowerFromFftData(double fOffset, double filtBw, int filtType, double filtAlpha, double frequency, double acprSpan)
        {
            // Must match the FFT length configured in CalculateACP.
            AgM9391FFTAcquisitionLengthEnum length = AgM9391FFTAcquisitionLengthEnum.AgM9391FFTAcquisitionLength_512;
            double ret = 0;
            double freqCenter = frequency;      //获取的频段中心频率
            double freqStart = 0;               //获取的频段起始频率
            double freqDelta = 0;               //获取的频段频率间隔
            double freqStop = 0;                //获取的频段终止频率
            freqDelta = acprSpan / (int)length;    //根据span和采样长度计算出频率间隔
            freqStart = freqCenter - ((int)length / 2) * freqDelta; 　　　　 //根据中心频率和频率间隔计算频段起始频率
            // Widening the window by 10% reaches the taper edge of the filter, which extends
            // (1+alpha)/2 times filtBw from the centre.
            double fftDiv = filtBw * 1.1;  //放大10%的正交滤波器带宽，用以积分计算
            double startf = freqCenter + fOffset - (fftDiv / (float)2.0); //积分起始频率

            int indexStart = (int)Math.Floor((startf - freqStart) / freqDelta);   //计算积分起始频率所在数据序列，并取值
            int indexEnd = (int)Math.Ceiling((startf - freqStart + fftDiv) / freqDelta);      //计算积分截止频率所在数据序列，并取值
            // Clamping keeps the loop inside the 512 bins when the window runs past either end of
            // the span.
            if (indexStart < 0)
                indexStart = 0;
            if (indexEnd > (int)length - 1)
                indexEnd = (int)length - 1;

            for (int ix = indexStart; ix <= indexEnd; ix++)
            {
                // Distance of this bin from the offset channel centre, which is what the filter
                // weight is evaluated at.
                double diff = freqStart + ix * freqDelta - freqCenter - fOffset;
                double filtVal = getRrcFilterWeight(diff, filtBw, filtAlpha);     //根据滤波器的类型获取滤波权重
                // The weight is squared because it is applied to power values.
                filtVal *= filtVal;
                //积分
                ret += (fftData[ix]) * filtVal;

            }

            // A divisor chosen by the current window shape and removed in dB at the end;
            // CalculateACP sets Hann, which gives 1.5. Any shape not listed throws.
            double digiWin = 1.0;
            switch (agM9391.FFTAcquisition.WindowShape)
            {
                case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeUniform:
                    digiWin = 1.0;
                    break;
                case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeHann:
                    digiWin = 1.5;
                    break;
                case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeGaussian:
                    digiWin = 2.215;
                    break;
                case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeFlatTop:
                    digiWin = 3.8194;
                    break;
                default:
                    throw new Exception("Window Mode Not Supported:");

            }

            // A zero sum gives negative infinity here.
            ret = 10 * Math.Log10(ret);         //计算得到的最终结果，通道的功率为正，dBW
            // For Hann, this subtracts 10·log10(1.5), about 1.76 dB.
            ret -= 10 * Math.Log10(digiWin);    //将其转换为dBM
            return ret;

        }



        /// <summary>
        /// Returns exp(-π(f/σ)²) with σ = 0.5·bandwidth / sqrt(ln2/(2π)). The weight is 1 at f = 0
        /// and falls symmetrically with |f|.
        /// </summary>
        double getGausFilterWeight(double freq, double bandwidth)
        {
            const double PI = 3.14159265358979323846;
            double sgm = 0.5 * bandwidth / Math.Sqrt(Math.Log(2) / (2 * PI)); //计算高斯滤波器的参数Sigma

            double bwVal = Math.Abs(freq);
            //计算高斯滤波器的系数
            double calcVal = Math.Exp(-PI * (bwVal / sgm) * (bwVal / sgm));
            return calcVal;
        }

        /// <summary>
        /// Weight is 1 up to (1-α)·R/2 and 0 beyond (1+α)·R/2, with a cosine taper between. The
        /// taper runs from cos 0 = 1 to cos(π/2) = 0 across the band edge. For R = 4.545e6 and α =
        /// 0.03, it is flat to about 2.204e6 and zero past about 2.341e6.
        /// </summary>
        double getRrcFilterWeight(double freq, double symbolRate, double alpha)
        {
            const double PI = 3.14159265358979323846;

            double fBoundary = (1 - alpha) * symbolRate / 2;          //计算滤波器的转换频带上边界
            double sBoundary = (1 + alpha) * symbolRate / 2;

            double bndVal = Math.Abs(freq);
            double c1, w0;
            double calcVal;
            if (bndVal <= fBoundary)
            {
                calcVal = 1;
            }
            else if (bndVal <= sBoundary)
            {
                c1 = Math.PI / (2 * symbolRate * alpha);        //计算余弦滤波器的参数，参数λ
                w0 = symbolRate * (1 - alpha) / 2;      //计算余弦滤波器的参数

                calcVal = Math.Cos(c1 * (bndVal - w0));   //计算余弦滤波器的系数
            }
            else
            {
                calcVal = 0;
            }

            return calcVal;

        }

        /// <summary>
        /// Converts in place with 10·log10, so zero entries become negative infinity and negative
        /// entries NaN.
        /// </summary>
        void TodBm(ref double[] vector)
        {
            for (int index = 0; index < vector.Length; index++)
            {
                vector[index] = 10 * Math.Log10(vector[index]);
            }
        }

        /// <summary>
        /// Linear scan for the bin whose interval strictly contains value. Values at or below
        /// fStart return 0, and values at or beyond the last bin start return length-1.
        /// </summary>
        int findIndex(double fStart, double fDelta, int length, double value)
        {
            int index = 0;
            for (int ix = 0; ix < length - 1; ix++)
            {
                if (value <= fStart)
                {
                    index = 0;
                    break;
                }
                else if (value > (fStart + ix * fDelta) && value < (fStart + (ix + 1) * fDelta))
                {
                    index = ix;
                    break;
                }
                else if (value >= (fStart + (length - 1) * fDelta))
                {
                    index = length - 1;
                    break;
                }
            }
            return index;

        }

        #region specific method for PXI VSA
        /// <summary>
        /// Applied immediately, but SetTriggerProperty overwrites it with its own sampleRate
        /// argument.
        /// </summary>
        public double SampleRate
        {
            get
            {
                return agM9391.IQAcquisition.SampleRate;
            }
            set
            {
                agM9391.IQAcquisition.SampleRate = value;
                agM9391.Apply();
            }
        }

        /// <summary>
        /// Delay is committed with Apply on every write.
        /// </summary>
        public double TriggerDelay
        {
            get
            {
                return agM9391.Triggers.AcquisitionTrigger.Delay;
            }
            set
            {
                agM9391.Triggers.AcquisitionTrigger.Delay = value;
                agM9391.Apply();
            }
        }

        public SATriggerSource TriggerSource
        {
            get
            {
                if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger0)
                {
                    return SATriggerSource.PXITrigger0;
                }
                else if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger1)
                {
                    return SATriggerSource.PXITrigger1;
                }
                else if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger2)
                {
                    return SATriggerSource.PXITrigger2;
                }
                else if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger3)
                {
                    return SATriggerSource.PXITrigger3;
                }
                else if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger4)
                {
                    return SATriggerSource.PXITrigger4;
                }
                else if (triggerSource == AgM9391TriggerEnum.AgM9391TriggerPXITrigger5)
                {
                    return SATriggerSource.PXITrigger5;
                }
                else 
                {
                    return SATriggerSource.External;
                }
            }
            set
            {
                if (value == SATriggerSource.External)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerFrontPanelTrigger1;
                }
                else if (value == SATriggerSource.PXITrigger0)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger0;
                }
                else if (value == SATriggerSource.PXITrigger1)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger1;
                }
                else if (value == SATriggerSource.PXITrigger2)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger2;
                }
                else if (value == SATriggerSource.PXITrigger3)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger3;
                }
                else if (value == SATriggerSource.PXITrigger4)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger4;
                }
                else if (value == SATriggerSource.PXITrigger5)
                {
                    triggerSource = AgM9391TriggerEnum.AgM9391TriggerPXITrigger5;
                }
                
            }
        }

        /// <summary>
        /// Sets the expected power to the given average plus REF_POWER_BUFFER and the expected
        /// peak-to-average ratio, then applies both. For example, -12 dBm and 8 dB give RF.Power
        /// -9. It always returns true.
        /// </summary>
        public bool AdjustRange(double Power,double papr)
        {

            agM9391.RF.Power = Power + REF_POWER_BUFFER;
            agM9391.RF.PeakToAverage = papr;
            agM9391.Apply();
            return true;
                 
        }

        /// <summary>
        /// Finds the IVI driver session whose Name equals the address and copies its Name and
        /// DriverSetup into the session fields. An empty address, a missing store or any XML error
        /// leaves both fields empty.
        /// </summary>
        private void CheckModuleCombination(string instumentAddress)
        {

             IVI_DriverSession_Name = "";
             IVI_DriverSession_DriverSetup = "";
             
            if (instumentAddress == "")
            {
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();//创建XML文件对象的实例
                // A null resolver stops the document from resolving external resources while
                // loading.
                xmlDoc.XmlResolver = null;

                //加载xml文档     
                xmlDoc.Load("C:\\ProgramData\\IVI Foundation\\IVI\\IviConfigurationStore.xml");
                //获得根节点
                XmlElement xmlRoot = xmlDoc.DocumentElement;
                //通过匹配标记名称，获得所有符合条件的XmlNode       
                XmlNodeList xmlNodeList = xmlRoot.GetElementsByTagName("DriverSessions");

                //循环访问每一个结点
                foreach (XmlNode node in xmlNodeList)
                {
                    //获得当前结点的所有子结点
                    XmlNodeList childNodeList = (node as XmlElement).GetElementsByTagName("IviDriverSession");
                    //循环遍历子结点列表
                    foreach (XmlNode childnode in childNodeList)
                    {
                        // Walks the session element's child nodes, picking out those named Name
                        // and DriverSetup.
                        foreach (XmlNode attribute in childnode)
                        {
                            if (attribute.Name == "Name" && attribute.InnerText == instumentAddress)
                            {
                                IVI_DriverSession_Name = attribute.InnerText;
                            }
                            if (attribute.Name == "DriverSetup" )
                            {
                                IVI_DriverSession_DriverSetup = attribute.InnerText;
                            }                          
                            
                        }
                        // Stops at the first matching session. Otherwise both fields are cleared,
                        // so a non-matching session's setup is not kept.
                        if (IVI_DriverSession_Name == instumentAddress)
                            break;
                        else
                        {
                            IVI_DriverSession_Name = "";
                            IVI_DriverSession_DriverSetup = "";
                        }

                    }
                        // Only the first DriverSessions element is ever searched.
                        break;

                }

            }
            catch (Exception ex)
            {
                  // Every failure here is ignored, with the fields left as they were cleared
                  // above.
                  return ;
            }
        }
        /// <summary>
        /// Initializes the already-created driver with a fixed option string; the two true
        /// arguments are the IVI ID-query and reset flags. It reports driver errors as warnings,
        /// updates the hardware resource and probes for a reference module.
        /// </summary>
        private void ConnectM9391(string instrumentAddress)
        {
            // Only the empty string is rejected; Connect has already rejected null.
            if (instrumentAddress == string.Empty)
            {
                throw new Exception("Address can not be null");
            }
            //connect PXI VSA;
            string idQueryString = string.Format
                                   (
                                       "QueryInstrStatus=false,"                 //开启驱动查询，状态更新校正
                                       + " Simulate=false,"                     //模拟设置
                                       + "ShareReferenceVisaSession=1,"           //硬件参考
                                       + "DriverSetup= Model=,"                  //获取banking模块的驱动设置
                                       + " Trace=false"
                                   );


            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                agM9391.Initialize(instrumentAddress, true, true, idQueryString);

                if (agM9391.Initialized)
                {
                    // A non-zero error after a successful initialization is only logged as a
                    // warning; the connection stays in use.
                    agM9391.Utility.ErrorQuery(ref errorCode, ref errorMessage);
                    hardwareResource.UpdateConnection(agM9391);
                    if (errorCode != 0)
                    {
                        Log.WriteLine(TraceLevel.Warning, "Initilized successfully,but " + errorMessage);
                    }

                    // Reading Reference.Locked is used as a probe. If it throws, there is no
                    // reference module and the flag stays false.
                    try
                    {
                        hasReferenceModule = false;
                       bool refLocked= agM9391.Modules.Reference.Locked;
                        hasReferenceModule = true;
                    }
                    catch (Exception ex)
                    { 
                        Log.WriteLine(TraceLevel.Info,"No reference module included");
                    }

                   
                }
                else
                {
                    throw new Exception("Failed to initilize PXI VSA");
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown carrying only their message, and Connect then discards the
                // driver.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Restores driver defaults without an Apply in this method.
        /// </summary>
        public override void Reset()
        {
            agM9391.RestoreDefaultProperties(); 
        }

        /// <summary>
        /// Captures IQ data and returns its samples together with the measured average power and PAPR.
        /// </summary>
        /// <param name="sampleRate"></param>
        /// <param name="measureTime"></param>
        /// <returns>IQData,papr,average</returns>
        public dynamic MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            // A fixed 200 ms pause before reconfiguring the receiver.
            System.Threading.Thread.Sleep(200);
            dynamic result = new System.Dynamic.ExpandoObject();
            // Truncated to whole samples. For example, 50e6 × 0.002 gives 100000.
            int sampleLength = (int)(sampleRate * measureTime);
           

            agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeIQ;

            // Both starting values are overwritten by Limits.Power, and RF.Power is then set to
            // the highest allowed level for preamplifier off.
            double refRFPower = 30;
            double minRFpower = -100;

            agM9391.Modules.Downconverter.PreamplifierMode = AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff;
            agM9391.RF.Limits.Power(AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff, ref minRFpower, ref refRFPower);

            
            agM9391.RF.Power = refRFPower;
            double IFBW_min = 0;
            double IFBW_max = 0;
            agM9391.RF.Limits.IFBandwidth(ref IFBW_min, ref IFBW_max);
            // The widest IF bandwidth the hardware allows is used for the ranging capture.
            agM9391.RF.IFBandwidth = IFBW_max;

            agM9391.IQAcquisition.ChannelFilter.Shape = AgM9391ChannelFilterShapeEnum.AgM9391ChannelFilterShapeNone;
            // No channel filter shaping, with the bandwidth set to 1.25 times the sample rate.
            agM9391.IQAcquisition.ChannelFilter.Bandwidth = sampleRate * 1.25;
            SetTriggerProperty(sampleRate, measureTime);
            // Abort stops any acquisition still armed before the new settings are applied and a
            // fresh Arm is issued.
            agM9391.Abort();
            agM9391.Apply();

            //initialize measurment
            agM9391.Arm();


            // Call WaitForData to wait for the measurement(s) to complete
            if (!agM9391.WaitForData(TriggerTimeOut))
            {
                //The acquisition did not complete, so abort the acquisition
                throw new ApplicationException("Failed to wait for data.  No acquisition was made, please check whether trigger signal available at the M9214 trigger 1 port"); 
            }

            

            //allocate array for IQ data
            double[] iqData = new double[sampleLength * 2];
            // Set by ReadIQData; checked only after the power statistics are computed and logged.
            bool overloadOccured=false;
            
            //retrieve IQ data captured in acquistion
            agM9391.IQAcquisition.ReadIQData(0, AgM9391IQUnitsEnum.AgM9391IQUnitsVolts, 0, sampleLength, ref iqData, ref overloadOccured);

            

            //convert IQ data to complex data structure
            Complex[] complxData = new Complex[sampleLength];

            // Same interleaved I/Q layout as in Capture.
            for (int ix = 0; ix < sampleLength; ix++)
            {
                complxData[ix].Real = iqData[2 * ix];
                complxData[ix].Imaginary = iqData[2 * ix + 1];
            }

            //use original data or ref signal calculate papr
            StaticMethods.CalculatePAPR(complxData, out papr,out averagePower);
            // papr and averagePower are fields filled as out arguments by CalculatePAPR and copied
            // into the result.
            result.papr=papr;

            result.average = averagePower;

            Log.WriteLine(TraceLevel.Info, "Average power: " + result.average + " dBm");
            Log.WriteLine(TraceLevel.Info, "Papr: " + result.papr);

            // The power and PAPR are already logged when an overload is raised, but no result is
            // returned.
            if (overloadOccured)
            {
                throw new Exception("Overload when reading IQ data to do auto ranging");
            }
           
            // The result carries IQData, papr and average; AutoRange reads only the last two.
            result.IQData = complxData;
            
            return result;
        }

        /// <summary>
        /// papr and averagePower serve as out targets for CalculatePAPR; refPapr keeps the PAPR
        /// from the latest AutoRange. fftData is written by CalculateACP and read by
        /// calcPowerFromFftData.
        /// </summary>
        double papr = 0.0;
        private double averagePower = 0.0;
        private double refPapr = 0;
        double[] fftData;
        /// <summary>
        /// Puts the receiver into IQ mode with normal memory, the given sample rate and 64-bit
        /// samples. The sample count is rate × time, truncated. It sets an external trigger from
        /// triggerSource with abort on timeout. It does not Apply; callers apply before arming.
        /// </summary>
        private void SetTriggerProperty(double sampleRate, double measureTime)
        {
            //the acquisition module, and the sample lenght is required for evm capture
            int sampleLength = (int)(sampleRate * measureTime);
            agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeIQ;

            agM9391.MemoryMode = AgM9391MemoryModeEnum.AgM9391MemoryModeNormal;


            agM9391.IQAcquisition.SampleRate = sampleRate;
            agM9391.IQAcquisition.SampleSize = AgM9391SampleSizeEnum.AgM9391SampleSize64Bits;

            agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal;
            agM9391.Triggers.ExternalTrigger.Source = triggerSource;

            //This parameter sets the number of seconds that the VSA manager waits for a trigger to occur before timing out. 
            //If the OnExcpetion is true, the WaitForData has break set to true and no data have been collected, a COM exception will be thrown.
            agM9391.Triggers.AcquisitionTrigger.TimeoutMode = AgM9391TriggerTimeoutModeEnum.AgM9391TriggerTimeoutModeTimeoutAbort;
            agM9391.Triggers.AcquisitionTrigger.Timeout = TriggerTimeOut;

            // Trigger level 1 with a positive slope, unlike the 0.5 level CalculateACP uses.
            agM9391.Triggers.ExternalTrigger.Level = 1;
            agM9391.Triggers.ExternalTrigger.Slope = AgM9391TriggerSlopeEnum.AgM9391TriggerSlopePositive;
            agM9391.IQAcquisition.Samples = sampleLength;
        }

        /// <summary>
        /// Checks a waveform against three hardware limits in turn: power-acquisition bandwidth, IQ
        /// sample count for 64-bit samples, and sample rate. It throws on the first limit exceeded.
        /// Without a driver object, no check is made.
        /// </summary>
        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {
            //check support or not : prepare log infomation, screen out unsupported capabilities    
            double max = 0;
            double min = 0;
            int maxSample = 0;
            string options = this.hardwareResource.Options;
            string ifBwInstallOption = "";

            if (agM9391 != null)
            {
                //capture BW 
                agM9391.PowerAcquisition.Limits.Bandwidth(ref min, ref max);
                if (waveformProfile.WaveformBandwidth > max)
                {
                    // The install hint depends on the exact maximum. For example, a 40e6 limit
                    // with an 80e6 waveform yields the B10 or B16 hint.
                    if (max == 40e6 && waveformProfile.WaveformBandwidth <= 100e6)
                    {
                        ifBwInstallOption = "Need install option B10 or B16";
                    }
                    else if (max == 100e6 && waveformProfile.WaveformBandwidth <= 160e6)
                    {
                        ifBwInstallOption = "Need install option B16";
                    }
                    else if (max == 160e6)
                    {
                        ifBwInstallOption = "";
                    }

                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting IQ capture of signal with maxmial bandwidth: " + max / 1e6 + " MHz");
                    Log.WriteLine(TraceLevel.Info, ifBwInstallOption);

                    throw new Exception("The IF bandwidth of M9391 PXI VSA is not enough to capture the IQ data of defined waveform");
                }

                //capture length
                agM9391.IQAcquisition.Limits.Samples(AgM9391SampleSizeEnum.AgM9391SampleSize64Bits, ref maxSample);
                // The maximum is the IQ sample limit for 64-bit samples, the size
                // SetTriggerProperty uses.
                if (waveformProfile.SampleLength > maxSample)
                {
                    throw new Exception("IQ capture length has been beyond the M9393 PXI VSA capability: " + maxSample);
                }

                //sample rate
                agM9391.IQAcquisition.Limits.SampleRate(ref min, ref max);
                if (waveformProfile.SampleRate > max)
                {
                    if (max == 50e6 && waveformProfile.SampleRate <= 125e6)
                    {
                        ifBwInstallOption = "Need install option B10 or B16";
                    }
                    else if (max == 125e6 && waveformProfile.SampleRate <= 200e6)
                    {
                        ifBwInstallOption = "Need install option B16";
                    }
                    else if (max == 200e6)
                    {
                        ifBwInstallOption = "";
                    }
                    Log.WriteLine(TraceLevel.Info, "Sample rate of this M9391 PXI VSA is " + max / 1e6 + " MHz");
                    throw new Exception("Sample rate of this waveform has been beyond the caplibility of PXI VSA");
                }


            }

        }

        /// <summary>
        /// Returns how many adjacent channels per side fit in the spectrum span. It starts from
        /// (Count-1)/2 and recounts only when the total span exceeds the driver's maximum. The
        /// recount counts channels whose computed edge, the first adjacent key × i × 2 plus the
        /// last entry's bandwidth, is below the maximum span.
        /// </summary>
        public override int CheckAcpCapability(AcpParameter aCPParameter)
        {
            int maxAdjancentNumber = (aCPParameter.Offsets.Count - 1) / 2;
            double[] offsetLeftEdgeArray = new double[(aCPParameter.Offsets.Count - 1) / 2];
            KeyValuePair<double, double>[] offsetPairArray = aCPParameter.Offsets.ToArray<KeyValuePair<double, double>>();
            double channelRightEdge = offsetPairArray[(offsetPairArray.Length - 1) / 2].Value;
            double adjChannelLeftEdge = offsetPairArray[(offsetPairArray.Length - 1) / 2 + 1].Key;
            double adjChannelRightEdge = offsetPairArray[offsetPairArray.Length - 1].Value;
            //caclulate ifbw
            double totalSpan = Math.Abs(offsetPairArray[offsetPairArray.Length - 1].Key +
                                    offsetPairArray[offsetPairArray.Length - 1].Value / 2 -
                                    offsetPairArray[0].Key +
                                    offsetPairArray[0].Value / 2);

            double maxSpan = 0.0;
            double minSpan = 0.0;
            string options = this.hardwareResource.Options;
            string ifBwInstallOption = "";

            // Without a driver object, the full count is returned unchecked.
            if (agM9391 != null)
            {
                agM9391.SpectrumAcquisition.Limits.Span(ref minSpan, ref maxSpan);
                if (totalSpan > maxSpan)
                {
                    // Reset before the recount. For example, with a maximum span of 20e6, the
                    // first edge is 10e6 × 1 × 2 + 5e6 = 25e6, which does not fit, so 0 is
                    // returned.
                    maxAdjancentNumber = 0;
                    Log.WriteLine(TraceLevel.Info, "The maximial span which M9391 PXI VSA can support here is: " + maxSpan / 1e6 + " MHz");

                    if (maxSpan == 40e6 && totalSpan <= 100e6)
                    {
                        ifBwInstallOption = "Need install option B10 or B16";
                    }
                    else if (maxSpan == 100e6 && totalSpan <= 160e6)
                    {
                        ifBwInstallOption = "Need install option B16";
                    }
                    else if (maxSpan == 160e6)
                    {
                        ifBwInstallOption = "";
                    }

                    for (int i = 1; i <= (offsetPairArray.Length - 1) / 2; i++)
                    {
                        offsetLeftEdgeArray[i - 1] = adjChannelLeftEdge * i * 2 + adjChannelRightEdge;
                        if (maxSpan > offsetLeftEdgeArray[i - 1])
                            maxAdjancentNumber++;
                    }

                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting ACP measurement of total span: " + maxSpan / 1e6 + " MHz");
                    Log.WriteLine(TraceLevel.Info, ifBwInstallOption);

                    if (maxAdjancentNumber == 0)
                    {
                        Log.WriteLine(TraceLevel.Warning, "The span of M9391 PXI VSA is not enough for ACP measurement even with 1 adjancent channel, then ACP measurement is skipped here");
                    }
                    else
                    {
                        Log.WriteLine(TraceLevel.Warning, "Adjancent channels is too many to beyond the capability of PXI VSA,"
                                                            + "The count of adjancent channels is reduced to " + maxAdjancentNumber);
                    }
                }
            }



            return maxAdjancentNumber ;
        }
       #endregion 

        #endregion

        public int CaptureLength { get; set; }

        /// <summary>
        /// Returns this same instance, so a clone shares the driver session and all state.
        /// </summary>
        public override object Clone()
        {
            return this;
        }

        /// <summary>
        /// Only suppresses finalization; the driver session is not closed here, so Close must be
        /// called separately.
        /// </summary>
        public override void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
             
        }
    }
}
