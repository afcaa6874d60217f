/*
 * Exposes the PXI vector signal generator as an Instrument and ISignalGenerator, exported through
 * MEF so the host can discover it, and passes nearly every call straight to members of M942X.
 * M942xVsa forwards to the same M942X members, so both classes report the same hardware resource,
 * connection state and external-reference settings. This class keeps little state of its own:
 * referenceModuleAddress, which Connect hands on; the PA duty cycle and burst-shaping values,
 * which are pushed during UpdateModelToInstrument; and the name of the last selected waveform.
 * Connect reads referenceModuleAddress, so that property must be assigned before connecting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Keysight.KtM9420.Interop;
using Agilent.AgM9300.Interop;

namespace SignalStudio.PxiInstruments
{
    [Export(typeof(Instrument))]
    public class M942XVsg : Instrument, ISignalGenerator
    {
        # region Private Data


        /// <summary>
        /// Kept locally and copied to M942X only inside UpdateModelToInstrument, so a new value
        /// takes effect at the next model update, not when it is set.
        /// </summary>
        public double PAEnableDutyCycle
        {
            get;
            set;
        }
        /// <summary>
        /// Like PAEnableDutyCycle, this is held here until UpdateModelToInstrument copies it to
        /// M942X.BurstShappingMask.
        /// </summary>
        public bool BurstShappingMasking
        {
            get;
            set;
        }

        private bool isConnected;
        private string message = string.Empty;
        private bool externalReferenceEnabled = false;
        private string ktM9421InstrumentName = "  ";
        private MarkerRouting markerSyncOutputTrigger = MarkerRouting.GlobalSyncBurstSlot;


        # endregion



        # region Constructors

        public M942XVsg() { }

        public M942XVsg(string address) { }

        /// <summary>
        /// Sets an 8000 ms timeout; the parameterless and address constructors leave TimeoutInMS
        /// untouched.
        /// </summary>
        public M942XVsg(HardwareResource resource)
            : base(resource)
        {
            TimeoutInMS = 8000;
        }

        # endregion

        /// <summary>
        /// Returns M942X's resource, not the one given to the constructor, so this generator and
        /// M942xVsa hand out the same object.
        /// </summary>
        public override HardwareResource HardwareResource
        {
            get { return M942X.HardwareResource; }
        }
        /// <summary>
        /// Read by Connect and passed to M942X.Connect, so it has to be set before Connect is
        /// called.
        /// </summary>
        public string referenceModuleAddress
        {
            get;
            set;
        }
        public override void Trig()
        {
            //Instrument arbTrigger isn't supported for M942AVSG downloaded waveforms 
        }
        /// <summary>
        /// Returns true only when the model is a SignalGeneratorModel and the instrument's
        /// upper-cased model number contains ktM9421InstrumentName. Any other model type is
        /// rejected before the instrument is looked at.
        /// </summary>
        public override bool IsMatch(InstrumentModel model, Instrument instrument)
        {
            var m = model as SignalGeneratorModel;
            if (m == null)
                return false;
            if (instrument.HardwareResource.ModelNumber.ToUpper().Contains(ktM9421InstrumentName))
                return true;
            return false;
        }

        /// <summary>
        /// Answers from the M942X connection flag alone; name and timeoutInMS are ignored.
        /// </summary>
        public override bool CheckConnection(string name = "", int timeoutInMS = -1)
        {
            return M942X.IsConnected;
        }

        # region Instrument Subroutines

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

        /// <summary>
        /// The name is cached only after M942X.SelectWaveform returns. If that call throws, the
        /// cached name keeps its old value; otherwise the method returns true.
        /// </summary>
        public bool SelectWaveform(string fileName)
        {
            M942X.SelectWaveform(fileName);
            selectedFileName = fileName;
            return true;
        }
        public void Download(string pcFileName, string instrumentFileName)
        {
            M942X.Download(pcFileName, instrumentFileName);
        }

        /// <summary>
        /// Write-only: the value goes to M942X, and nothing here reads it back.
        /// </summary>
        public bool ArbEnabled
        {
            set
            {
                M942X.ArbEnabled = value;
            }
        }
        public override string CheckErrorQueue()
        {
            string errorMessage = M942X.CheckErrorQueue();
            return errorMessage;
        }

        /// <summary>
        /// The option check runs only after the connection call returns, using the reference module
        /// address and this instrument's Log passed to Connect.
        /// </summary>
        public override void Connect(string instrumentAddress)
        {
            M942X.Connect(instrumentAddress, referenceModuleAddress, Log);
            M942X.CheckOption();
        }

        public override string GetErrors()
        {
            return string.Empty;
        }

        public override void Close()
        {
            M942X.Close();
        }
        public override bool IsConnected()
        {
            return M942X.IsConnected;
        }

        /// <summary>
        /// Fills the inherited Ranges from the model through M942X's generator-side range setup.
        /// </summary>
        public override void InitializeRanges(InstrumentModel model)
        {

            M942X.InitializeVsgRanges(model, Ranges);
        }


        public override void Reset()
        {
            M942X.Reset();
        }


        /// <summary>
        /// Both local values are written to M942X before UpdateVsgModelToInstrument, so they are
        /// already in place when the model update runs.
        /// </summary>
        public override void UpdateModelToInstrument(InstrumentModel model)
        {
            M942X.BurstShappingMask = BurstShappingMasking;
            M942X.PAEnableDutyCycle = PAEnableDutyCycle;
            M942X.UpdateVsgModelToInstrument(model);

        }


        # region Property Grid

        /// <summary>
        /// A model that is not a SignalGeneratorModel returns before ClipValues, so it is neither
        /// clipped nor changed. For generator models, clipping happens first. The first list then
        /// makes the reference, IQ delay, gain balance and module address settings visible, and the
        /// second list hides the rest.
        /// </summary>
        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            var generator = model as SignalGeneratorModel;
            if (generator == null)
                return;

            ClipValues(model);
            new List<Setting>
                {
                    generator.ExternalReferenceEnabledSetting,
                    generator.ExternalReferenceFrequencySetting,
                    generator.IQDelaySetting,
                    generator.IQGainBalanceSetting,
                    generator.ReferenceModuleAddressSetting,
                    


                }.ForEach(x => x.Visible = true);
            new List<Setting>
                {
                    generator.ModulationAttenuationSetting,
                    generator.ModulationAttenuationModeSetting,
                    generator.IQAdjustmentsEnabledSetting,
                    generator.IOffsetSetting,
                    generator.QOffsetSetting,
                    generator.QuadratureAngleAdjustmentSetting,
                    generator.IQTimingSkewPathSetting,
                    generator.IQSkewSetting,
                    generator.RealtimeAwgnEnabledSetting,
                    generator.CarrierToNoiseRatioSetting,
                    generator.CarrierBandwidthSetting,
                    generator.NoiseBandFactorSetting,
                    generator.NoiseBandwidthSetting,
                    generator.TriggerSourceSetting,
                    generator.ExternalSourceSetting,
                    generator.ExternalPolaritySetting,
                    generator.ExternalDelayEnabledSetting,
                    generator.ExternalDelayTimeSetting,
                    generator.ContinuousSetting,
                    generator.SingleTriggerSetting,
                    generator.SegmentAdvanceSetting,
                    generator.ExternalSourceSetting,
                    generator.GatedSetting,

                    generator.ModulationAttenuationSetting,
                    generator.ModulationAttenuationModeSetting,
                    generator.PowerSearchReferenceSetting,
                    generator.PowerSearchModeSetting,
                    generator.TriggerTypeSetting,
                    generator.IntChannelCorrectionSetting,
                    generator.AlcEnabledSetting,
                    generator.MarkerRoutingPulseSetting,
                    generator.MarkerRoutingAlcHoldSetting,
                    generator.DCCalibrationEnabledSetting



                }.ForEach(x => x.Visible = false);

            // This runs after the lists and so has the final say. For example, with
            // ExternalReferenceEnabled false, the frequency setting ends up hidden even though the
            // first list made it visible.
            generator.ExternalReferenceFrequencySetting.Visible = generator.ExternalReferenceEnabled;
        }

        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {
            M942X.CheckWaveformCapabilityOfVsg(waveformProfile);
        }
        # endregion
        #endregion

        # region ISignalGenerator Interface

        # region ISignalGenerator Properties

        public double Amplitude
        {
            get { return M942X.Amplitude; }
            set { M942X.Amplitude = value; }
        }
        /// <summary>
        /// Maps to M942X.SourceFrequency, which is kept apart from the ReceiverFrequency that
        /// M942xVsa tunes.
        /// </summary>
        public double Frequency
        {
            get { return M942X.SourceFrequency; }
            set { M942X.SourceFrequency = value; }
        }

        public double IQGainBalance
        {
            get { return M942X.IQGainBalance; }
            set { M942X.IQGainBalance = value; }
        }

        public double IQDelay
        {
            get { return M942X.IQDelay; }
            set { M942X.IQDelay = value; }
        }


        public MarkerRouting MarkerSyncOutputTrigger
        {
            set
            {
                markerSyncOutputTrigger = value;
            }
        }





        /// <summary>
        /// Holds the last name passed to SelectWaveform. It starts empty.
        /// </summary>
        private string selectedFileName = "";
        /// <summary>
        /// Reports the cached name, not a value read from the hardware, so it stays empty until
        /// SelectWaveform has succeeded once.
        /// </summary>
        public string QuerySelectedFileName()
        {
            return selectedFileName;
        }

        public bool RFOutputEnabled
        {
            get { return M942X.RFOutputEnabled; }
            set { M942X.RFOutputEnabled = value; }
        }
        /// <summary>
        /// This is the same M942X member that M942xVsa.ExternalReferenceEnabled uses, so a change
        /// through either instrument shows up in the other.
        /// </summary>
        public bool ExternalReferenceEnabled
        {
            get { return M942X.ExternalReferenceEnabled; }
            set { M942X.ExternalReferenceEnabled = value; }
        }
        /// <summary>
        /// Both arguments go to M942X unchanged.
        /// </summary>
        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            M942X.CheckReferenceLockedStatus(externelReferenceEnabled, externelRerenceSignalFrequency);
        }
        public double ExternalReferenceFrequency
        {
            get { return M942X.ExternalReferenceFrequency; }
            set { M942X.ExternalReferenceFrequency = value; }
        }

        public void RemoveFiles(string directory)
        {
            M942X.RemoveFiles(directory);
        }

        /// <summary>
        /// Converts between percent here and a fraction in M942X. Setting 80 stores 0.8, and a
        /// stored 0.8 reads back as 80, within floating-point rounding.
        /// </summary>
        public double RuntimeScaling
        {
            get { return M942X.RuntimeScaling * 100; }
            set { M942X.RuntimeScaling = value * 0.01; }
        }

        public double SampleClock
        {
            get { return M942X.SampleClock; }
            set { M942X.SampleClock = value; }
        }

        # endregion ISignalGenerator properties


        # endregion ISignalGenerator Interface
        /// <summary>
        /// Only suppresses finalization, and Dispose(bool) does nothing. The M942X connection stays
        /// open until Close is called.
        /// </summary>
        public override void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        protected override void Dispose(bool disposing) { }
    }
}
