/*
 * Drives a PXI vector signal analyzer through one of two IVI-COM drivers, M9391 or M9393, as an
 * Instrument and ISignalAnalyzer. Connect chooses the driver from the IVI configuration-store
 * session whose name matches the address, or tries M9391 and then M9393. After that at most one
 * driver field is non-null, and every member branches on it, M9391 first. A usual order is
 * Connect, InitializeRanges, then AutoRange, which measures IQ power and PAPR and sets the
 * reference level, then Capture, MeasureACP or CalculateACP. Acquisition mode, trigger and
 * reference level persist on the driver between calls.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.Composition;
using System.Dynamic;
using Agilent.AgM9391.Interop;
using Agilent.AgM9393.Interop;
using System.Diagnostics;
using SignalStudio.Models;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace SignalStudio.PxiInstruments
{
  /// <summary>
  /// Keysight PXI signal Analyzer Module (M9391A or M9393A)
  /// </summary>
  [Export(typeof(Instrument))]
  public class M939X : Instrument, ISignalAnalyzer
  {
    #region constants

    /// <summary>
    /// Milliseconds. The IQ capture paths use it both as the driver's acquisition-trigger timeout
    /// and as the WaitForData limit. The FFT path in CalculateACP uses its own 20000 ms.
    /// </summary>
    const int TriggerTimeOut = 10000;
    /// <summary>
    /// Holds the last error text and is what GetErrors returns. Connect helpers, MeasureACP,
    /// CalculateACP and the capability checks overwrite it before throwing, and the connect helpers
    /// clear it at their start.
    /// </summary>
    string error = "";
    /// <summary>
    /// Average power in dBm from the last AutoRange. It stays 30 until AutoRange runs. CalculateACP
    /// derives the M9393 ACP reference level from it.
    /// </summary>
    double refLevelForIQMeasure = 30;
    /// <summary>
    /// Recomputed on every CalculateACP call as refLevelForIQMeasure plus REF_POWER_BUFFER. Only
    /// the M9393 branch writes it to RF.Power.
    /// </summary>
    double refLevelForACPMeasure = 30;
    #endregion

    #region private instrument settings

    /// <summary>
    /// Limit holders that InitializeRanges fills from the ranges the driver reports. They live on
    /// this class rather than on the SignalAnalyzerModel passed to InitializeRanges.
    /// </summary>
    private DoubleSetting IQAcquisition_Limits_OffsetFrequency = new DoubleSetting("IQAcquisition.Limits.OffsetFrequency");
    private DoubleSetting IQAcquisitionLimits_Samples = new DoubleSetting("IQAcquisitionLimits.Samples");
    private DoubleSetting RFLimits_IFBandwidth = new DoubleSetting("RFLimits.IFBandwidth");
    private DoubleSetting RFLimits_Power = new DoubleSetting("RFLimits.Power");
    private DoubleSetting PowerAcquisitionLimits_BandWidth = new DoubleSetting("PowerAcquisitionLimits.Bandwidth");
    private DoubleSetting PowerAcquisitionLimits_OffsetFrequency = new DoubleSetting("PowerAcquisitionLimits.OffsetFrequency ");
    private DoubleSetting PowerAcquisitionLimits_Duration = new DoubleSetting("PowerAcquisitionLimits.Duration");

    /// <summary>
    /// Name and DriverSetup of the configuration-store session whose Name equals the instrument
    /// address. CheckModuleCombination leaves either both filled or both empty. Connect and Couple
    /// read DriverSetup to decide which module and which reference options apply.
    /// </summary>
    string IVI_DriverSession_Name = "";
    string IVI_DriverSession_DriverSetup = "";

    #endregion

    #region PXI DriverInstance

    /// <summary>
    /// After Connect at most one of these drivers is non-null. Members test agM9391 first, so its
    /// branch would win if both were ever set.
    /// </summary>
    private Agilent.AgM9391.Interop.AgM9391 agM9391;
    private Agilent.AgM9393.Interop.AgM9393 agM9393;
    /// <summary>
    /// Set while connecting by reading Modules.Reference.Locked. If the read succeeds it becomes
    /// true; if the read throws it stays false. Couple uses it to decide whether the
    /// external-reference settings are shown.
    /// </summary>
    private bool hasReferenceModule = false;
    /// <summary>
    /// PAPR from the last AutoRange. AdjustRange passes it to RF.PeakToAverage.
    /// </summary>
    private double refPapr;
    /// <summary>
    /// Margin in dB added to a measured average power before it becomes RF.Power, in AdjustRange
    /// and CalculateACP. As an int field it starts at 0.
    /// </summary>
    private int REF_POWER_BUFFER;
    /// <summary>
    /// Linear FFT magnitudes from the last CalculateACP acquisition. calcPowerFromFftData reads
    /// this field rather than a parameter, so it must be filled before the per-bin sums and
    /// converted to dB only after them.
    /// </summary>
    private double[] fftData;
    /// <summary>
    /// Outputs of StaticMethods.CalculatePAPR from the last IQ power measurement. The M9393 path
    /// updates averagePower but returns its PAPR through a local instead of papr.
    /// </summary>
    private double averagePower;
    private double papr;

        /// <summary>
        /// Connection record. UpdateConnection is called on it after each successful driver
        /// initialization, and its Options string appears in the capability-check log messages.
        /// </summary>
        protected PxiHardwareResource hardwareResource = new PxiHardwareResource();

        /// <summary>
        /// Reports whether either driver object exists, whether or not it is initialized. Public
        /// entry points call it to return early or throw before any driver access.
        /// </summary>
        private bool CheckPXIInstance()
        {
            if(agM9391 == null && agM9393 == null)
            {
                return false;
            }
            return true;
        }


        #region Instrument abstract methods

        /// <summary>
        /// Gets or sets the resource used by the instrument
        /// </summary>
        public override HardwareResource HardwareResource
        {
            get { return hardwareResource; }
            // Because of the as cast, assigning any resource that is not a PxiHardwareResource
            // leaves the field null.
            set { hardwareResource = value as PxiHardwareResource; }
        }

        public override void Connect(string instrumentAddress)
        {
            try
            {
                // Clearing both references first keeps the one-driver rule when Connect runs
                // again. CheckModuleCombination then reloads the IVI session fields for this
                // address.
                agM9391 = null; agM9393 = null;
                // first thing is check in IVI configuration store if has the relationship between PXI address and its driver session
                //if so, specifies the initialized in the connection stage and connect the module

                CheckModuleCombination(instrumentAddress);

                // should contains M9391 or M9393 only, M9300/M9391(5) or M9391/M9350 or other combination is not needed here

                if (IVI_DriverSession_DriverSetup != "")
                {
                    // A matching configuration-store session must mention the M9214 digitizer in
                    // its DriverSetup. If it also mentions M9350, the M9391 driver is used;
                    // otherwise the M9393 driver is used. For example, a setup naming M9214 and
                    // M9350 selects M9391, and one naming only M9214 selects M9393.
                    if (!IVI_DriverSession_DriverSetup.Contains("M9214"))
                    {
                        // driver session drvier setup should include "model = M992*" only
                        error = "M9214A digitizer is not found for signal analyzer, please check the hardware.";
                        throw new Exception(error);
                    }
                    else
                    {
                        // M9350 is installed, use M9391 for signal analzyer
                     
                        if (IVI_DriverSession_DriverSetup.Contains("M9350"))
                        {
                            agM9391 = new Agilent.AgM9391.Interop.AgM9391();
                            ConnectM9391(instrumentAddress);
                        }
                        else
                        {
                            agM9393 = new Agilent.AgM9393.Interop.AgM9393();
                            ConnectM9393(instrumentAddress);
                        }
                    }
                }
                else

                {
                    // verify PXI VSA in ATF instrument resources

                    if (instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") && instrumentAddress.Contains("INSTR"))
                    {
                        // With no matching session, the address must look like a VISA PXI
                        // resource, containing "PXI", "::" and "INSTR". The M9391 driver is then
                        // tried first, and M9393 only when the M9391 initialization throws.
                        try
                        {
                            //connect the M9391 first

                            agM9391 = new Agilent.AgM9391.Interop.AgM9391();

                            ConnectM9391(instrumentAddress);
                        }
                        catch (Exception)
                        {
                            // Reset so that a failed M9391 attempt does not leave behind a driver
                            // object that later members would test first.
                            agM9391 = null;
                            // while connection to M9391 is failed, try connecting M9393 again

                            try
                            {
                                agM9393 = new Agilent.AgM9393.Interop.AgM9393();

                                ConnectM9393(instrumentAddress);
                            }
                            catch
                            {
                                // If both attempts fail, both fields end null, so IsConnected
                                // reports false and the other members throw or return early.
                                agM9393 = null;

                                throw new Exception("Failed to connect the PXI VSA.");
                            }

                        }

                    }
                    else
                    {
                        throw new Exception("Invalid PXI resource.");
                    }
                }
                
            }
            catch (Exception e)
            {
                // Every failure leaves as a plain Exception carrying only the original message,
                // including a missing or unreadable configuration-store file. The inner exception,
                // its type and its stack are not kept.
                throw new Exception(e.Message);
            }

            // Reached only after one driver has initialized without throwing.
            Log.WriteLine(TraceLevel.Info, "PXI VSA is connected.");

        }

        ///<summary>
        /// cheack reference status if needed
        ///</summary>

        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {

             // Writes the enable flag and the frequency, applies them, then polls until the
             // reference reports locked. It throws if no driver exists, if the driver is not
             // initialized, or if lock is not reached within the polling window of about half a
             // second.
             if(agM9391 != null)
             {
                    if (agM9391.Initialized)
                    {
                        agM9391.Modules.Reference.ExternalReferenceEnabled = externelReferenceEnabled;

                        agM9391.Modules.Reference.ExternalReferenceFrequency = externelRerenceSignalFrequency;

                        agM9391.Apply();

                        checkReferenceLockStatusM9391();
                    }
                    else

                    {
                        throw new Exception("Pxi Vsa not initilized");

                    }
             }
             else if (agM9393 != null)
             {
                 if (agM9393.Initialized)
                 {
                     agM9393.Modules.Reference.ExternalReferenceEnabled = externelReferenceEnabled;



                     agM9393.Modules.Reference.ExternalReferenceFrequency = externelRerenceSignalFrequency;


                     agM9393.Apply();

                     // M9393 only: after Apply, the backplane reference is enabled and the
                     // synchronization clocks are initialized. This happens before lock polling,
                     // so the poll observes the final reference routing.
                     agM9393.Modules.Reference.BackPlaneReferenceEnabled = true;

                     agM9393.MultiChannelSync.InitializeSynchronizationClocks();

                     checkReferenceLockStatusM9393();

                 }
                 else

                 {
                     throw new Exception("Pxi Vsa not initilized");

                 }
             }
             else
             {
                 throw new Exception("no available Pxi Vsa, please check");
             }

        }

        /// <summary>
        /// Polls Reference.Locked every 100 ms, at most five times, so it waits about 500 ms at
        /// most. As a do-while loop it always sleeps at least once. A final read decides the
        /// outcome: still unlocked throws, locked is logged.
        /// </summary>
        private void checkReferenceLockStatusM9391()
        {
            int timeout = 5;

            do
            {

                System.Threading.Thread.Sleep(100);

                timeout--;

            } while (!agM9391.Modules.Reference.Locked && timeout > 0);

            if (!agM9391.Modules.Reference.Locked)
            {
                throw new Exception("failed to lock reference signal");
            }
            else
            {
                Log.WriteLine("reference locked successfully");
            }
        }

        /// <summary>
        /// Same polling as the M9391 version: up to five 100 ms sleeps, then a final Locked read
        /// that throws when the M9393 reference is still unlocked.
        /// </summary>
        private void checkReferenceLockStatusM9393()
        {
            int timeout = 5;

            do
            {

                System.Threading.Thread.Sleep(100);

                timeout--;

            } while (!agM9393.Modules.Reference.Locked && timeout > 0);

            if (!agM9393.Modules.Reference.Locked)
            {
                throw new Exception("failed to lock reference signal");
            }
            else
            {
                Log.WriteLine("reference locked successfully");
            }
        }

        public bool ExternalReferenceEnabled {


            // Reads come straight from the initialized driver's reference module. With no driver,
            // or an uninitialized one, the getter throws instead of returning a default.
            get
            {
                if(agM9391 != null)
                {

                   if (agM9391.Initialized)
                    {
                        return agM9391.Modules.Reference.ExternalReferenceEnabled;
                    }
                   else
                    {
                        throw new Exception("M9391 not initialized, please check");
                    }
                
                }
                else if (agM9393 != null)
                {

                    if (agM9393.Initialized)
                    {
                        return agM9393.Modules.Reference.ExternalReferenceEnabled;
                    }
                    else
                    {
                        throw new Exception("M9391 not initialized, please check");
                    }

                }
                else
                {
                    throw new Exception("no available signal analyzer, please check");
                }
            
            }
            // Each write is applied at once and then waits for lock. Turning the external
            // reference off therefore also requires the reference to report locked within the
            // polling window.
            set
            {
                if (agM9391 != null)
                {
                    if (agM9391.Initialized)
                    {
                        agM9391.Modules.Reference.ExternalReferenceEnabled = value;

                        agM9391.Apply();

                        checkReferenceLockStatusM9391();
                    }
                    else
                    {
                        throw new Exception("M9391 not initialized, please check");
                    }

                }
                else if (agM9393 != null)
                {

                    if (agM9393.Initialized)
                    {
                        agM9393.Modules.Reference.ExternalReferenceEnabled = value;


                        agM9393.Apply();

                        checkReferenceLockStatusM9393();
                    }
                    else
                    {
                        throw new Exception("M9393 not initialized, please check");
                    }

                }
                else
                {
                    throw new Exception("no available Pxi Vsa, please check");
                }
            }
        }

        /// <summary>
        /// check external reference signal status
        /// </summary>

        public double ExternalReferenceFrequency
        {


            // The getter passes through the driver's stored value, which may differ from a
            // frequency the hardware actually locked to if the last lock check failed.
            get
            {
                if (agM9391 != null)
                {

                    if (agM9391.Initialized)
                    {
                        return agM9391.Modules.Reference.ExternalReferenceFrequency;
                    }
                    else
                    {
                        throw new Exception("M9391 not initialized, please check");
                    }

                }
                else if (agM9393 != null)
                {

                    if (agM9393.Initialized)
                    {
                        return agM9393.Modules.Reference.ExternalReferenceFrequency;
                    }
                    else
                    {
                        throw new Exception("M9393 not initialized, please check");
                    }

                }
                else
                {
                    throw new Exception("no available Pxi Vsa, please check");
                }

            }
            set
            {

                // Each write applies immediately and then runs the lock poll. A frequency the
                // reference cannot lock to throws after about half a second, with the new value
                // already applied.
                if (agM9391 != null)
                {

                    if (agM9391.Initialized)
                    {
                        agM9391.Modules.Reference.ExternalReferenceFrequency = value;

                        agM9391.Apply();

                        checkReferenceLockStatusM9391();


                    }
                    else
                    {
                        throw new Exception("M9391 not initialized, please check");
                    }

                }
                else if (agM9393 != null)
                {

                    if (agM9393.Initialized)
                    {
                        agM9393.Modules.Reference.ExternalReferenceFrequency = value;

                        // The M9393 path applies the reference module on its own before the
                        // driver-wide Apply. The M9391 path uses the driver-wide Apply only.
                        agM9393.Modules.Reference.Apply();

                        agM9393.Apply();

                        checkReferenceLockStatusM9393();

                    }
                    else
                    {
                        throw new Exception("M9393 not initialized, please check");
                    }

                }
                else
                {
                    throw new Exception("no available Pxi Vsa, please check");
                }
            }
        }

        public double Frequency
        {
            // The getter reads RF.Frequency without checking Initialized, unlike the reference
            // properties.
            get {

                if (agM9391 != null)
                {
                    return agM9391.RF.Frequency;
                   
                }
                else if (agM9393 != null)
                {
                    return agM9393.RF.Frequency;
                    
                }
                else
                {
                    throw new Exception("no available signal analyzer, please check");
                }
           
            }
            // The setter applies immediately. It does nothing when the driver exists but is not
            // initialized, and throws only when no driver exists at all.
            set {

                if (agM9391 != null)
                {
                    if (agM9391.Initialized)
                    {
                        agM9391.RF.Frequency = value;

                        agM9391.Apply();
                    }
                }
                else if(agM9393 != null)
                {
                    if (agM9393.Initialized)
                    {
                        agM9393.RF.Frequency = value;

                        agM9393.Apply();
                    }
                }
                else
                {
                    throw new Exception("no available signal analyzer, please check");
                }
            }

        }
        #endregion

        #region  PXI

       /// <summary>
       /// measure peak power and average powers of baseband IQ waveform
       /// </summary>
       /// <param name="sampleRate"> sampling frequency of IQ waveform</param>
       /// <param name="measureTime"> capturing time period of the opertion</param>
       /// <returns></returns>
        public dynamic MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            // Returns null when no driver exists. When a driver exists but is not initialized, the
            // empty ExpandoObject created below comes back with no papr or average members.
            if (!CheckPXIInstance())
            {
                return null;
            }

            // Replaced by the module-specific result. That result carries papr and average, plus
            // IQData on the M9391 path.
            dynamic measureResult = new ExpandoObject();

            if(agM9391 != null)
            {
                if (agM9391.Initialized)
                {
                    measureResult = MeasureIQWaveformPowerM9391(sampleRate, measureTime);
                }

            }
            else if(agM9393 != null)
            {
                if (agM9393.Initialized)
                {
                    measureResult = MeasureIQWaveformPowerM9393(sampleRate, measureTime);
                }
            }
            else
            {
                throw new Exception("no available signal analyzer");
            }


            return measureResult;
        }

        /// <summary>
        /// measure ACP power bins specified in offsets dictionary
        /// </summary>
        /// <param name="offsets"> key specfies bin center frequency, value specifies the bin span</param>
        /// <returns></returns>

            public Dictionary<double, double> MeasureACP(Dictionary<double, double> offsets)
            {
                // key: offseta frequency in Hz
                // value: measure result in dBm

                Dictionary<double, double> measureResult = new Dictionary<double, double>();

                // Measures each bin with the analyzer's power acquisition, one Apply, Arm and
                // ReadPower per bin. Results are keyed by offset in Hz with values in dBm, and the
                // carrier is stored under key 0.
                if(!CheckPXIInstance())
                {
                    error = "PXI VSA has not been connected";
                    throw new Exception(error);
                }

                // At least three bins are needed: lower offsets, a carrier and upper offsets. The
                // bins are taken in dictionary enumeration order and treated as running from
                // lowest to highest offset, with the carrier at index (Count - 1) / 2.
                if(offsets.Count < 3)
                {
                    error = "ACP setting at least has one 1 offset";
                    throw new Exception(error);
                }


                // The range on the next line is the last bin's key plus half its width, minus the
                // first key, plus half the first width. For bins at -10, 0 and +10 MHz, each 4 MHz
                // wide, that is 10 + 2 + 10 + 2 = 24 MHz, which becomes the IF bandwidth.
                KeyValuePair<double, double>[] binArray = offsets.ToArray();


                // calculate offset frequency range

                var range = Math.Abs(binArray[binArray.Length -1].Key + binArray[binArray.Length - 1].Value / 2 - binArray[0].Key + binArray[0].Value / 2);

                // Both values are reused by every ReadPower below, which overwrites them through
                // ref.
                double power = 0;

                bool isOverload = false;


                // The M9391 branch runs only when that driver is initialized. If neither driver is
                // initialized, no measurement happens and an empty dictionary is returned.
                if(agM9391 != null && agM9391.Initialized)
                {

                        agM9391.RF.IFBandwidth = range;

                        agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModePower;

                        //negative adjacent channels

                        for (int i = 0; i < (offsets.Count - 1)/2; i++)
                        {

                            // With Count 5 this loop covers indices 0 and 1, the carrier is index
                            // 2, and the upper loop covers 3 and 4. With Count 4 it covers index
                            // 0, the carrier is index 1, and the upper loop covers 2 and 3.
                            agM9391.PowerAcquisition.OffsetFrequency = binArray[i].Key;

                            agM9391.PowerAcquisition.Bandwidth = binArray[i].Value;

                            // Apply and then Arm are repeated for every bin, so each ReadPower
                            // comes from a fresh acquisition using that bin's offset and
                            // bandwidth.
                            agM9391.Apply();
                            agM9391.Arm();

                            agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref power, ref isOverload);
                            // An overload on any bin aborts the whole measurement. Powers already
                            // read for earlier bins are dropped with the local dictionary.
                            if (isOverload == true)
                            {

                                throw new Exception(@"PXI VSA is overloaded when testing the power of offset frequency " + binArray[i].Key.ToString() + " measured power is: " + power.ToString());
                            }

                            measureResult.Add(binArray[i].Key, power);
                        }


                        // The carrier is measured at zero offset using the middle bin's bandwidth.
                        // Its key is ignored except in the overload message.
                        agM9391.PowerAcquisition.OffsetFrequency = 0;


                        agM9391.PowerAcquisition.Bandwidth = binArray[(offsets.Count - 1) / 2].Value;

                        agM9391.Apply();
                        agM9391.Arm();

                        agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref power, ref isOverload);
                        if (isOverload == true)
                        {

                            throw new Exception("PXI VSA is overloaded when testing the carrier power " + binArray[(offsets.Count - 1) / 2].Key.ToString() + " measured power is: " + power.ToString());
                        }
                        // Dictionary.Add throws ArgumentException if a key repeats. An outer bin
                        // whose key is 0 therefore collides with the carrier entry when the upper
                        // loop adds it.
                        measureResult.Add(0, power);

                        //positive adjacent channels

                        for (int i = (offsets.Count - 1) / 2 + 1; i < offsets.Count; i++)
                        {

                            agM9391.PowerAcquisition.OffsetFrequency = binArray[i].Key;

                            agM9391.PowerAcquisition.Bandwidth = binArray[i].Value;

                            agM9391.Apply();
                            agM9391.Arm();

                            agM9391.PowerAcquisition.ReadPower(0, AgM9391PowerUnitsEnum.AgM9391PowerUnitsdBm, ref power, ref isOverload);

                            if (isOverload == true)
                            {

                                throw new Exception("PXI VSA is overloaded when testing the power of offset frequency " + binArray[i].Key.ToString() + " measured power is: " + power.ToString());
                            }

                            measureResult.Add(binArray[i].Key, power);
                        }

                }
                   
                    
                else if(agM9393 != null && agM9393.Initialized)
                {

                        // The M9393 branch repeats the M9391 sequence step for step: IF bandwidth,
                        // power mode, lower bins, carrier at zero offset, then upper bins.
                        agM9393.RF.IFBandwidth = range;

                        agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModePower;

                        //negative adjacent channels

                        for (int i = 0; i < (offsets.Count - 1) / 2; i++)
                        {

                            agM9393.PowerAcquisition.OffsetFrequency = binArray[i].Key;

                            agM9393.PowerAcquisition.Bandwidth = binArray[i].Value;

                            agM9393.Apply();
                            agM9393.Arm();

                            agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref power, ref isOverload);
                            if (isOverload == true)
                            {

                                throw new Exception(@"PXI VSA is overloaded when testing the power of offset frequency " + binArray[i].Key.ToString() + " measured power is: " + power.ToString());
                            }

                            measureResult.Add(binArray[i].Key, power);
                        }


                        agM9393.PowerAcquisition.OffsetFrequency = 0;


                        agM9393.PowerAcquisition.Bandwidth = binArray[(offsets.Count - 1) / 2].Value;

                        agM9393.Apply();
                        agM9393.Arm();

                        agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref power, ref isOverload);
                        if (isOverload == true)
                        {

                            throw new Exception("PXI VSA is overloaded when testing the carrier power " + binArray[(offsets.Count - 1) / 2].Key.ToString() + " measured power is: " + power.ToString());
                        }
                        measureResult.Add(0, power);

                        //positive adjacent channels

                        for (int i = (offsets.Count - 1) / 2 + 1; i < offsets.Count; i++)
                        {

                            agM9393.PowerAcquisition.OffsetFrequency = binArray[i].Key;

                            agM9393.PowerAcquisition.Bandwidth = binArray[i].Value;

                            agM9393.Apply();
                            agM9393.Arm();

                            agM9393.PowerAcquisition.ReadPower(0, AgM9393PowerUnitsEnum.AgM9393PowerUnitsdBm, ref power, ref isOverload);

                            if (isOverload == true)
                            {

                                throw new Exception("PXI VSA is overloaded when testing the power of offset frequency " + binArray[i].Key.ToString() + " measured power is: " + power.ToString());
                            }

                            measureResult.Add(binArray[i].Key, power);
                        }

                }
             

                // The result has one entry per input bin, or none when no driver was initialized.
                // Outer bins keep their own offsets as keys.
                return measureResult;

            }

        /// <summary>
        /// calcaulate ACP through reading FFT fomurated IQ waveform
        /// </summary>
        /// <param name="offsets"> key specfies bin center frequency, value specifies the bin span</param>
        /// <param name="span"> measure span of FFT</param>
        /// <param name="rbw"> resolution bandwidth of FFT</param>
        /// <param name="sweepTime"> period of performcing an FFT</param>
        /// <param name="refPower"> reference power of spectrum measurement</param>
        /// <param name="Result"> key specfies bin center frequency, value specifies the bin power</param>
        /// <param name="traceData"> amplitude of FFT-viewd spectrum</param>
        void ISignalAnalyzer.CalculateACP(Dictionary<double, double> offsets, ref double span, ref double rbw, ref double sweepTime, ref double refPower,
                                                        ref Dictionary<double, double> Result, ref double[] traceData)
        {
           // Takes one externally triggered, averaged 512-point FFT over the whole offset range,
           // integrates each bin from it with root-raised-cosine weights, and returns the bin
           // powers with the dB trace. It also returns the span, bin spacing and reference level
           // used.
           Dictionary<double, double> measureResult = new Dictionary<double, double>();

            if (!CheckPXIInstance())
            {
                error = "PXI VSA has not been connected";
                throw new Exception(error);
            }

            // The same three-bin minimum and ordering rule as MeasureACP apply. The span below
            // uses the same edge formula.
            if (offsets.Count < 3)
            {
                error = "ACP setting at least has one 1 offset";
                throw new Exception(error);
            }

            KeyValuePair<double, double>[] binArray = offsets.ToArray();


            // calculate offset frequency range

            var range = Math.Abs(binArray[binArray.Length - 1].Key + binArray[binArray.Length - 1].Value / 2 - binArray[0].Key + binArray[0].Value / 2);

            // Stays null unless an initialized driver produces a trace.
            double[] Trace = null;

            bool isOverload = false;

            // The filter shape is passed on as an int. filtAlpha is the roll-off used for the RRC
            // weights, and filtBw is recomputed for every bin inside the loops.
            AgM9391ChannelFilterShapeEnum filtType = AgM9391ChannelFilterShapeEnum.AgM9391ChannelFilterShapeRectangular;

            AgM9393ChannelFilterShapeEnum filtType9393 = AgM9393ChannelFilterShapeEnum.AgM9393ChannelFilterShapeRectangular;

            double filtAlpha = 0.03;

            double filtBw = 5000000;

            // For example, if AutoRange measured -10 dBm and the buffer is 0, the M9393 reference
            // level becomes -10 dBm. Without a prior AutoRange it is 30 plus the buffer.
            refLevelForACPMeasure = refLevelForIQMeasure + REF_POWER_BUFFER;



            if (agM9391 != null)
            {
                if (agM9391.Initialized)
                {
                    // The M9391 branch does not set RF.Power here, so its reference level is
                    // whatever AdjustRange last applied.
                    agM9391.RF.Conversion = AgM9391ConversionEnum.AgM9391ConversionAuto;

                    var isthisusefull = agM9391.RF.Frequency;

                    agM9391.RF.IFBandwidth = range;

                    agM9391.MemoryMode = AgM9391MemoryModeEnum.AgM9391MemoryModeLargeAcquisition;

                    agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeFFT;

                    // A 512-point Hann FFT averaged 10 times over the full range. Bins are range /
                    // 512 apart, for example 46875 Hz for a 24 MHz range. calcPowerFromFftData
                    // assumes this 512 length.
                    agM9391.FFTAcquisition.Length = AgM9391FFTAcquisitionLengthEnum.AgM9391FFTAcquisitionLength_512;

                    agM9391.FFTAcquisition.WindowShape = AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeHann;

                    agM9391.FFTAcquisition.AveragingCount = 10;

                    agM9391.FFTAcquisition.Configure(agM9391.FFTAcquisition.Length, range, 10, agM9391.FFTAcquisition.WindowShape, 0.0);

                    // Acquisition waits for a rising edge through 0.5 V on front-panel trigger 1
                    // with 50 Ohm termination and aborts after 20000 ms. WaitForData allows 5000
                    // ms more, 25000 ms in all.
                    agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal;

                    agM9391.Triggers.AcquisitionTrigger.TimeoutMode = AgM9391TriggerTimeoutModeEnum.AgM9391TriggerTimeoutModeTimeoutAbort;

                    agM9391.Triggers.AcquisitionTrigger.Timeout = 20000;

                    agM9391.Triggers.ExternalTrigger.Source = AgM9391TriggerEnum.AgM9391TriggerFrontPanelTrigger1;

                    agM9391.Triggers.ExternalTrigger.Level = 0.5;

                    agM9391.Triggers.ExternalTrigger.Slope = AgM9391TriggerSlopeEnum.AgM9391TriggerSlopePositive;

                    agM9391.Triggers.ExternalTrigger.Termination = AgM9391TriggerTerminationEnum.AgM9391TriggerTermination50Ohm;

                    agM9391.Apply();

                    agM9391.Arm();

                    isOverload = false;

                    if (!agM9391.WaitForData(agM9391.Triggers.AcquisitionTrigger.Timeout + 5000))
                    {
                        throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
                    }

                    // get the actual number of FFT points returned by the GetFFTDataLength
                    fftData = new double[agM9391.FFTAcquisition.Samples];

                    // The buffer is sized from FFTAcquisition.Samples and filled with linear
                    // magnitudes. An overload is logged twice and then thrown.
                    agM9391.FFTAcquisition.ReadMagnitudeData(0, ref fftData, ref isOverload);

                    if (isOverload)
                    {
                        Log.WriteLine(TraceLevel.Error, "The FFT Acquisition returned an overloaded condition from the receiver.");
                        Log.WriteLine(TraceLevel.Error, "Reduce the power of the input signal, or increase expected power in the RF.Power property.");

                        throw new Exception("The FFT Acquisition returned an overloaded condition from the receiver");
                    }


                    // calcaulate ACP from FFT data
                    foreach (var bin in offsets)
                    {
                        // Dividing by 1.1 here is undone inside calcPowerFromFftData for the index
                        // window, while the reduced value sets the RRC width. For a 4 MHz bin,
                        // filtBw is about 3.636 MHz. Weights are full to about 1.764 MHz from the
                        // bin center and zero beyond about 1.873 MHz.
                        filtBw = bin.Value / 1.1;
                        var power = calcPowerFromFftData(bin.Key, filtBw, (int)filtType, filtAlpha, agM9391.RF.Frequency, range);
                        measureResult.Add(bin.Key, power);
                    }

                    // Conversion to dB happens only after every bin sum, because
                    // calcPowerFromFftData reads linear values from this same fftData field. The
                    // returned trace is that array itself.
                    TodBm(ref fftData);
                    Trace = fftData;
                    span = range;
                    // Resolution bandwidth is the span divided by the FFT length, for example 24
                    // MHz / 512 = 46875 Hz.
                    rbw = span / (int)agM9391.FFTAcquisition.Length;
                    refPower = agM9391.RF.Power;
                }
                

            }


            else if (agM9393 != null)
            {
                if (agM9393.Initialized)
                {

                    // Unlike the M9391 branch, the M9393 branch first sets the reference level
                    // from the last AutoRange result plus the buffer.
                    agM9393.RF.Power = refLevelForACPMeasure;

                    agM9393.RF.Conversion = AgM9393ConversionEnum.AgM9393ConversionAuto;

                    var isthisusefull = agM9393.RF.Frequency;

                    agM9393.RF.IFBandwidth = range;

                    agM9393.MemoryMode = AgM9393MemoryModeEnum.AgM9393MemoryModeLargeAcquisition;

                    agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeFFT;

                    agM9393.FFTAcquisition.Length = AgM9393FFTAcquisitionLengthEnum.AgM9393FFTAcquisitionLength_512;

                    agM9393.FFTAcquisition.WindowShape = AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeHann;

                    agM9393.FFTAcquisition.AveragingCount = 10;

                    agM9393.FFTAcquisition.Configure(agM9393.FFTAcquisition.Length, range, 10, agM9393.FFTAcquisition.WindowShape, 0.0);

                    agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal;

                    agM9393.Triggers.AcquisitionTrigger.TimeoutMode = AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeTimeoutAbort;

                    agM9393.Triggers.AcquisitionTrigger.Timeout = 20000;

                    agM9393.Triggers.ExternalTrigger.Source = AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1;

                    agM9393.Triggers.ExternalTrigger.Level = 0.5;

                    agM9393.Triggers.ExternalTrigger.Slope = AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive;

                    agM9393.Triggers.ExternalTrigger.Termination = AgM9393TriggerTerminationEnum.AgM9393TriggerTermination50Ohm;

                    agM9393.Apply();

                    agM9393.Arm();

                    isOverload = false;

                    if (!agM9393.WaitForData(agM9393.Triggers.AcquisitionTrigger.Timeout + 5000))
                    {
                        throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
                    }

                    // get the actual number of FFT points returned by the GetFFTDataLength
                    fftData = new double[agM9393.FFTAcquisition.Samples];

                    agM9393.FFTAcquisition.ReadMagnitudeData(0, ref fftData, ref isOverload);

                    if (isOverload)
                    {
                        Log.WriteLine(TraceLevel.Error, "The FFT Acquisition returned an overloaded condition from the receiver.");
                        Log.WriteLine(TraceLevel.Error, "Reduce the power of the input signal, or increase expected power in the RF.Power property.");

                        throw new Exception("The FFT Acquisition returned an overloaded condition from the receiver");
                    }


                    // calcaulate ACP from FFT data
                    foreach (var bin in offsets)
                    {
                        filtBw = bin.Value / 1.1;
                        var power = calcPowerFromFftData(bin.Key, filtBw, (int)filtType9393, filtAlpha, agM9393.RF.Frequency, range);
                        measureResult.Add(bin.Key, power);
                    }

                    TodBm(ref fftData);
                    Trace = fftData;
                    span = range;
                    rbw = span / (int)agM9393.FFTAcquisition.Length;
                    refPower = agM9393.RF.Power;
                }
                
            }

            else
            {
                throw new Exception("no available signal analyzer, please check");
            }

            // Both outputs are assigned here. When the selected driver is not initialized,
            // traceData becomes null and Result empty, while span, rbw and refPower keep the
            // caller's values.
            traceData = Trace;
            Result = measureResult;
            
        }

        /// <summary>
        /// calculate Power from FFT-formatted Data
        /// </summary>
        /// <param name="fOffset"> Bin offset frequency</param>
        /// <param name="filtBw"> Bin Span</param>
        /// <param name="filtType"> Defines shape of filter as given by AgM9391AcpShapeEnum enum (0=RrcShape, 1=RectangularShape, 2=GaussianShape)</param>
        /// <param name="filtAlpha"> Defines shape of filter. A floating point value from 0.0-1.0</param>
        /// <param name="acprSpan"> Spectrum Span of FFT</param>
        /// <returns>measured power integrated from FFT-formatted data</returns>         
        private double calcPowerFromFftData(double fOffset, double filtBw, int filtType, double filtAlpha, double frequency, double acprSpan)
        {
            // Integrates the linear fftData over one bin. It assumes 512 points centered on the RF
            // frequency and spanning acprSpan. Each point is weighted by the squared RRC response
            // about the bin center, and the sum is returned in dB with the window's power factor
            // removed.
            AgM9393FFTAcquisitionLengthEnum length = AgM9393FFTAcquisitionLengthEnum.AgM9393FFTAcquisitionLength_512;

            double returnValue = 0;

            double freqStart = 0;
            double freqDelta = 0;
            int freqLength = 0;

            double freq = frequency;

            // freqStart is the frequency of point 0, which is the center minus half the span. For
            // a 24 MHz span the spacing is 46875 Hz and point 0 lies 12 MHz below the center.
            freqLength = (int)length;
            freqDelta = (acprSpan / (int)length);
            freqStart = freq - (freqLength / 2) * freqDelta;

            double bw = filtBw * 1.1;
            double FreqStart = freq + fOffset - (bw / 2.0);

            // For a bin at +10 MHz, 4 MHz wide, in a 24 MHz span: the bin's low edge sits 20 MHz
            // above point 0. 20e6 / 46875 = 426.7 floors to 426, and (20e6 + 4e6) / 46875 = 512
            // ceils to 512, which is then clipped to 511.
            int bwStartIdx = (int)Math.Floor((FreqStart - freqStart) / freqDelta);
            int bwStopIdx = (int)Math.Ceiling((FreqStart - freqStart + bw) / freqDelta);

            // Clipping keeps bins that reach past either end of the FFT within the 512 points, so
            // edge bins are integrated only over the part that was measured.
            if (bwStartIdx < 0)
            {
                bwStartIdx = 0;
            }

            if (bwStopIdx > (int)length - 1)
            {
                bwStopIdx = (int)length - 1;
            }



            for (int i = bwStartIdx; i <= bwStopIdx; i++)
            {
                // This is the distance of point i from the bin center. The RRC weight depends only
                // on its magnitude.
                double rfFreq = (freqStart + (i) * freqDelta) - freq - fOffset;

                // Squaring turns the amplitude response into a power weight: 1 in the flat part,
                // tapering to 0 at (1 + alpha) * filtBw / 2.
                double weight = getRrcFilterWeight(rfFreq, filtBw, filtAlpha);
                weight *= weight;
                returnValue += fftData[i] * weight;
            }

            // The window factor comes from whichever driver exists, M9393 first. For the Hann
            // window used by CalculateACP, the sum is converted to dB below and 10 * log10(1.5),
            // about 1.76 dB, is subtracted. Any other window shape throws.
            double scale = 1;
            if (agM9393 != null)
            {
                switch (agM9393.FFTAcquisition.WindowShape)
                {
                    case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeUniform:
                        scale = 1.0;
                        break;
                    case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeHann:
                        scale = 1.5;
                        break;
                    case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeGaussian:
                        scale = 2.215;
                        break;
                    case AgM9393FFTWindowShapeEnum.AgM9393FFTWindowShapeFlatTop:
                        scale = 3.8194;
                        break;
                    default:
                        throw new Exception("Window Mode Not Supported:");
                }
            }
            else
            {
                switch (agM9391.FFTAcquisition.WindowShape)
                {
                    case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeUniform:
                        scale = 1.0;
                        break;
                    case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeHann:
                        scale = 1.5;
                        break;
                    case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeGaussian:
                        scale = 2.215;
                        break;
                    case AgM9391FFTWindowShapeEnum.AgM9391FFTWindowShapeFlatTop:
                        scale = 3.8194;
                        break;
                    default:
                        throw new Exception("Window Mode Not Supported:");
                }
            }

            //3. Bin sum to dBm
            returnValue = 10 * Math.Log10(returnValue);

            // factor out window effect

            returnValue -= 10 * Math.Log10(scale);

            // A sum of zero, with every weight zero or every magnitude zero, yields negative
            // infinity here.
            return returnValue;
        }

        // gaussian filter
        private double getGausFilterWeight(double freq, double bandwidth)
        {
            // a is chosen so that at f = bandwidth / 2 the exponent is -ln(2) / 2. The weight
            // there is therefore 1 / sqrt(2), about 0.707, which is half power once squared.
            double a = 0.5 * bandwidth / Math.Sqrt(Math.Log(2) / (2 * Math.PI));
            double f = Math.Abs(freq);
            double t = Math.Exp(-Math.PI * (f / a) * (f / a));
            return t;
        }

        // RRC filter
        private double getRrcFilterWeight(double freq, double symbolRate, double alpha)
        {
            // Flat weight 1 up to low, a cosine taper between low and high, and 0 above high. For
            // a symbol rate of 3.636 MHz and alpha 0.03, low is about 1.764 MHz and high about
            // 1.873 MHz. At f = high the cosine argument reaches pi / 2, giving 0.
            double low = (1 - alpha) * symbolRate / 2.0;
            double high = (1 + alpha) * symbolRate / 2.0;
            double delay, osc;
            double f = Math.Abs(freq);
            double t;
            if (f <= low)
            {
                t = 1.0;
            }
            else
            {
                if (f <= high)
                {
                    delay = Math.PI / (2.0 * symbolRate * alpha);
                    osc = symbolRate * (1 - alpha) / 2.0;
                    t = Math.Cos(delay * (f - osc));
                }
                else
                {
                    t = 0.0;
                }
            }
            return t;
        }


        /// <summary>
        /// Converts the array in place with 10 * log10. Zero entries become negative infinity and
        /// negative entries become NaN.
        /// </summary>
        private void TodBm(ref double[] vector)
        {
            for (int i = 0; i < vector.Length; i++)
            {
                vector[i] = 10 * Math.Log10(vector[i]);
            }
        }


        /// <summary>
        /// found out the index of amplitude value in FFT-formatted Data
        /// </summary>
        /// <param name="fStart"> low frequency of FFT span</param>
        /// <param name="fDelta"> difference between 2 neighboring frequency bins</param>
        /// <param name="length"> number of the frequency bins</param>
        /// <param name="value"> frequency to be searched for</param>
        /// <returns>index of the frequency bin holding the searched frequency</returns>         

        private int findIndex(double fStart, double fDelta, int length, double value)
        {
            // Values at or below fStart give 0, and values at or above the last point's frequency
            // give length - 1. Otherwise the result is the interval strictly containing the value.
            // With fStart 0, fDelta 10 and length 5: 25 gives 2 and 40 gives 4, while exactly 20
            // matches no interval and returns 0.
            int result = 0;
            for (int i = 0; i < length - 1; i++)
            {
                if (value <= fStart)
                {
                    result = 0;
                    break;
                }
                else if (value > fStart + (i * fDelta) && value < fStart + (i + 1) * fDelta)
                {
                    result = i;
                    break;
                }
                else if (value >= fStart + (length - 1) * fDelta)
                {
                    result = length - 1;
                    break;
                }
            }
            return result;
        }


        #region signal analayzer common ability settings


        /// <summary>
        /// get and set sampling frequency of signal analyzer
        /// </summary>
        public double SampleRate
        {
            // With no initialized driver the getter returns 10000 rather than throwing.
            get
            {
                if (agM9391 != null && agM9391.Initialized)
                {
                    return agM9391.IQAcquisition.SampleRate;
                }
                else if (agM9393 != null && agM9393.Initialized)
                {
                    return agM9393.IQAcquisition.SampleRate;
                }
                else
                {
                    return 10000;
                }
            }
            // The setter applies immediately. It is a no-op for an existing but uninitialized
            // driver and throws only when neither driver exists.
            set
            {
                if (agM9391 != null)
                {
                    if (agM9391.Initialized)
                    {
                        agM9391.IQAcquisition.SampleRate = value;
                        agM9391.Apply();
                    }
                }

                else if (agM9393 != null)
                {
                    if (agM9393.Initialized)
                    {
                        agM9393.IQAcquisition.SampleRate = value;
                        agM9393.Apply();
                    }

                }
                else
                {
                    throw new Exception("no M9391 or M9393 Hardware");
                }

            }
        }

        /// <summary>
        /// get and set delay time after trigger event happened
        /// </summary>
        public double TriggerDelay
        {
            // Returns 0 when no initialized driver is available.
            get
            {
                if (agM9391 != null && agM9391.Initialized)
                {
                    return agM9391.Triggers.AcquisitionTrigger.Delay;
                }
                else if (agM9393 != null && agM9393.Initialized)
                {
                    return agM9393.Triggers.AcquisitionTrigger.Delay;
                }
                else
                {
                    return 0;
                }
            }
            // Same rule as the other setters: apply at once, do nothing when uninitialized, throw
            // when no driver exists.
            set
            {
                if (agM9391 != null)
                {
                    if (agM9391.Initialized)
                    {
                        agM9391.Triggers.AcquisitionTrigger.Delay = value;
                        agM9391.Apply();
                    }

                }

                else if (agM9393 != null)
                {
                    if (agM9393.Initialized)
                    {
                        agM9393.Triggers.AcquisitionTrigger.Delay = value;
                        agM9393.Apply();
                    }
                }
                else
                {
                    throw new Exception("no M9391 or M9393 Hardware");
                }
            }
        }

        /// <summary>
        /// get and set signal analyzer trigger source
        /// </summary>
        public SATriggerSource TriggerSource
        {
            // External trigger mode reads as Frame and every other mode as Free. With no
            // initialized driver the getter reports Frame.
            get
            {
                if (agM9391 != null && agM9391.Initialized)
                {
                    AgM9391AcquisitionTriggerModeEnum mode = agM9391.Triggers.AcquisitionTrigger.Mode;

                    if (mode == AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal)
                    {
                        return SATriggerSource.Frame;
                    }
                    else

                    {
                        return SATriggerSource.Free;
                    }
                }
                else if (agM9393 != null && agM9393.Initialized)
                {
                    AgM9393AcquisitionTriggerModeEnum mode = agM9393.Triggers.AcquisitionTrigger.Mode;

                    if (mode == AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal)
                    {
                        return SATriggerSource.Frame;
                    }
                    else

                    {
                        return SATriggerSource.Free;
                    }
                }
                else
                {
                    return SATriggerSource.Frame;
                }
            }

            set
            {
                if (agM9391 != null)
                {
                    if (agM9391.Initialized)
                    {
                        // Frame selects external triggering from front-panel trigger 1. Any other
                        // value selects immediate, free-running acquisition. Level, slope and
                        // timeout are left as they were.
                        if (value == SATriggerSource.Frame)
                        {
                            agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal;

                            agM9391.Triggers.ExternalTrigger.Source = AgM9391TriggerEnum.AgM9391TriggerFrontPanelTrigger1;
                        }
                        else

                        {
                            agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeImmediate;

                        }

                        agM9391.Apply();
                    }
                }
                else if (agM9393 != null)
                {
                    if (agM9393.Initialized)
                    {

                        if (value == SATriggerSource.Frame)
                        {
                            agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal;

                            agM9393.Triggers.ExternalTrigger.Source = AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1;
                        }
                        else

                        {
                            agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeImmediate;

                        }

                        agM9393.Apply();
                    }
                }
                else
                {
                    throw new Exception("no M9391 or M9393 Hardware");
                }
            }
        }

        #endregion

        #region circumstance-sensitive operations

        /// <summary>
        /// auto adjust reference level which will based on peak power and PAPR
        /// </summary>

        public bool AdjustRange(double Power, double papr)

        {

            // Returns false when no driver exists. It does not check Initialized before writing to
            // the driver.
            if (!CheckPXIInstance())
            {
                return false;
            }

            if (agM9391 != null)
            {
                // For example, a measured average of -5 dBm with a buffer of 0 gives a reference
                // level of -5 dBm. The PAPR is written unchanged as RF.PeakToAverage.
                agM9391.RF.Power = Power + REF_POWER_BUFFER;
                agM9391.RF.PeakToAverage = papr;
                agM9391.Apply();

                return true;
            }
            else if(agM9393 != null)
            {
                agM9393.RF.Power = Power + REF_POWER_BUFFER;
                agM9393.RF.PeakToAverage = papr;
                agM9393.Apply();

                 return true;
            }
            else
            {
                throw new Exception("Signal Analzer is in offline state, please check the instrument connection");
            }
          

        }


        /// <summary>
        /// check M9391A or M9393A, based on IVI configuration store in ATF
        /// </summary>

        private void CheckModuleCombination(string instumentAddress)
        {
            //clear the driver session fields for each circumstance

            IVI_DriverSession_Name = "";
            // Both fields are cleared first, so a lookup that finds nothing, or an empty address,
            // leaves them empty.
            IVI_DriverSession_DriverSetup = "";



            if(instumentAddress == "")
            {
                return;
            }

            // as individual, user has to manually install IVI if digitizer driver session setup is wrongly configured
           
            string path = "C:\\ProgramData\\IVI Foundation\\IVI\\IviConfigurationStore.xml";

            // The path is the fixed IVI configuration store under ProgramData. Load throws if it
            // is absent. Connect wraps that failure, and Couple lets it propagate.
            XmlDocument doc = new XmlDocument();

            // With a null resolver, external DTDs and entities referenced by the file are not
            // fetched while loading.
            doc.XmlResolver = null;

            doc.Load(path);


            XmlElement root = doc.DocumentElement;

            // Only the first DriverSessions element is examined, because of the break at the end
            // of the outer loop.
            XmlNodeList nl1 = root.GetElementsByTagName("DriverSessions");

            foreach (XmlNode n in nl1)
            {
                
                XmlNodeList nl2 = (n as XmlElement).GetElementsByTagName("IviDriverSession");

                foreach (XmlNode config in nl2)
                {
                  

                    // Reads the Name and DriverSetup child elements of each session. Other
                    // children are ignored.
                    foreach(XmlNode node in config)
                    {
                        if(node.Name == "Name")
                        {

                            IVI_DriverSession_Name = node.InnerText;
                        }

                        if(node.Name == "DriverSetup")
                        {
                            IVI_DriverSession_DriverSetup = node.InnerText;
                        }
                    }


                    // On a match the loop stops with both fields holding that session's values. A
                    // matching session with no DriverSetup child leaves DriverSetup empty.
                    if(IVI_DriverSession_Name == instumentAddress)
                    {

                        break;
                       
                    }
                    else
                    {
                        // there are two DigitizerSessions in the each DriverSessions node, IVI are stored in a sequence here, 
                        // PXI instance(s) are 2nd(3rd) item. if the item 2 is not PXI instance, the item 3 must be PXI instance
                        // if item 2 is PXI instance, item 1 is used to specifiy visa address of the PXI thunderbolt card so we need to skip item 1

                        IVI_DriverSession_Name = "";

                        IVI_DriverSession_DriverSetup = "";
                    }
                }
                // This break limits the search to the first DriverSessions element.
                break;
            }


        }

        /// <summary>
        ///   MyMethod: open M9391 signal analyzer
        ///   Input: instrumentAdderss--PXI instrument's address
        /// </summary>

        #endregion

        #region silag analyzer initilization

        private void ConnectM9391(string instrumentAddress)

        // using widebandM9391 initialization to connect M9391 VSAa

        {
            // Clears the error text first, so GetErrors reflects only this attempt.
            error = "";

            if (instrumentAddress == "")
            {
                error = "address can not be null,  please check";

                throw new Exception(error);
            }

            Boolean Simulate = false;

            // Simulate is fixed false here, so the format call always yields Simulate=false.
            // Status queries and tracing are off, and the model in DriverSetup is left blank.
            String options = string.Format("QueryInstrStatus=false, Simulate={0},ShareReferenceVisaSession=1, DriverSetup= Model=, Trace=false", Simulate ? "true" : "false");

            int errorCode = 0;

            string errorMessage = string.Empty;


            try
            {

                // label the iniialized signal analyzer with instrument address
                ((IAgM9391Ex2)agM9391).Initialize(instrumentAddress, true, false, options);

                // Per the IVI Initialize signature, the call above performs an ID query and no
                // reset.
                if (agM9391.Initialized)
                {

                    // A non-zero error after initialization is only logged as a warning. The
                    // connection still counts as successful and the resource is updated.
                    agM9391.Utility.ErrorQuery(ref errorCode, ref errorMessage);

                    hardwareResource.UpdateConnection(agM9391);

                    if (errorCode != 0)
                    {
                        error = "initilized successfully,but " + errorMessage;

                        Log.WriteLine(TraceLevel.Warning, error);
                    }

                    // check ref and LO module

                    try
                    {

                        // Reading Locked throws when no reference module is present. The flag is
                        // set true only if the read completes.
                        hasReferenceModule = false;
                        
                        bool found = agM9391.Modules.Reference.Locked;

                        hasReferenceModule = true;
                    
                        return;
                    }
                    catch(Exception)
                    {

                        Log.WriteLine(TraceLevel.Info, "no reference module included");

                    }
                   
                }
                else
                {
                    throw new Exception("Failed to initilize PXI instrument");
                }
            }
            catch (Exception e)
            {

                // Any failure, including the explicit not-initialized case, is rethrown as a plain
                // Exception with only its message. That message is also stored for GetErrors.
                error = e.Message;

                throw new Exception(error);

            }


        }
        /// <summary>
        ///   MyMethod: open M9393 signal analyzer
        ///   Input: instrumentAdderss--PXI instrument's address
        /// </summary>


        private void ConnectM9393(string instrumentAddress)
        // using M9393 initialization to connect M9393 VSA
        {

            error = "";
            if (instrumentAddress == "")
            {
                error = "address can not be null,  please check";

                throw new Exception(error);
            }

            // Same options as the M9391 path, with Simulate written directly as false.
            String options = string.Format("QueryInstrStatus=false, Simulate=false, ShareReferenceVisaSession=1,DriverSetup= Model=, Trace=false");

            int errorCode = 0;

            string errorMessage = string.Empty;


            try
            {

                // label the iniialized signal analyzer with instrument address
                ((IAgM9393Ex2)agM9393).Initialize(instrumentAddress, true, false, options);


                // Mirrors ConnectM9391: an error-queue warning is logged, the resource is updated,
                // and a reference module is probed.
                if (agM9393.Initialized)
                {

                    agM9393.Utility.ErrorQuery(ref errorCode, ref errorMessage);

                    hardwareResource.UpdateConnection(agM9393);

                    if (errorCode != 0)
                    {
                        error = "initilized successfully,but " + errorMessage;

                        Log.WriteLine(TraceLevel.Warning, error);
                    }

                    try
                    {

                        hasReferenceModule = false;

                        bool found = agM9393.Modules.Reference.Locked;

                        hasReferenceModule = true;

                        return;
                    }
                    catch (Exception)
                    {

                        Log.WriteLine(TraceLevel.Info, "no reference module included");

                    }

                    // Reached when the probe threw. The connection succeeds without a reference
                    // module.
                    return;
                   
                }
                else
                {
                    throw new Exception("Failed to initilize PXI instrument");
                }
            }
            catch (Exception e)
            {

                error = e.Message;

                throw new Exception(error);

            }



        }

        #endregion

        #region signal analayzer init(just for rf) and measure states

        /// <summary>
        /// configure M9391A signal analyzer to  initial state and make rf capture
        /// </summary>

        private object MeasureIQWaveformPowerM9391(double sampleRate, double measureTime)
        {

            // The cast truncates. For example, 30.72e6 samples per second for 0.01 s gives 307200
            // samples and a 614400-value interleaved buffer.
            int numberOfSamples = (int)(sampleRate * measureTime);

            agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeIQ;

            double Ref_Level = 30;
            double Ref_Level_min = -100;

            //limiting reference level limiting

            agM9391.RF.Limits.Power(AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff, ref Ref_Level_min, ref Ref_Level);

            // before reading IQ data, reading a initial reference level of M9391A might be 0; 
            // turn preamp off to protect M9391
            agM9391.Modules.Downconverter.PreamplifierMode = AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff;

           // api dateset aligns with AgM9393, should not use lowest reference level for M9391

            agM9391.RF.PeakToAverage = 0;


            // The Limits.Power call above returns the preamp-off power range through its ref
            // arguments. The reference level applied here is therefore the returned maximum, not
            // the initial 30.
            agM9391.RF.Power = Ref_Level;

            // get IF bandwidth limitation
            double IF_bandWidthMin = 0, IF_bandWidthMax = 0;

            agM9391.RF.Limits.IFBandwidth(ref IF_bandWidthMin, ref IF_bandWidthMax);


            // no filter is allowed for measuring peak power/average power, and no ACPR measurement computation in the instruments
            agM9391.IQAcquisition.ChannelFilter.Shape = AgM9391ChannelFilterShapeEnum.AgM9391ChannelFilterShapeNone;

            // has 25% spectrum-span for none filtering IQ data capture
            agM9391.IQAcquisition.ChannelFilter.Bandwidth = sampleRate * 1.25;

            // initailize the trigger conditions and IQ setups
            SetTriggerPropertyM9391(sampleRate, measureTime);


            // Settings take effect only at Apply. Arm then starts an acquisition that waits for
            // the external trigger.
            agM9391.Apply();



            agM9391.Arm();

            // An acquisition not triggered within TriggerTimeOut ms throws. No power is computed
            // in that case.
            if (!agM9391.WaitForData(TriggerTimeOut))
            {
                throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
            }



            double[] IQData = new double[numberOfSamples * 2];

            bool isOverload = false;

            agM9391.IQAcquisition.ReadIQData(0, AgM9391IQUnitsEnum.AgM9391IQUnitsVolts, 0, numberOfSamples, ref IQData, ref isOverload);

            if (isOverload)
            {
                throw new Exception("Overload when reading IQ data to do auto-range");
            }



            Complex[] IQSampleArray = new Complex[numberOfSamples];

            dynamic measureResult = new ExpandoObject();

            for (int i = 0; i < numberOfSamples; i++)
            {
                IQSampleArray[i].Real = IQData[2 * i];
                IQSampleArray[i].Imaginary = IQData[2 * i + 1];

            }

            // The average power and PAPR are computed from the volt-scaled samples. They are also
            // stored in the averagePower and papr fields.
            StaticMethods.CalculatePAPR(IQSampleArray, out papr, out averagePower);

            measureResult.papr = papr;
            measureResult.average = averagePower;


            Log.WriteLine(TraceLevel.Info, "average power: " + measureResult.average + " dBm");
            Log.WriteLine(TraceLevel.Info, "papr: " + measureResult.papr);


            // Only the M9391 result carries the captured samples. The M9393 result has papr and
            // average only.
            measureResult.IQData = IQSampleArray;

            return measureResult;

        }

        /// <summary>
        /// configure M9391A to initial voltage IQ data I/O state
        /// </summary>

        private void SetTriggerPropertyM9391(double sampleRate, double measureTime)
        {
            // Configures IQ mode, normal memory, the sample rate, 64-bit samples, the external
            // trigger on front-panel trigger 1 and the sample count. Nothing is applied until the
            // caller's Apply.
            int numberOfSamples = (int)(sampleRate * measureTime);

            agM9391.AcquisitionMode = AgM9391AcquisitionModeEnum.AgM9391AcquisitionModeIQ;



            agM9391.MemoryMode = AgM9391MemoryModeEnum.AgM9391MemoryModeNormal;

            agM9391.IQAcquisition.SampleRate = sampleRate;

            agM9391.IQAcquisition.SampleSize = AgM9391SampleSizeEnum.AgM9391SampleSize64Bits;

            //setting triggers

            agM9391.Triggers.AcquisitionTrigger.Mode = AgM9391AcquisitionTriggerModeEnum.AgM9391AcquisitionTriggerModeExternal;
            agM9391.Triggers.ExternalTrigger.Source = AgM9391TriggerEnum.AgM9391TriggerFrontPanelTrigger1;

            agM9391.Triggers.AcquisitionTrigger.TimeoutMode = AgM9391TriggerTimeoutModeEnum.AgM9391TriggerTimeoutModeTimeoutAbort;
            agM9391.Triggers.AcquisitionTrigger.Timeout = TriggerTimeOut;
            // The IQ paths trigger at 1.0 V. CalculateACP uses 0.5 V with 50 Ohm termination.
            agM9391.Triggers.ExternalTrigger.Level = 1.0;
            agM9391.Triggers.ExternalTrigger.Slope = AgM9391TriggerSlopeEnum.AgM9391TriggerSlopePositive;

            // The same truncated count that the read uses, so the acquisition and the buffer size
            // agree.
            agM9391.IQAcquisition.Samples = numberOfSamples;

        }

        /// <summary>
        /// configure M939A to initial state and make rf capture, then read back IQ data to PXI instance
        /// </summary>

        private void SetTriggerProperty(double sampleRate, double measureTime)
        {
            // Dispatches to the module-specific setup. An existing but uninitialized driver is
            // skipped silently.
            if (agM9391 != null)
            {
                if (agM9391.Initialized)
                {
                    SetTriggerPropertyM9391(sampleRate, measureTime);
                }
            }
            else if (agM9393 != null)
            {
                if (agM9393.Initialized)
                {
                    SetTriggerPropertyM9393(sampleRate, measureTime);
                }
            }
            else
            {
                throw new Exception("no available signal analyzer, please check");
            }
        }


        /// <summary>
        /// configure M9393A signal analyzer to  initial state and make rf capture
        /// </summary>

        private object MeasureIQWaveformPowerM9393(double sampleRate, double measureTime)
        {

            // Same sequence as the M9391 version, but with the preamplifier on the downconverter's
            // RF input and a 200 ms pause after Apply.
            int numberOfSamples = (int)(sampleRate * measureTime);

            agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeIQ;

            double Ref_Level = 30;
            double Ref_Level_min = -100;

            //limiting reference level limiting

            agM9393.RF.Limits.Power(AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff, ref Ref_Level_min, ref Ref_Level);

            // before reading IQ data, reading a initial reference level of M9391A might be 0; 
            // turn preamp off to protect M9391
            agM9393.Modules.Downconverter.RFInput.PreamplifierMode = AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff;

            agM9393.RF.PeakToAverage = 0;

            
            agM9393.RF.Power = Ref_Level;

            // get IF bandwidth limitation
            double IF_bandWidthMin = 0, IF_bandWidthMax = 0;

            agM9393.RF.Limits.IFBandwidth(ref IF_bandWidthMin, ref IF_bandWidthMax);


            // no filter is allowed for measuring peak power/average power, and no ACPR measurement computation in the instruments
            agM9393.IQAcquisition.ChannelFilter.Shape = AgM9393ChannelFilterShapeEnum.AgM9393ChannelFilterShapeNone;

            // has 25% spectrum-span for none filtering IQ data capture
            agM9393.IQAcquisition.ChannelFilter.Bandwidth = sampleRate * 1.25;

            // initailize the trigger conditions and IQ setups
            SetTriggerPropertyM9393(sampleRate, measureTime);


            agM9393.Apply();

            // ACPR test result is not stable without this line
            Thread.Sleep(200);

            agM9393.Arm();

            if (!agM9393.WaitForData(TriggerTimeOut))
            {
                throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
            }



            double[] IQData = new double[numberOfSamples * 2];

            bool isOverload = false;

            agM9393.IQAcquisition.ReadIQData(0, AgM9393IQUnitsEnum.AgM9393IQUnitsVolts, 0, numberOfSamples, ref IQData, ref isOverload);

            if (isOverload)
            {
                throw new Exception("Overload when reading IQ data to do auto-range");
            }



            Complex[] IQSampleArray = new Complex[numberOfSamples];

            dynamic measureResult = new ExpandoObject();

            // all power measured from M9393A is 3 dB lower than them read from M9391A after reading back IQ data
            // compensate the diviation
            double compensation = Math.Sqrt(2);


            for (int i = 0; i < numberOfSamples; i++)
            {
                IQSampleArray[i].Real = IQData[2 * i] * compensation;
                IQSampleArray[i].Imaginary = IQData[2 * i + 1] * compensation;

            }

            double temp = 0;


            // The PAPR goes to the result through a local. averagePower is still updated as a
            // field.
            StaticMethods.CalculatePAPR(IQSampleArray, out temp, out averagePower);

            measureResult.papr = temp;
            measureResult.average = averagePower;


            Log.WriteLine(TraceLevel.Info, "average power: " + measureResult.average + " dBm");
            Log.WriteLine(TraceLevel.Info, "papr: " + measureResult.papr);

            return measureResult;

        }

        /// <summary>
        /// configure M9393A to initial voltage IQ data I/O state
        /// </summary>

        private void SetTriggerPropertyM9393(double sampleRate, double measureTime)
        {
            // Same settings as SetTriggerPropertyM9393's M9391 counterpart: IQ mode, normal
            // memory, 64-bit samples, external trigger at 1.0 V, and a TriggerTimeOut abort.
            int numberOfSamples = (int)(sampleRate * measureTime);

            agM9393.AcquisitionMode = AgM9393AcquisitionModeEnum.AgM9393AcquisitionModeIQ;

            agM9393.MemoryMode = AgM9393MemoryModeEnum.AgM9393MemoryModeNormal;

            agM9393.IQAcquisition.SampleRate = sampleRate;

            agM9393.IQAcquisition.SampleSize = AgM9393SampleSizeEnum.AgM9393SampleSize64Bits;

            //setting triggers

            agM9393.Triggers.AcquisitionTrigger.Mode = AgM9393AcquisitionTriggerModeEnum.AgM9393AcquisitionTriggerModeExternal;
            agM9393.Triggers.ExternalTrigger.Source = AgM9393TriggerEnum.AgM9393TriggerFrontPanelTrigger1;

            agM9393.Triggers.AcquisitionTrigger.TimeoutMode = AgM9393TriggerTimeoutModeEnum.AgM9393TriggerTimeoutModeTimeoutAbort;
            agM9393.Triggers.AcquisitionTrigger.Timeout = TriggerTimeOut;
            agM9393.Triggers.ExternalTrigger.Level = 1.0;
            agM9393.Triggers.ExternalTrigger.Slope = AgM9393TriggerSlopeEnum.AgM9393TriggerSlopePositive;

            agM9393.IQAcquisition.Samples = numberOfSamples;

        }

        /// <summary>
        /// configure M9391A to initial voltage IQ data and then read back iq Data to PXI instance
        /// </summary>
        /// 

        private Complex[] MeasureIQWaveformM9391(int numberOfSamples)
        {

            // need to do preamp setup here, M9414 will be harmed if not switch off the preamp in M9350
            agM9391.Modules.Downconverter.PreamplifierMode = AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff;
            // Only the preamplifier is set here. Acquisition mode, sample rate, sample count and
            // trigger come from the last SetTriggerPropertyM9391, normally via AutoRange. After
            // MeasureACP or CalculateACP the driver stays in power or FFT mode until that setup
            // runs again.
            agM9391.Apply();

            agM9391.Arm();

            if (!agM9391.WaitForData(TriggerTimeOut))
            {
                throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
            }

            //read the IQ Data
            double[] acquireIQData = new double[numberOfSamples * 2];

            bool isOverload = false;

            agM9391.IQAcquisition.ReadIQData(0, AgM9391IQUnitsEnum.AgM9391IQUnitsVolts, 0, numberOfSamples, ref acquireIQData, ref isOverload);

            if (isOverload)
            {
                throw new Exception("Overload when reading IQ data to do auto-range");
            }


            Complex[] IQSampleArray = new Complex[numberOfSamples];

            for (int i = 0; i < numberOfSamples; i++)

            {
                IQSampleArray[i].Real = acquireIQData[2 * i];

                IQSampleArray[i].Imaginary = acquireIQData[2 * i + 1];

            }

            return IQSampleArray;
        }

        /// <summary>
        /// configure M9393A to initial voltage IQ data and then read back iq Data to PXI instance
        /// </summary>
        /// 

        private Complex[] MeasureIQWaveformM9393(int numberOfSamples)
        {

            // need to do preamp setup here, M9414 will be harmed if not switch off the preamp in M9350
            agM9393.Modules.Downconverter.RFInput.PreamplifierMode = AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff;
            // The M9393 capture depends on the same earlier IQ setup as the M9391 capture, and
            // adds 200 ms pauses after Apply and after Arm.
            agM9393.Apply();

            // you must wait 200ms (at least must be greater then 103.12ms) after the module settings have been applied

            // ACPR test result is not stable without this line

            Thread.Sleep(200);


            agM9393.Arm();

            // you must wait 200ms (at least must be greater then 103.12ms) after the acquisition has been armed

            // ACPR test result is not stable without this line

            Thread.Sleep(200);

            if (!agM9393.WaitForData(TriggerTimeOut))
            {
                throw new System.ApplicationException("WaitForData failed.  No acquisition was made.");
            }

            //read the IQ Data
            double[] acquireIQData = new double[numberOfSamples * 2];

            bool isOverload = false;

            agM9393.IQAcquisition.ReadIQData(0, AgM9393IQUnitsEnum.AgM9393IQUnitsVolts, 0, numberOfSamples, ref acquireIQData, ref isOverload);

            if (isOverload)
            {
                throw new Exception("Overload when reading IQ data to do auto-range");
            }


            Complex[] IQSampleArray = new Complex[numberOfSamples];

            // so far, all power measured from M9393A is 3 dB lower than them read from M9391A after reading back IQ data
            // compensate the diviation
            double compensation = Math.Sqrt(2);

            for (int i = 0; i < numberOfSamples; i++)

            {
                IQSampleArray[i].Real = acquireIQData[2 * i] * compensation;

                IQSampleArray[i].Imaginary = acquireIQData[2 * i + 1] * compensation;

            }

            return IQSampleArray;
        }

        #endregion


        #endregion

        #region equipment instance setting verification


        /// <summary>
        /// check waveform capablility of signal analyzer, slice bandwidth is not allowed here
        /// </summary>
        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {

            // Compares the waveform's bandwidth with the driver's power-acquisition bandwidth
            // limit, then its sample length with the 64-bit IQ sample limit. It throws on either
            // excess. With no driver, no check is made.
            double dMax = 0;

            double Fmin = 0;

            int samples = 0;

            string options = hardwareResource.Options;

            string newOption = "";

            if (agM9391 != null)
            {



                // only one default BW capacity will be returned since this is a partical wave form  option
                agM9391.PowerAcquisition.Limits.Bandwidth(ref Fmin, ref dMax);

                if (waveformProfile.WaveformBandwidth > dMax)
                {
                    // The option hint covers only the open ranges: 60 MHz gets the B10 or B16 hint
                    // and 150 MHz the B16 hint. A bandwidth of exactly 100 MHz gets no hint.
                    if (waveformProfile.WaveformBandwidth > 40e6 && waveformProfile.WaveformBandwidth < 100e6)
                    {
                        newOption = "need install option B10 or B16";
                    }

                    else if (waveformProfile.WaveformBandwidth > 100e6 && waveformProfile.WaveformBandwidth < 200e6)
                    {
                        newOption = "need install option B16";


                    }
                    else if (waveformProfile.SampleRate > 200e6)
                    {
                        newOption = "";
                    }


                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting IQ capture of signal with maxmial bandwidth: " + dMax + " Hz");
                    Log.WriteLine(TraceLevel.Info, newOption);


                    error = "the signal anzlyzer IF bandwidth is not enough to capture the IQ data of defined waveform";

                    throw new Exception(error);

                }


                // The sample limit is queried for 64-bit samples, the size SetTriggerProperty
                // configures.
                agM9391.IQAcquisition.Limits.Samples(AgM9391SampleSizeEnum.AgM9391SampleSize64Bits, ref samples);


                if (waveformProfile.SampleLength > samples)
                {

                    throw new Exception("IQ capture length has been beyond the signal analyzer capability which is dMax");
                }


            }


            else if (agM9393 != null)
            {
                // Same bandwidth and sample-length checks as the M9391 branch, using the M9393
                // limits.
                agM9393.PowerAcquisition.Limits.Bandwidth(ref Fmin, ref dMax);

                if (waveformProfile.WaveformBandwidth > dMax)
                {
                    if (waveformProfile.WaveformBandwidth > 40e6 && waveformProfile.WaveformBandwidth < 100e6)
                    {
                        newOption = "need install option B10 or B16";
                    }

                    else if (waveformProfile.WaveformBandwidth > 100e6 && waveformProfile.WaveformBandwidth < 200e6)
                    {
                        newOption = "need install option B16";


                    }
                    else if (waveformProfile.SampleRate > 200e6)
                    {
                        newOption = "";
                    }




                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting IQ capture of signal with maxmial bandwidth: " + dMax + " Hz");
                    Log.WriteLine(TraceLevel.Info, newOption);


                    error = "the signal anzlyzer IF bandwidth is not enough to capture the IQ data of defined waveform";

                    throw new Exception(error);

                }


                agM9393.IQAcquisition.Limits.Samples(AgM9393SampleSizeEnum.AgM9393SampleSize64Bits, ref samples);


                if (waveformProfile.SampleLength > samples)
                {

                    throw new Exception("IQ capture length has been beyond the signal analyzer capability which is dMax");
                }
            }
        }



        /// <summary>
        /// check ACP measurement capablility of signal analyzer, rules sampling bandwith should larger than 1.2 * span(max(offset1+offset2))
        /// </summary>

        public override int CheckAcpCapability(AcpParameter aCPParameter)
        {
            // Uses the same edge formula as MeasureACP. Bins at -10, 0 and +10 MHz, 4 MHz wide,
            // need a 24 MHz span.
            KeyValuePair<double, double>[] binArray = aCPParameter.Offsets.ToArray();


            var range = Math.Abs(binArray[binArray.Length - 1].Key + binArray[binArray.Length - 1].Value / 2 - binArray[0].Key + binArray[0].Value / 2);


            double dMax = 0;
            double fMin = 0;

            string options = hardwareResource.Options;

            string newOption = "";

            if (agM9391 != null)
            {


                // The limit checked is the spectrum-acquisition span. Only its maximum is
                // compared.
                agM9391.SpectrumAcquisition.Limits.Span(ref fMin, ref dMax);


                if (dMax < range)
                {
                    Log.WriteLine(TraceLevel.Info, "the maximial span which Pxi Vsa can support here is: " + dMax + " Hz");

                    if (range > 40e6 && range < 100e6)
                    {
                        newOption = "need install option B10 or B16";
                    }

                    else if (range > 100e6 && range < 200e6)
                    {
                        newOption = "need install option B16";


                    }
                    else if (range > 200e6)
                    {
                        newOption = "";
                    }

                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting ACP measurement of total span: " + dMax + " Hz");
                    Log.WriteLine(TraceLevel.Info, newOption);


                    error = "the signal anzlyzer span is not enough to take defined ACP measurement";

                    throw new Exception(error);

                }

            }
            else if (agM9393 != null)
            {
                agM9393.SpectrumAcquisition.Limits.Span(ref fMin, ref dMax);

                if (dMax < range)
                {
                    Log.WriteLine(TraceLevel.Info, "the maximial span which Pxi Vsa can support here is: " + dMax + " Hz");

                    if (range > 40e6 && range < 100e6)
                    {
                        newOption = "need install option B10 or B16";
                    }

                    else if (range > 100e6 && range < 200e6)
                    {
                        newOption = "need install option B16";


                    }
                    else if (range > 200e6)
                    {
                        newOption = "";
                    }

                    Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting ACP measurement of total span: " + dMax + " Hz");
                    Log.WriteLine(TraceLevel.Info, newOption);


                    error = "the signal anzlyzer span is not enough to take defined ACP measurement";

                    throw new Exception(error);

                }
            }

            // Every call that does not throw returns 1, including calls made when no driver
            // exists.
            return 1;
        }

        #endregion

        public int CaptureLength { get; set; }

        /// <summary>
        /// Text commands are not used with this instrument. Send does nothing, and both Query
        /// overloads return an empty string.
        /// </summary>
        public override void Send(string command) { }

        public override string Query(string command) { return string.Empty; }
        public override string Query(string command, int timeout) { return string.Empty; }

        /// <summary>
        /// Returns the last stored error message, empty after a clean connect.
        /// </summary>
        public override string GetErrors() { return error; }

        public override void Close()
        {
            // Closes the initialized driver but keeps the reference. IsConnected afterwards
            // reports that driver's Initialized flag.
            if (agM9391 != null)
            {
                if (agM9391.Initialized)
                {
                    agM9391.Close();
                }
            }
            else if(agM9393 != null)
            {
                if (agM9393.Initialized)
                {
                    agM9393.Close();
                }
            }

            if (Log != null)
            {
                Log.WriteLine(TraceLevel.Info, "Pxi Vsa has been disconnected");
            }
        }

        /// <summary>
        /// False when no driver object exists. Otherwise it reports the Initialized flag of the
        /// driver members would use, M9391 first.
        /// </summary>
        public override bool IsConnected()
        {
            if (agM9391 == null && agM9393 == null)
            {

                return false;
            }
            else
            {
                
                    if(agM9391 != null)
                    {
                        return agM9391.Initialized;
                    }
                    else
                    {
                        return agM9393.Initialized;
                    }

            }

        }

        public override void InitializeRanges(InstrumentModel model)
        {

            // Throws when no driver exists, and returns quietly when the model is not a
            // SignalAnalyzerModel.
            if(!CheckPXIInstance())
            {
                throw new Exception("no available signal analyzer, please check"); 
            }

            var sa = model as SignalAnalyzerModel;
            if (sa == null) return;


            // min and max are reused across every limit query. Each Limits call overwrites them
            // through ref before the next SetAndClip.
            double min = 0, max = 0;
            int len = 0;

            try
            {
                if (agM9391 != null)
                {
                        if (agM9391.Initialized == true)
                        {
                            agM9391.RF.Limits.Frequency(AgM9391ConversionEnum.AgM9391ConversionAuto, ref min, ref max);
                            Ranges.SetAndClip(sa.FrequencySetting, min, max);

                            agM9391.IQAcquisition.Limits.SampleRate(ref min, ref max);
                            Ranges.SetAndClip(sa.SampleRateSetting, min, max);

                            agM9391.IQAcquisition.Limits.OffsetFrequency(ref min, ref max);
                            Ranges.SetAndClip(IQAcquisition_Limits_OffsetFrequency, min, max);

                            agM9391.IQAcquisition.Limits.Samples(AgM9391SampleSizeEnum.AgM9391SampleSize64Bits, ref len);
                            // The sample-count range starts at a fixed 1000 rather than a
                            // driver-reported minimum.
                            Ranges.SetAndClip(IQAcquisitionLimits_Samples, 1000, len);

                            agM9391.PowerAcquisition.Limits.Bandwidth(ref min, ref max);
                            Ranges.SetAndClip(PowerAcquisitionLimits_BandWidth, min, max);

                            agM9391.PowerAcquisition.Limits.OffsetFrequency(ref min, ref max);
                            Ranges.SetAndClip(PowerAcquisitionLimits_OffsetFrequency, min, max);

                            agM9391.PowerAcquisition.Limits.Duration(ref min, ref max);
                            Ranges.SetAndClip(PowerAcquisitionLimits_Duration, min, max);

                            agM9391.RF.Limits.IFBandwidth(ref min, ref max);
                            Ranges.SetAndClip(RFLimits_IFBandwidth, min, max);

                            agM9391.RF.Limits.Power(AgM9391PreamplifierModesEnum.AgM9391PreamplifierModesOff, ref min, ref max);
                            Ranges.SetAndClip(RFLimits_Power, min, max);

                        }
                }

                else if(agM9393 != null)
                {
                    // Same sequence of limit queries as the M9391 branch, so both modules fill the
                    // same model and holder settings.
                    if (agM9393.Initialized == true)
                    {
                        agM9393.RF.Limits.Frequency(AgM9393ConversionEnum.AgM9393ConversionAuto, ref min, ref max);
                        Ranges.SetAndClip(sa.FrequencySetting, min, max);

                        agM9393.IQAcquisition.Limits.SampleRate(ref min, ref max);
                        Ranges.SetAndClip(sa.SampleRateSetting, min, max);

                        agM9393.IQAcquisition.Limits.OffsetFrequency(ref min, ref max);
                        Ranges.SetAndClip(IQAcquisition_Limits_OffsetFrequency, min, max);

                        agM9393.IQAcquisition.Limits.Samples(AgM9393SampleSizeEnum.AgM9393SampleSize64Bits, ref len);
                        Ranges.SetAndClip(IQAcquisitionLimits_Samples, 1000, len);

                        agM9393.PowerAcquisition.Limits.Bandwidth(ref min, ref max);
                        Ranges.SetAndClip(PowerAcquisitionLimits_BandWidth, min, max);

                        agM9393.PowerAcquisition.Limits.OffsetFrequency(ref min, ref max);
                        Ranges.SetAndClip(PowerAcquisitionLimits_OffsetFrequency, min, max);

                        agM9393.PowerAcquisition.Limits.Duration(ref min, ref max);
                        Ranges.SetAndClip(PowerAcquisitionLimits_Duration, min, max);

                        agM9393.RF.Limits.IFBandwidth(ref min, ref max);
                        Ranges.SetAndClip(RFLimits_IFBandwidth, min, max);

                        agM9393.RF.Limits.Power(AgM9393PreamplifierModesEnum.AgM9393PreamplifierModesOff, ref min, ref max);
                        Ranges.SetAndClip(RFLimits_Power, min, max);
                    }


                }
                else
                {
                   throw new Exception("no available signal analyzer, please check");
                }   
            }
            catch (Exception ex)
            {
                  // Only the message is kept when rethrowing.
                  throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// perform auto range operation(set beyond 12dB above measured average power)
        /// </summary>
        /// <param name="sampleRate">sampling frequency of IQ waveform</param>
        /// <param name="numberOfSamples">number of sampling points in the operation</param>

        public bool AutoRange(double sampleRate, int numberOfSamples)
        {


            // Returns false with no driver. Otherwise it configures and captures IQ data, then
            // sets the reference level and PAPR from the measured average power and PAPR.
            if(!CheckPXIInstance())
            {
                return false;
            }

            // Floating-point division, since sampleRate is a double. For example, 614400 samples
            // at 30.72e6 samples per second give 0.02 s.
            var measureTime = numberOfSamples / sampleRate;


            SetTriggerProperty(sampleRate, measureTime);

            dynamic mesaureResult = MeasureIQWaveformPower(sampleRate, measureTime);

            // Stored for later use: CalculateACP's M9393 reference level starts from this average.
            refLevelForIQMeasure = (double)mesaureResult.average;
            refPapr = (double)mesaureResult.papr;


            // AdjustRange applies the measured average plus REF_POWER_BUFFER as RF.Power.
            AdjustRange(refLevelForIQMeasure, refPapr);


            return true;
        }


        /// <summary>
        /// perform capture action
        /// </summary>
        /// <param name="numberOfSamples">number of sampling points in the operation</param>
        /// <returns>a complex representation of sampling points</returns>
        public Complex[] Capture(int numberOfSamples)
        {
            // Returns an empty array when no driver exists or the driver is not initialized.
            // Otherwise it returns exactly numberOfSamples complex samples, read in volts.
            if(!CheckPXIInstance())
            {
                return new Complex[0];
            }


            if(agM9391 != null)
            {
                if (agM9391.Initialized)
                {
                    return MeasureIQWaveformM9391(numberOfSamples);
                }
            }
            else if(agM9393 != null)
            {
                if (agM9393.Initialized)
                {
                  return MeasureIQWaveformM9393(numberOfSamples);
                }
            }
            else
            {
                    throw new Exception("no available signal analyzer, please check");
            }


            return new Complex[0];
        }


        /// <summary>
        /// clip the model values and show the external reference settings only when a reference module is present
        /// </summary>
     
        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            // Clips the model values first, then rereads the IVI configuration store for the
            // model's address on every call.
            ClipValues(model);

            var sa = model as SignalAnalyzerModel;

            if (sa == null) return;

            CheckModuleCombination(sa.Address);

            // The reference settings are shown when the session's DriverSetup names M9300A or a
            // reference module was found while connecting. The frequency setting is visible only
            // while the external reference is enabled.
            if (IVI_DriverSession_DriverSetup.Contains("M9300A") || hasReferenceModule)
            {
                sa.ExternalReferenceEnabledSetting.Visible = true;
                sa.ExternalReferenceFrequencySetting.Visible = sa.ExternalReferenceEnabled;
            }
            else
            {
                sa.ExternalReferenceEnabledSetting.Visible = false;
                sa.ExternalReferenceFrequencySetting.Visible = false;
            }

        }


        #endregion

    }
}
