/*
 * Drives a PXI vector signal generator through the AgM938x driver object held in agM938x, adapting
 * it to the application's Instrument and ISignalGenerator contracts. Connect creates and
 * initializes that driver, resolving the address against the IVI configuration store, and sets up
 * chassis trigger routing through the KtMPxiChassis and KtMTrig drivers on first use; Close undoes
 * both. A waveform reaches the output in a fixed order: Download uploads the file, SelectWaveform
 * records its name, and UpdateModelToInstrument pushes RF, impairment, ALC and marker settings
 * from a SignalGeneratorModel before playing it. Couple and InitializeRanges decide which model
 * settings are shown and what limits they have, and most property setters write one driver value
 * and commit it with Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

using Agilent;
using Agilent.AgM938x;
using Agilent.AgM938x.Interop;

using Keysight;
using Keysight.KtMTrig;
using Keysight.KtMPxiChassis;


namespace SignalStudio.PxiInstruments
{
    [System.ComponentModel.Composition.Export(typeof(Instrument))]
    public class M938X : Instrument, ISignalGenerator
    {
        public M938X()
        { }

        public M938X(string address)
        {}

        public M938X(HardwareResource resource)
            : base(resource)
        {
            base.TimeoutInMS = 8000;
        }

        [Browsable(false)]
        public override HardwareResource HardwareResource
        {
            get { return hardwareResource; }
            // The backing field is a PxiHardwareResource. Assigning any other resource type leaves
            // the field null, because the as cast yields null instead of throwing.
            set { hardwareResource = (value as PxiHardwareResource); }
        }

        public override bool IsMatch(InstrumentModel model, Instrument instrument)
        {
            // The match is made on the instrument argument rather than on this object. The model
            // must be a SignalGeneratorModel, and the instrument's model number must contain M9381
            // in any letter case, since it is upper-cased before the check.
            var sgModel = model as SignalGeneratorModel;
            if (sgModel == null)
                return false;

            if (instrument.HardwareResource.ModelNumber.ToUpper().Contains("M9381"))
            {
                return true;
            }

            return false;
        }
        public override bool CheckConnection(String name = "", int timeoutInMS = -1)
        {
            // Both parameters are ignored; only the live driver session counts. The method returns
            // true when the session is initialized and its reported model contains M938 in any
            // case, so an M9381 identity passes.
            if (agM938x != null && agM938x.Initialized)
            {
                string model = agM938x.Identity.InstrumentModel;
                if (model.ToUpper().Contains("M938"))
                    return true;
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override object Clone()
        {
            return this;
        }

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

        public bool SelectWaveform(string fileName)
        {
            // Nothing is sent to the hardware here: the name is only stored.
            // UpdateModelToInstrument later reads it for ArbInformation, EditArbInformation and
            // PlayArb, so the file must already be in the generator's catalog by then.
            CurrentPlayingFile = fileName;
            return true;
        }

        public void Download(string pcFileName, string instrumentFileName)
        {
            long Catalog_freeMemory = 0;
            long Catalog_totalMemory = 0;
            long Catalog_fileInCatalog = 0;

            // The first phase makes room. It stops playback, removes any waveform already stored
            // under the same instrument name, and clears the whole catalog when the local file's
            // byte length exceeds the reported free memory. Any failure in this phase, including a
            // missing local file, is replaced by one generic exception and the original error is
            // dropped.
            try
            {
                using FileStream fs = File.Open(pcFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                // The using declaration above disposes the stream at the end of this try block.
                // The local file is therefore held open only to read its length, and it is closed
                // again before UploadArbAgilentFile runs.
                agM938x.Modulation.Stop();
                agM938x.Modulation.IQ.RemoveArb(instrumentFileName);

                // The memory query goes through a dynamic reference, so Modulation3.IQ2.ArbMemory
                // is bound at run time. If the driver object lacks that member, the binder
                // exception falls into the generic catch below.
                dynamic dynamicVsg = agM938x;
                dynamicVsg.Modulation3.IQ2.ArbMemory.CheckAvailableMemory(ref Catalog_freeMemory, ref Catalog_totalMemory, ref Catalog_fileInCatalog);

                // Example: a file length of 40,000,000 with 30,000,000 reported free triggers
                // ClearCatalog, which removes every stored waveform, not just the one being
                // replaced.
                if (fs.Length > Catalog_freeMemory)
                {
                    dynamicVsg.Modulation3.ClearCatalog();
                }
            }
            catch (Exception )
            {
                throw new Exception("Failed to to clean the BB Generator");
            }

            try
            {
                agM938x.Modulation.IQ.UploadArbAgilentFile(instrumentFileName, pcFileName);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to download waveform file: " + instrumentFileName + ", " + ex.Message);
            }

            // Upload success is checked in two steps, and this is the first: the driver error
            // queue must report code 0. A nonzero code resets the instrument before throwing.
            agM938x.Utility.ErrorQuery(ref errorcode, ref message);

            if (errorcode != 0)
            {
                agM938x.Utility.Reset();
                throw new Exception("PXI VSG Uploading file: " + instrumentFileName + " failed");
            }

            // The second check requires the catalog listing to contain the name. It is a substring
            // match on the listing text.
            string catalogContent = agM938x.Modulation.CatalogContents();

            if (!catalogContent.Contains(instrumentFileName))
            {
                throw new Exception("PXI VSG Uploading file: " + instrumentFileName + " failed");
            }
            Log.WriteLine(TraceLevel.Info, instrumentFileName + " is downloaded sucessfully");
        }

        public bool ArbEnabled
        {
            set
            {
                // Only false has an effect: playback is stopped and committed with Apply.
                // Assigning true does nothing; playback is started by PlayArb in
                // UpdateModelToInstrument.
                if (!value)
                {
                    agM938x.Modulation3.Stop();
                    agM938x.Apply();
                }
            }
        }

        public override string CheckErrorQueue()
        {
            int numberOfError = 0;
            string errorMessage = string.Empty;

            // Only the message text of the next driver error is returned. Its numeric code is read
            // into a local and dropped.
            agM938x.Utility.ErrorQuery(ref numberOfError, ref errorMessage);

            return errorMessage;
        }

        public void DoPowerSearchOnce()
        {
            double measuredPower = 0;
            double powerError = 0;

            // Power search is switched to manual so that the search below runs once, now.
            // Afterwards the mode stays manual, so PowerSearchMode reads back as Once until Auto
            // is set again.
            agM938x.Calibration.PowerSearch.Mode = AgM938xPowerSearchModeEnum.AgM938xPowerSearchModeManual;
            agM938x.Calibration2.PowerSearch.DoPowerSearch(ref measuredPower, ref powerError);
            // The measured power and power error from the search are fed straight back to the
            // driver, which applies the result.
            agM938x.Calibration2.PowerSearch.UsePowerSearchResult(measuredPower, powerError);
        }

        public void ExecuteDCCalibration()
        {
            // The I/Q alignment at DC is run first, and only then is alignment turned on, so the
            // freshly measured values are the ones in use.
            agM938x.Calibration.IQAlignment.AlignIQAtDC();
            agM938x.Calibration.IQAlignment.Enabled = true;
        }

        public override void Connect(string instrumentAddress)
        {
            // Only the empty string is rejected here. A null address is not caught by this test;
            // it fails later inside the try block and is reported through the common catch.
            if (instrumentAddress == "")
            {
                throw new Exception("Address can not be null");
            }
            // string.Format has no placeholders here, so initOptions is exactly this literal text,
            // passed unchanged to Initialize.
            string initOptions = string.Format("QueryInstrStatus=false, Simulate=false,ShareReferenceVisaSession=1, DriverSetup= Model=,Trace=false");

            string messageInVsg = "";

            try
            {
                agM938x = new Agilent.AgM938x.Interop.AgM938x();
                // CheckModuleCombination fills IVI_DriverSession_Name only when the address equals
                // a session name in the IVI configuration store. The first branch below therefore
                // accepts such logical names, and the second accepts raw addresses containing PXI,
                // :: and INSTR. Anything else, such as TCPIP0::host::INSTR, is refused.
                CheckModuleCombination(instrumentAddress);

                if (IVI_DriverSession_Name != "")
                {
                    agM938x.Initialize(instrumentAddress, true, false, initOptions);
                }
                else if (instrumentAddress.Contains("PXI") && instrumentAddress.Contains("::") && instrumentAddress.Contains("INSTR"))
                {
                    agM938x.Initialize(instrumentAddress, true, false, initOptions);
                }
                else
                {
                    throw new Exception("PXI resource is invalid, can not be indentified");
                }

                if (agM938x.Initialized)
                {
                    // Backplane routing and the sync-output triggers are set up only once per
                    // chassis session. IsChassisReady stays true until ResetChassis runs in Close.
                    if (!IsChassisReady)
                    {
                        SetupTriggerBus();
                        IsChassisReady = true;
                    }
                    // Errors queued during initialization only produce a warning. The errorcode
                    // field is shared with Download, which overwrites it.
                    agM938x.Utility.ErrorQuery(ref errorcode, ref messageInVsg);
                    hardwareResource.UpdateConnection(agM938x);

                    if (errorcode != 0)
                    {
                        Log.WriteLine(TraceLevel.Warning, "Initilized successfully,but " + messageInVsg);
                    }
                    try
                    {
                        // The flag is cleared first so that it stays false when the probe below
                        // throws. Couple uses it to decide whether to show external reference
                        // settings.
                        hasReferenceModule = false;
                        // Next line fails when there is no reference module.
                        var IisLocked = agM938x.Modules.Reference.Locked;
                        hasReferenceModule = true;

                    }
                    catch (Exception )
                    {
                        Log.WriteLine(TraceLevel.Info, "No reference module included");
                    }
                }
                else
                {
                    throw new Exception("Failed to initilize PXI VSG");
                }
            }
            catch (Exception ex)
            {
                // Every failure path lands here, including a missing chassis driver reported by
                // SetupTriggerBus. The hardware resource data is cleared, and the error is
                // rethrown as a new exception that carries only the original message.
                hardwareResource.ClearData();
                throw new Exception(ex.Message);
            }
            Log.WriteLine(TraceLevel.Info, "PXI VSG has been connected");
        }

        public override string GetErrors()
        {
            return string.Empty;
        } 
        public override void Close ()
        {
	        // Output and modulation are switched off and committed with Apply before the driver
	        // session is closed.
	        if (agM938x != null && agM938x.Initialized) 
            {
                agM938x.RF.OutputEnabled = false;
                agM938x.Modulation.Enabled = false;
                agM938x.Apply();

                agM938x.Close();

                if (Log != null) {
                    Log.WriteLine (TraceLevel.Info, "PXI VSG has been disconnected");
                }
            }

	        // resourceDesc is filled only when SetupTriggerBus routed backplane lines or
	        // ResetChassis ran earlier, so an empty value means there are no routes to release.
	        // Errors while clearing are swallowed, so Close still goes on to ResetChassis.
	        if (!String.IsNullOrEmpty (resourceDesc)) {
                // Release session on exit
                try
                {
                    using (KtMTrig ktMTrig = new KtMTrig(resourceDesc, false, false))
                    {

                        ktMTrig.System.Administration.ClearAllRoutesAndReservationsAllClients();
                        System.Threading.Thread.Sleep(200);
                        ktMTrig.Close();
                    }
                }
                catch(Exception )
                {
                }
	        }

            // When the chassis was set up, ResetChassis clears the routes again and lowers
            // IsChassisReady. The next Connect or UpdateModelToInstrument then rebuilds the
            // trigger bus.
            ResetChassis();

        }
        public override bool IsConnected ()
        {
            // A connection counts only when the driver object exists and reports itself
            // initialized.
            if (agM938x == null)
            {
                return false;
            }
            return agM938x.Initialized;
        }

        public override void InitializeRanges(InstrumentModel model)
        {
            var sgModel = model as SignalGeneratorModel;
            if (sgModel == null)
                return;
            if (agM938x == null)
                return;

            double min = 0;
            double max = 0;

            // Frequency, level and sample-clock limits need a live session. When the driver exists
            // but is not initialized, those ranges are left unchanged, while the fixed I/Q limits
            // below are still applied.
            if (agM938x.Initialized)
            {
                agM938x.RF.Limits.Frequency(ref min, ref max);
                Ranges.SetAndClip(sgModel.FrequencySetting, min, max);

                agM938x.RF.Limits.Level(ref min, ref max);
                Ranges.SetAndClip(sgModel.AmplitudeSetting, min, max);

                // Option codes are tested from widest to narrowest, and the first match wins: B16
                // gives 200 MHz, B10 gives 125 MHz and B04 gives 50 MHz. With none of them the
                // sample clock range is not touched. Example: options listing both B04 and B10
                // yield 125 MHz.
                string options = agM938x.System.Options;
                if (options.Contains("B16"))
                {
                    Ranges.SetAndClip(sgModel.SampleClockSetting, 0, 200000000);
                }
                else if (options.Contains("B10"))
                {
                    Ranges.SetAndClip(sgModel.SampleClockSetting, 0, 125000000);
                }
                else if (options.Contains("B04"))
                {
                    Ranges.SetAndClip(sgModel.SampleClockSetting, 0, 50000000);
                }
            }

            // These impairment ranges are constants, not queried from the driver. Delay is bounded
            // at ±400e-9 and skew at ±500e-9.
            Ranges.SetAndClip(sgModel.IOffsetSetting, -25, 25);
            Ranges.SetAndClip(sgModel.QOffsetSetting, -25, 25);
            Ranges.SetAndClip(sgModel.IQGainBalanceSetting, -1, 1);
            Ranges.SetAndClip(sgModel.IQDelaySetting, -400.0e-9, 400.0e-9);
            Ranges.SetAndClip(sgModel.IQSkewSetting, -500.0e-9, 500.0e-9);
            Ranges.SetAndClip(sgModel.QuadratureAngleAdjustmentSetting, -10, 10);
        }

        public override void Reset ()
        {
            // This uses the driver's reset-with-defaults call; the failure paths in Download and
            // UpdateModelToInstrument call Utility.Reset instead.
            agM938x.Utility.ResetWithDefaults();
        }
        /// <summary>
        /// Finds which backplane segment holds each module reported as M9301, M9310 or M9311, and
        /// routes trigger lines between those segments when they differ. It then configures the
        /// generator's own external trigger and sync output.
        /// </summary>
        private void SetupTriggerBus()
        {
            int[] slotNumber = null;
            int needCheckBackPlane = 0;
            string tmp = "";

            agM938x.System.GetModuleSlotAssignments(ref slotNumber);

            Dictionary<string, int> moduleInChassis = new Dictionary<string, int>();

            int pxiSegmentNumber = 0;

            // Each slot maps to a segment by fixed ranges: slots 1 to 6 give segment 1, 7 to 12
            // give 2, 13 to 18 give 3, and any other slot gives 0. Example: a module containing
            // M9311 in slot 9 is recorded as segment 2.
            foreach (int eachslot in slotNumber)
            {
                agM938x.System.GetModuleInformation(eachslot, ref tmp);

                pxiSegmentNumber = 0;

                if (tmp.Contains("M9301"))
                {
                    if (eachslot <= 6)
                    { pxiSegmentNumber = 1; }
                    else if (eachslot <= 12 && eachslot > 6)
                    {
                        pxiSegmentNumber = 2;
                    }
                    else if (eachslot < 19 && eachslot > 12)
                    {
                        pxiSegmentNumber = 3;
                    }
                    // Each module name is a dictionary key, so it can appear at most once; a
                    // second slot with the same name makes Add throw. Slots whose information
                    // matches none of the three names are not recorded.
                    moduleInChassis.Add("M9301", pxiSegmentNumber);
                }
                else if (tmp.Contains("M9310"))
                {
                    if (eachslot <= 6)
                    { pxiSegmentNumber = 1; }
                    else if (eachslot <= 12 && eachslot > 6)
                    {
                        pxiSegmentNumber = 2;
                    }
                    else if (eachslot < 19 && eachslot > 12)
                    {
                        pxiSegmentNumber = 3;
                    }
                    moduleInChassis.Add("M9310", pxiSegmentNumber);
                }
                else if (tmp.Contains("M9311"))
                {
                    if (eachslot <= 6)
                    { pxiSegmentNumber = 1; }
                    else if (eachslot <= 12 && eachslot > 6)
                    {
                        pxiSegmentNumber = 2;
                    }
                    else if (eachslot < 19 && eachslot > 12)
                    {
                        pxiSegmentNumber = 3;
                    }
                    moduleInChassis.Add("M9311", pxiSegmentNumber);
                }
            }

            // The lookups here and below require all three modules to be present; a missing one
            // raises KeyNotFoundException. Routing is needed only when the three segments are not
            // all equal.
            if ((moduleInChassis["M9301"] != moduleInChassis["M9311"]) || (moduleInChassis["M9311"] != moduleInChassis["M9310"]))
            {
                needCheckBackPlane = 1;
            }

            // The chassis number is read even when no routing is needed, because ResetChassis
            // later builds the backplane resource name from it. Failures here include the driver's
            // message in the thrown text.
            try
            {
                // M9028A backplane trigger line configuration calss
                pxiChassisAddress = global::Hardware.HardwareClass.PxiChassisLocationInfo();
                Log.WriteLine("PXI chassis address: " + pxiChassisAddress);
                using (KtMPxiChassis pxiChassis = new KtMPxiChassis(pxiChassisAddress, false, false))
                {
                    ChassisNumber = pxiChassis.System.ChassisNumber;
                    pxiChassis.Close();
                    Log.WriteLine("Chassis Number: " + ChassisNumber);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("failed to initilize PXI chassis, need check whether chassis driver has been installed or nor" + ex.Message);
            }
            // clear old backplane information
            if (needCheckBackPlane != 0)
            {
                try
                {
                    // The trigger manager resource name is built from the chassis number; chassis
                    // 1, for example, gives PXI0::1::BACKPLANE. It is kept in resourceDesc so that
                    // Close can release the routes. All existing routes and reservations for every
                    // client are cleared before new ones are made.
                    resourceDesc = "PXI0::" + ChassisNumber.ToString() + "::BACKPLANE";
                    using (KtMTrig ktMTrig = new KtMTrig(resourceDesc, false, false))
                    {
                        Log.WriteLine("PXI trigger manager initialized");
                        ktMTrig.System.Administration.ClearAllRoutesAndReservationsAllClients();
                        if (moduleInChassis["M9301"] == 1 && moduleInChassis["M9311"] == 2)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 5);
                        }
                        else if (moduleInChassis["M9301"] == 1 && moduleInChassis["M9311"] == 3)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 5);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 5);
                        }
                        else if (moduleInChassis["M9301"] == 2 && moduleInChassis["M9311"] == 1)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 5);
                        }
                        else if (moduleInChassis["M9301"] == 2 && moduleInChassis["M9311"] == 3)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 5);
                        }
                        else if (moduleInChassis["M9301"] == 3 && moduleInChassis["M9311"] == 1)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 5);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 5);
                        }
                        else if (moduleInChassis["M9301"] == 3 && moduleInChassis["M9311"] == 2)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 5);
                        }

                        if (moduleInChassis["M9311"] == 1 && moduleInChassis["M9310"] == 2)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 6);
                        }
                        else if (moduleInChassis["M9311"] == 1 && moduleInChassis["M9310"] == 3)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 6);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 6);
                        }
                        else if (moduleInChassis["M9311"] == 2 && moduleInChassis["M9310"] == 1)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 6);
                        }
                        else if (moduleInChassis["M9311"] == 2 && moduleInChassis["M9310"] == 3)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 6);
                        }
                        else if (moduleInChassis["M9311"] == 3 && moduleInChassis["M9310"] == 1)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 6);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 6);
                        }
                        else if (moduleInChassis["M9311"] == 3 && moduleInChassis["M9310"] == 2)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 6);
                        }

                        if (moduleInChassis["M9311"] == 1)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 1, 2, 2);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 2);
                        }
                        else if (moduleInChassis["M9311"] == 2)
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 2);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 3, 2);
                        }
                        else
                        {
                            ConnectBackplaneTriggerLine(ktMTrig, 3, 2, 2);
                            ConnectBackplaneTriggerLine(ktMTrig, 2, 1, 2);
                        }

                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("failed to initilize PXI backplane" + ex.Message);
                }
            }

            // These settings run whether or not backplane routing happened. The external trigger
            // input is disabled with a holdoff of 16e-9. The sync output goes to front-panel
            // trigger 2 and PXI trigger 2 as a 50e-6 pulse.
            agM938x.Triggers.ExternalTrigger.Enabled = false;
            var frontAndPXI = new AgM938xTriggerEnum[] {AgM938xTriggerEnum.AgM938xTriggerFrontPanelTrigger2, AgM938xTriggerEnum.AgM938xTriggerPXITrigger2};
            agM938x.Triggers2.SynchronizationOutputTrigger2.SetDestinationList (ref frontAndPXI);
            agM938x.Triggers.SynchronizationOutputTrigger.PulseWidth = 50.0e-6;
            agM938x.Triggers.ExternalTrigger.Holdoff = 16.0e-9;
            // markerSyncOutputTrigger is read only here, so a new MarkerSyncOutputTrigger value
            // takes effect only the next time this method runs.
            agM938x.Triggers.SynchronizationOutputTrigger.DataMarker = markerSyncOutputTrigger;
            agM938x.Triggers.SynchronizationOutputTrigger.Type = AgM938xSynchronizationTriggerTypeEnum.AgM938xSynchronizationTriggerTypeDataMarker;
            agM938x.Triggers.SynchronizationOutputTrigger.Enabled = true;
        }
        public override void UpdateModelToInstrument(InstrumentModel model)
        {
            // For EMI in chassis loses sometime
            if (!IsChassisReady)
            {
                SetupTriggerBus();
                IsChassisReady = true;
            }
            try
            {
                // A model that is not a SignalGeneratorModel returns without writing any generator
                // setting, though the trigger bus above may already have been set up.
                var sgModel = model as SignalGeneratorModel;
                if (sgModel == null)
                    return;
                // Always use backplane signal for firmware version 4.8.2 and on
                agM938x.Modules2.Modulator2.StartPlaybackOn10MHzClock = true;

                // RF frequency, level and output enable are committed with their own Apply before
                // the baseband settings are written.
                agM938x.RF.Frequency = sgModel.Frequency;
                agM938x.RF.Level = sgModel.Amplitude;
                agM938x.RF.OutputEnabled = true;

                agM938x.Apply();
                // The impairment values are written even when IQAdjustmentsEnabled is false. The
                // last assignment in this group decides whether the generator uses them.
                agM938x.Modulation.Impairment.IOffset = sgModel.IOffset;
                agM938x.Modulation.Impairment.QOffset = sgModel.QOffset;
                agM938x.Modulation.Impairment.Ratio = sgModel.IQGainBalance;
                agM938x.Modulation.Impairment.QuadratureSkew = sgModel.QuadratureAngleAdjustment;
                agM938x.Modulation.Impairment.Skew = sgModel.IQSkew;
                agM938x.Modulation3.BasebandDelay = sgModel.IQDelay;
                agM938x.Modulation.Impairment.Enabled = sgModel.IQAdjustmentsEnabled;
                if (sgModel.DCCalibrationEnabled)
                    ExecuteDCCalibration();

                // With ALC on, its hold mode tracks on trigger with PXI trigger 7 as the source.
                // The power search below runs only when ALC is off.
                agM938x.ALC.Enabled = sgModel.AlcEnabled;
                if (agM938x.ALC.Enabled)
                {
                    agM938x.ALC.HoldMode = AgM938xALCHoldModeEnum.AgM938xALCHoldModeTrackOnTrigger;
                    agM938x.ALC.TriggerSource = AgM938xTriggerEnum.AgM938xTriggerPXITrigger7;
                }
                // The model keeps scaling in percent while the driver takes a fraction: 80 becomes
                // 0.8.
                agM938x.Modulation.Scale = sgModel.RuntimeScaling / 100.0;
                agM938x.Modulation.SampleRate = sgModel.SampleClock;
                double arbClock = 0;
                double arbPAPR = 0;
                double arbCFR = 0;
                AgM938xMarkerEnum playoutMarkerUsed = AgM938xMarkerEnum.AgM938xMarkerNone;
                AgM938xMarkerEnum playoutNonClippedRegionMarker = AgM938xMarkerEnum.AgM938xMarkerNone;
                // Marker routing is assigned through the properties, whose setters only store the
                // values in the fields that EditArbInformation uses below. Their getters throw, so
                // the values cannot be read back this way.
                MarkerRoutingPulse = sgModel.MarkerRoutingPulse;
                MarkerRoutingAlcHold = sgModel.MarkerRoutingAlcHold;

                // This reads the stored header values of the selected waveform. SelectWaveform
                // must have named it, and Download must have placed it in the catalog.
                agM938x.Modulation.IQ.ArbInformation(CurrentPlayingFile, ref arbClock, ref arbPAPR, ref arbCFR, ref playoutMarkerUsed, ref playoutNonClippedRegionMarker);
                Log.WriteLine(TraceLevel.Info, "RmsPower of " + CurrentPlayingFile + " : " + arbPAPR.ToString());

                // A waveform whose arbPAPR value exceeds 20 is refused; a value of exactly 20 is
                // still played.
                if (arbPAPR > 20)
                {
                    throw new Exception("Signal papr is too big, need use CFR function first");
                }

                // The header is rewritten with the same clock, PAPR and CFR values, but with
                // marker routing taken from the fields. The model's marker settings therefore
                // apply during playback.
                agM938x.Modulation.IQ.EditArbInformation(CurrentPlayingFile, arbClock, arbPAPR, arbCFR, markerRoutingPulse, markerRoutingAlcHold);

                // Playback starts on the event held in playArbStartEvent, which is set through
                // PlayArbStartEvent.
                agM938x.Modulation.PlayArb(CurrentPlayingFile, playArbStartEvent);

                agM938x.Modulation.Enabled = true;
                agM938x.Apply();

                // PowerSearchMode reads the driver's current mode, so any mode other than Auto
                // takes the Once branch and runs a manual search right away.
                if (!agM938x.ALC.Enabled)
                {
                    if (PowerSearchMode == PowerSearchMode.Auto)
                    {
                        agM938x.Calibration.PowerSearch.Mode = AgM938xPowerSearchModeEnum.AgM938xPowerSearchModeAuto;
                    }
                    else
                    {
                        DoPowerSearchOnce();
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                // Any failure resets the instrument before the error is rethrown, with the
                // original message appended.
                agM938x.Utility.Reset();
                throw new Exception("Failed to setup signal generator after uploading file: " + ex.Message);
            }
        }

        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            var sgModel = model as SignalGeneratorModel;
            if (sgModel == null)
                return;

            ClipValues(model);

            sgModel.ModulationAttenuationSetting.Visible = false;
            sgModel.ModulationAttenuationModeSetting.Visible = false;

            var settingsToToggle = new List<Setting>();
            settingsToToggle.Add(sgModel.IOffsetSetting);
            settingsToToggle.Add(sgModel.QOffsetSetting);
            settingsToToggle.Add(sgModel.IQGainBalanceSetting);
            settingsToToggle.Add(sgModel.QuadratureAngleAdjustmentSetting);
            settingsToToggle.Add(sgModel.IQTimingSkewPathSetting);
            settingsToToggle.Add(sgModel.IQSkewSetting);
            settingsToToggle.Add(sgModel.IQDelaySetting);

            // The seven I/Q settings in the list become read-only while I/Q adjustments are
            // disabled, and editable while they are enabled.
            settingsToToggle.ForEach(x => x.ReadOnly = !sgModel.IQAdjustmentsEnabled);
            sgModel.RealtimeAwgnEnabledSetting.Visible = false;
            sgModel.CarrierToNoiseRatioSetting.Visible = false;
            sgModel.CarrierBandwidthSetting.Visible = false;
            sgModel.NoiseBandFactorSetting.Visible = false;
            sgModel.NoiseBandwidthSetting.Visible = false;
            sgModel.TriggerSourceSetting.Visible = false;
            sgModel.ExternalSourceSetting.Visible = false;
            sgModel.ExternalPolaritySetting.Visible = false;
            sgModel.ExternalDelayEnabledSetting.Visible = false;
            sgModel.ExternalDelayTimeSetting.Visible = false;
            sgModel.ContinuousSetting.Visible = false;
            sgModel.SingleTriggerSetting.Visible = false;
            sgModel.SegmentAdvanceSetting.Visible = false;
            sgModel.ExternalSourceSetting.Visible = false;
            sgModel.GatedSetting.Visible = false;
            sgModel.ModulationAttenuationSetting.Visible = false;
            sgModel.ModulationAttenuationModeSetting.Visible = false;
            sgModel.PowerSearchReferenceSetting.Visible = false;
            // The visibility set to true here is overwritten two lines down. The power search mode
            // is shown only when ALC is off and RF output is on.
            sgModel.PowerSearchModeSetting.Visible = true;
            sgModel.PowerSearchModeSetting.ValidValues(PowerSearchMode.Auto, PowerSearchMode.Once);
            sgModel.PowerSearchModeSetting.Visible = !sgModel.AlcEnabled && sgModel.RFOutputEnabled;
            // The session lookup is redone with the model's address, which overwrites the
            // IVI_DriverSession fields that Connect also relies on. External reference settings
            // appear when that session's DriverSetup mentions M9300A or Connect found a reference
            // module. The frequency field appears only while external reference is enabled.
            CheckModuleCombination(sgModel.Address);
            if ((IVI_DriverSession_DriverSetup).Contains("M9300A") || hasReferenceModule)
            {
                sgModel.ExternalReferenceEnabledSetting.Visible = true;
                sgModel.ExternalReferenceFrequencySetting.Visible = sgModel.ExternalReferenceEnabled;
            }
            else
            {
                sgModel.ExternalReferenceEnabledSetting.Visible = false;
                sgModel.ExternalReferenceFrequencySetting.Visible = false;
            }
            sgModel.TriggerTypeSetting.ValidValues(TriggerType.Continuous, TriggerType.Single);
            sgModel.TriggerTypeSetting.Visible = false;
            sgModel.IntChannelCorrectionSetting.Visible = false;
        }
        // To verify module combination so that reference module and option can be viewed and operated correctly
        void CheckModuleCombination(string instumentAddress) 
        {
            // Both results start empty, so a missing address, a missing file, a parse failure or
            // an unmatched address all leave them empty. Every exception is swallowed.
            IVI_DriverSession_Name = "";
            IVI_DriverSession_DriverSetup = "";
            if (instumentAddress == "")
                return;

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Setting XmlResolver to null stops the load from fetching external resources that
                // the document references.
                doc.XmlResolver = null;
                doc.Load(@"C:\ProgramData\IVI Foundation\IVI\IviConfigurationStore.xml");
                System.Xml.XmlElement root = doc.DocumentElement;
                System.Xml.XmlNodeList driverSessions = root.GetElementsByTagName("DriverSessions");
                // Only the first DriverSessions element is searched, because the outer loop always
                // breaks after one pass.
                foreach (System.Xml.XmlNode driverSession in driverSessions)
                {
                    System.Xml.XmlNodeList iviDriverSessions = ((System.Xml.XmlElement)driverSession).GetElementsByTagName("IviDriverSession");
                    foreach (System.Xml.XmlNode iviDriverSession in iviDriverSessions)
                    {
                        foreach (System.Xml.XmlNode child in iviDriverSession)
                        {
                            // Name and DriverSetup are taken from the session's direct children.
                            // When Name equals the address exactly, including case, the loop stops
                            // with both values kept; otherwise both are cleared before the next
                            // session.
                            if (child.Name == "Name") { IVI_DriverSession_Name = child.InnerText; }
                            if (child.Name == "DriverSetup") { IVI_DriverSession_DriverSetup = child.InnerText; }
                        }
                        if (IVI_DriverSession_Name == instumentAddress)
                            break;

                        IVI_DriverSession_Name = "";
                        IVI_DriverSession_DriverSetup = "";
                    }

                    break;
                }
            }
            catch (Exception)
            {
            }
        }
        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {
            // Without a listed option the limit is 20e6. Options come from hardwareResource, not
            // from the driver, and are tested widest first, so B16 wins over B10 and B04.
            double maxSampleclock = 20.0e6;
            
            // B10, Enable arb generation up to 125 MHz instead of 65 MHz.
            // B16, The B16 option for the M9383A modulation bandwidth extension Enables arb generation up to 200 MHz instead of 125 MHz.
            // B04, Enables arb generation up to 50 MHz instead of 20 MHz.
            string options = hardwareResource.Options;
            string waveFormCapabilityError = "";
            if (options.Contains("B16"))
            {
                maxSampleclock = 200.0e6;
            }
            else if (options.Contains("B10"))
            {
                maxSampleclock = 125.0e6;
            }
            else if (options.Contains("B04"))
            {
                maxSampleclock = 50.0e6;
            }
            // Example: with only B04 installed the limit is 50e6, so a 100e6 waveform gets the
            // hint need install option B10 or B16. Both lines are logged and the method throws.
            // Rates at or below the limit return silently.
            if (waveformProfile.SampleRate > maxSampleclock)            
            {
                if (waveformProfile.SampleRate > 50.0e6 && waveformProfile.SampleRate < 125.0e6)
                {
                    waveFormCapabilityError = "need install option B10 or B16";
                }
                else if (waveformProfile.SampleRate > 125.0e6 && waveformProfile.SampleRate < 200.0e6)
                {
                    waveFormCapabilityError = "need install option B16";
                }
                else if (waveformProfile.SampleRate > 200.0e6)
                {
                    waveFormCapabilityError = "";
                }
                Log.WriteLine(TraceLevel.Info, "options " + options + " are installed which only supporting maxmial sample clock " + maxSampleclock/1e6 + " MHz");
                Log.WriteLine(TraceLevel.Info, waveFormCapabilityError);
                throw new Exception("the signal generator sample clock is not enough to play processed waveform");
            }
        }

        #region ISignalGenerator Members
        public bool AlcEnabled
        {
            get
            {
                // Before initialization the getter reports true instead of querying the driver.
                if (!agM938x.Initialized)
                    return true;

                return agM938x.ALC.Enabled;
            }
            set
            {
                // This is the pattern of most setters below: write one driver property, then call
                // Apply.
                agM938x.ALC.Enabled = value;
                agM938x.Apply();
            }
        }

        public double Amplitude
        {
            get
            {
                return agM938x.RF.Level;
            }
            set
            {
                agM938x.RF.Level = value;
                agM938x.Apply();
            }
        }

        public double Frequency
        {
            get
            {
                return agM938x.RF.Frequency;
            }
            set
            {
                agM938x.RF.Frequency = value;
                agM938x.Apply();
            }
        }

        public double IOffset
        {
            get
            {
                return agM938x.Modulation.Impairment.IOffset;
            }
            set
            {
                agM938x.Modulation.Impairment.IOffset = value;
                agM938x.Apply();
            }
        }

        public bool IQAdjustmentsEnabled
        {
            get
            {
                return agM938x.Modulation.Impairment.Enabled;
            }
            set
            {
                agM938x.Modulation.Impairment.Enabled = value;
                agM938x.Apply();
            }
        }

        public double IQGainBalance
        {
            get
            {
                return agM938x.Modulation.Impairment.Ratio;
            }
            set
            {
                agM938x.Modulation.Impairment.Ratio = value;
                agM938x.Apply();
            }
        }

        public double IQSkew
        {
            get
            {
                return agM938x.Modulation.Impairment.Skew;
            }
            set
            {
                agM938x.Modulation.Impairment.Skew = value;
                agM938x.Apply();
            }
        }

        public double IQDelay
        {
            get
            {
                return agM938x.Modulation3.BasebandDelay;
            }
            set
            {
                agM938x.Modulation3.BasebandDelay = value;
                agM938x.Apply();
            }
        }

        public InstrumentModelNumber InstrumentModelNumber
        {
            get
            {
                // The model number is fixed at M9381A whatever hardware is connected; assigning it
                // throws.
                return InstrumentModelNumber.M9381A;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public Agilent.AgM938x.Interop.MarkerRouting MarkerRoutingAlcHold
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                // The stored value is written into the waveform header by UpdateModelToInstrument
                // through EditArbInformation. Reading this property throws.
                markerRoutingAlcHold = value;
            }
        }

        public Agilent.AgM938x.Interop.MarkerRouting MarkerRoutingPulse
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                // Like the ALC hold routing, this value only reaches the hardware through
                // EditArbInformation during UpdateModelToInstrument.
                markerRoutingPulse = value;
            }
        }

        public Agilent.AgM938x.Interop.MarkerRouting MarkerSyncOutputTrigger
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                // This value is used only when SetupTriggerBus configures the sync output.
                markerSyncOutputTrigger = value;
            }
        }

        public bool ModulationEnabled
        {
            get
            {
                return agM938x.Modulation.Enabled;
            }
            set
            {
                agM938x.Modulation.Enabled = value;
                agM938x.Apply();
            }
        }

        public PowerSearchMode PowerSearchMode
        {
            get
            {
                // Any driver mode other than Auto reads back as Once.
                if (agM938x.Calibration.PowerSearch.Mode == AgM938xPowerSearchModeEnum.AgM938xPowerSearchModeAuto)
                {
                    return PowerSearchMode.Auto;
                }
                return PowerSearchMode.Once;
            }
            set
            {
                // Once maps to manual mode; the manual search itself is run by DoPowerSearchOnce.
                if (value == PowerSearchMode.Auto)
                {
                    agM938x.Calibration.PowerSearch.Mode = AgM938xPowerSearchModeEnum.AgM938xPowerSearchModeAuto;
                }
                else
                {
                    agM938x.Calibration.PowerSearch.Mode = AgM938xPowerSearchModeEnum.AgM938xPowerSearchModeManual;
                }
            }
        }

        public void Preset()
        {
            throw new NotImplementedException();
        }

        public double QOffset
        {
            get
            {
                return agM938x.Modulation.Impairment.QOffset;
            }
            set
            {
                agM938x.Modulation.Impairment.QOffset = value;
                agM938x.Apply();
            }
        }

        public double QuadratureAngleAdjustment
        {
            get
            {
                return agM938x.Modulation.Impairment.QuadratureSkew;
            }
            set
            {
                agM938x.Modulation.Impairment.QuadratureSkew = value;
                agM938x.Apply();
            }
        }

        public byte[] QueryFileBytes(string fileName)
        {
            throw new NotImplementedException();
        }

        public string QuerySelectedFileName()
        {
            // Returns the name stored by SelectWaveform, which is empty until one is selected.
            return CurrentPlayingFile;
        }

        public bool RFOutputEnabled
        {
            get
            {
                return agM938x.RF.OutputEnabled;
            }
            set
            {
                agM938x.RF.OutputEnabled = value;
                agM938x.Apply();
            }
        }

        public bool ExternalReferenceEnabled
        {
            get
            {
                // Both accessors need an initialized driver and throw otherwise. Setting the value
                // also waits for the reference to lock, and throws if it does not.
                if (agM938x != null)
                {
                    if (agM938x.Initialized)
                    {
                        return agM938x.Modules.Reference.ExternalReferenceEnabled;
                    }
                    else
                    {
                        throw new Exception("Pxi Vsg not initilized");
                    }
                }
                else
                {
                    throw new Exception("no available Pxi Vsg, please check");
                }
            }
            set
            {
                if (agM938x != null)
                {
                    if (agM938x.Initialized)
                    {
                        agM938x.Modules.Reference.ExternalReferenceEnabled = value;
                        agM938x.Apply();
                        CheckReferenceLockStatus();
                    }
                    else
                    {
                        throw new Exception("Pxi Vsg not initilized");
                    }
                }
                else
                {
                    throw new Exception("no available Pxi Vsg, please check");
                }
            }
        }

        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            if (agM938x != null)
            {
                if (agM938x.Initialized)
                {
                    // Besides the external reference enable and frequency, this also initializes
                    // the synchronization clocks. All of it is committed with one Apply, after
                    // which the method waits for lock.
                    agM938x.Modules.Reference.ExternalReferenceEnabled = externelReferenceEnabled;
                    agM938x.Modules.Reference.ExternalReferenceFrequency = externelRerenceSignalFrequency;
                    //set backplane to 10 MHz internal Reference signa
                    agM938x.Modules2.Reference2.BackPlaneReferenceEnabled = true;
                    agM938x.MultiChannelSync.InitializeSynchronizationClocks();

                    agM938x.Apply();
                    CheckReferenceLockStatus();
                    
                }
                else
                {
                    throw new Exception("Pxi Vsg not initilized");
                }
            }
            else
            {
                throw new Exception("no available Pxi Vsg, please check");
            }
        }
        void CheckReferenceLockStatus()
        {
            // The lock flag is polled up to five times with a 100 ms sleep before each check, so
            // the wait lasts at most about 500 ms. A final read decides the outcome, and failure
            // throws.
            int EmcRetryTime = 5;
            do
            {
                System.Threading.Thread.Sleep(100);
                EmcRetryTime--;
            } while (!agM938x.Modules.Reference.Locked && EmcRetryTime > 0);
            if (!agM938x.Modules.Reference.Locked)
            {
                throw new Exception("failed to lock reference signal");

            }
            Log.WriteLine("reference signal locked successfully");
            
        }

        public double ExternalReferenceFrequency
        {
            get
            {
                if (agM938x != null)
                {
                    if (agM938x.Initialized)
                    {
                        return agM938x.Modules.Reference.ExternalReferenceFrequency;
                    }
                    else
                    {
                        throw new Exception("Pxi Vsg not initilized");
                    }
                }
                else
                {
                    throw new Exception("no available Pxi Vsg, please check");
                }
            }
            set
            {
                if (agM938x != null)
                {
                    if (agM938x.Initialized)
                    {
                        // Changing the frequency re-runs the lock wait. An unlockable frequency
                        // throws after the driver value has already been applied.
                        agM938x.Modules.Reference.ExternalReferenceFrequency = value;
                        agM938x.Apply();
                        CheckReferenceLockStatus();
                    }
                    else
                    {
                        throw new Exception("Pxi Vsg not initilized");
                    }
                }
                else
                {
                    throw new Exception("no available Pxi Vsg, please check");
                }
            }
        }

        /// <summary>
        /// The directory argument is not used.
        /// </summary>
        public void RemoveFiles(string directory)
        {
            // This deletes all arbs, not only the waveform segments referenced by the enabled waveforms.
            agM938x.Modulation.ClearCatalog();
        }

        public double RuntimeScaling
        {
            get
            {
                // Converts between the driver's fraction and the percent used by callers: a scale
                // of 0.5 reads as 50, and setting 75 writes 0.75.
                return agM938x.Modulation.Scale * 100.0;
            }
            set
            {
                agM938x.Modulation.Scale = value * .01;
                agM938x.Apply();
            }
        }

        public double SampleClock
        {
            get
            {
                return agM938x.Modulation.SampleRate;
            }
            set
            {
                agM938x.Modulation.SampleRate = value;
                agM938x.Apply();
            }
        }

        public TriggerType TriggerType
        {
            get 
            {
                // Any playback mode other than continuous is reported as Single.
                if (agM938x.Modulation.PlaybackMode == AgM938xModulationPlaybackModeEnum.AgM938xModulationPlaybackModeContinuous)
                {
                    return TriggerType.Continuous;
                }
                return TriggerType.Single;
            }
            set 
            {
                if (value == TriggerType.Continuous)
                {
                    agM938x.Modulation.PlaybackMode = AgM938xModulationPlaybackModeEnum.AgM938xModulationPlaybackModeContinuous;

                }
                else
                {
                    agM938x.Modulation.PlaybackMode = AgM938xModulationPlaybackModeEnum.AgM938xModulationPlaybackModeSingle;

                }
            }
        }
        /// <summary>
        /// This start event is passed to PlayArb in UpdateModelToInstrument; it reaches the driver
        /// only then.
        /// </summary>
        public AgM938xStartEventEnum PlayArbStartEvent
        {
            get { return playArbStartEvent; }
            set { playArbStartEvent = value; }
        }
        #endregion

        /// <summary>
        /// Holds the name recorded by SelectWaveform, which UpdateModelToInstrument plays.
        /// </summary>
        string CurrentPlayingFile = "";
        /// <summary>
        /// Filled by CheckModuleCombination from the matching session in the IVI configuration
        /// store. Both fields are empty when the address matched no session.
        /// </summary>
        string IVI_DriverSession_Name = "";
        string IVI_DriverSession_DriverSetup = "";
        string message = string.Empty;
        /// <summary>
        /// True after SetupTriggerBus has configured the chassis; ResetChassis clears it.
        /// </summary>
        bool IsChassisReady;
        /// <summary>
        /// The single driver session used by every hardware member; it is null until the first
        /// Connect.
        /// </summary>
        Agilent.AgM938x.Interop.AgM938x agM938x;
        string pxiChassisAddress = string.Empty;
        /// <summary>
        /// The backplane trigger manager resource name, set by SetupTriggerBus and ResetChassis and
        /// used by Close.
        /// </summary>
        string resourceDesc = string.Empty;
        /// <summary>
        /// Read from the chassis driver in SetupTriggerBus; ResetChassis builds the resource name
        /// from it.
        /// </summary>
        int ChassisNumber;
        /// <summary>
        /// Set by the reference-module probe in Connect and read by Couple.
        /// </summary>
        bool hasReferenceModule;
        PxiHardwareResource hardwareResource = new PxiHardwareResource();
        string selectedFileName = "";
        /// <summary>
        /// The last driver error code, written by ErrorQuery in Connect and Download.
        /// </summary>
        private int errorcode = 0;
        /// <summary>
        /// Default marker routings, kept as raw enum values until the marker properties replace
        /// them.
        /// </summary>
        private Agilent.AgM938x.Interop.MarkerRouting markerRoutingAlcHold = (Agilent.AgM938x.Interop.MarkerRouting)3;
        private Agilent.AgM938x.Interop.MarkerRouting markerRoutingPulse = (Agilent.AgM938x.Interop.MarkerRouting)4;
        private Agilent.AgM938x.Interop.MarkerRouting markerSyncOutputTrigger = (Agilent.AgM938x.Interop.MarkerRouting)1;
        private AgM938xStartEventEnum playArbStartEvent; 
        public override void Dispose()
        {
            // Only finalization is suppressed here; the driver session and chassis routes are
            // released in Close.
            GC.SuppressFinalize(this);
        }
        protected override void Dispose(bool disposing)
        {
        }
        /// <summary>
        /// Joins one trigger line between two segments. Each end is reserved only when
        /// GetLineInformation reports its status as 0, and the route then runs from the source
        /// segment's line to the same line number on the destination. Only a routing failure is
        /// rewrapped with the line number; reservation errors propagate unchanged.
        /// </summary>
        void ConnectBackplaneTriggerLine(KtMTrig ktMTrig, int SourceSegment, int DestSegment, int triggerLine)
        {
            int lineUsageCategory = -1;
            int segmentNumber = -1;
            int ResourceClass = -1;
            string resourceDescriptor = string.Empty;

            int lineStatus = - 1;

            // configure source trigger bus
            ktMTrig.PXI9.GetLineInformation(SourceSegment, triggerLine, out lineStatus, out lineUsageCategory, out segmentNumber, out resourceDescriptor);
            if (lineStatus == 0)
                ktMTrig.PXI9.SetReservation(SourceSegment, triggerLine, 1);

            // configure destination trigger bus                                
            ktMTrig.PXI9.GetLineInformation(DestSegment, triggerLine, out lineStatus, out lineUsageCategory, out segmentNumber, out resourceDescriptor);
            if (lineStatus == 0)
                ktMTrig.PXI9.SetReservation(DestSegment, triggerLine, 1);

            try
            {
                ktMTrig.PXI9.SetRoute(SourceSegment, triggerLine, DestSegment, triggerLine);
            }
            catch (Exception ex)
            {
                throw new Exception("failed to route PXI trigger line " + triggerLine + ", " + ex.Message);
            }
        }
        void ResetChassis()
        {
            // This runs only after a successful chassis setup. It rebuilds the backplane resource
            // name from ChassisNumber, clears all routes and reservations for all clients, and
            // logs rather than throws on failure. IsChassisReady is lowered either way, so setup
            // is repeated on next use.
            if (IsChassisReady)
            {
                try
                {
                    resourceDesc = "PXI0::" + ChassisNumber.ToString() + "::BACKPLANE";

                    using (KtMTrig ktMTrig = new KtMTrig(resourceDesc, false, false))
                    {
                        Log.WriteLine("PXI trigger manager initialized");
                        ktMTrig.System.Administration.ClearAllRoutesAndReservationsAllClients();

                        Log.WriteLine("PXI chassis trigger reset");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex.Message);
                }
                IsChassisReady = false;
            }
        }
	}
}
