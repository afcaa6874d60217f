/*
 * Exposes the PXI vector signal analyzer as an Instrument and ISignalAnalyzer, exported through
 * MEF, and forwards connection, tuning, capture, power and ACP calls to members of M942X. It
 * shares those members with M942XVsg, so the hardware resource, connection state and
 * external-reference settings are common to both instruments. AutoRange is the one piece of logic
 * of its own: it measures IQ power over a window derived from sample count and rate, keeps the
 * average and PAPR, and feeds them to AdjustRange. Several ISignalAnalyzer members are implemented
 * explicitly and route to the same M942X calls as their public counterparts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Keysight.KtM9420.Interop;
using Agilent.AgM9300.Interop;

namespace SignalStudio.PxiInstruments
{
    [Export(typeof(Instrument))]
    public class M942xVsa : Instrument, ISignalAnalyzer
    {
        # region Private Data

        private const int TriggerTimeOut = 10000; // milliseconds

        # region ShareD Data in M942X

        private IKtM9420Ex2 ktM9420;
        private AgM9300 agM9300;
        private string CurrentPlayingFile = "";
        private string IVI_DriverSession_Name = "";
        private string IVI_DriverSession_DriverSetup = "";
        private string message = string.Empty;
        private bool hasReferenceModule  = false;
        private int errorcode;
        private string ktM9421InstrumentName = "  ";
        private double sampleRate;
        private double scaleFactor;
        private double rmsPower;
        private string vXTAddress = "";
        private double refLevelForIQMeasure = 30;
        private double refLevelForACPMeasure = 30;
        private int REF_POWER_BUFFER = 3;
        private double refPapr = 0;
        private double[] fftData;
        private double averagePower;
        private double papr;
        private DoubleSetting IQAcquisition_Limits_OffsetFrequency = new DoubleSetting("IQAcquisition.Limits.OffsetFrequency");
        private DoubleSetting IQAcquisitionLimits_Samples = new DoubleSetting("IQAcquisitionLimits.Samples");
        private DoubleSetting RFLimits_IFBandwidth = new DoubleSetting("RFLimits.IFBandwidth");
        private DoubleSetting RFLimits_Power = new DoubleSetting("RFLimits.Power");
        private DoubleSetting PowerAcquisitionLimits_BandWidth = new DoubleSetting("PowerAcquisitionLimits.Bandwidth");
        private DoubleSetting PowerAcquisitionLimits_OffsetFrequency = new DoubleSetting("PowerAcquisitionLimits.OffsetFrequency ");
        private DoubleSetting PowerAcquisitionLimits_Duration = new DoubleSetting("PowerAcquisitionLimits.Duration");




        # endregion ShareD Data in M942X

        # endregion Private Data


        # region Instrument SubRoutines

        /// <summary>
        /// Returns the same M942X resource that M942XVsg returns.
        /// </summary>
        public override HardwareResource HardwareResource
        {
            get { return M942X.HardwareResource; }
        }
        /// <summary>
        /// Passed to M942X.Connect, so it must be assigned before Connect is called.
        /// </summary>
        public string referenceModuleAddress
        {
            get;
            set;
        }
        /// <summary>
        /// Connects with the reference module address and Log, and checks options only after the
        /// connection call has returned.
        /// </summary>
        public override void Connect(string instrumentAddress)
        {
            M942X.Connect(instrumentAddress, referenceModuleAddress,Log);
            M942X.CheckOption();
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
        # endregion  Instrument SubRoutines

        # region ISingalAnalyzer Subroutines

        /// <summary>
        /// Fills the inherited Ranges from the model through M942X's analyzer-side range setup.
        /// </summary>
        public override void InitializeRanges(InstrumentModel model)
        {

            M942X.InitializeVsaRanges(model, Ranges);
        }

        /// <summary>
        /// The explicit ISignalAnalyzer.AdjustRange calls this static method. An explicitly
        /// implemented member cannot be reached by its simple name, so that call does not recurse.
        /// </summary>
        private static bool AdjustRange(double Power, double papr)
        {
           
            return M942X.AdjustRange(Power, papr);           
        }


        public Complex[] Capture(int numberOfSamples)
        {
            return M942X.Capture(numberOfSamples);
        }

        /// <summary>
        /// ClipValues runs before the type check, so the model is clipped even when it is not a
        /// SignalAnalyzerModel. Only analyzer models then get their settings adjusted.
        /// </summary>
        public override void Couple(InstrumentModel model, Setting currentSetting)
        {
            ClipValues(model);
            var m = model as SignalAnalyzerModel;
            if (m == null) return;
            m.TriggerSourceSetting.ReadOnly = false;
            // Limits the trigger source to immediate, external falling edge and external rising
            // edge.
            m.TriggerSourceSetting.ValidValues(SATriggerSource.Immediate, SATriggerSource.ExternalFallingEdge, SATriggerSource.ExternalRisingEdge);
            m.ExternalReferenceEnabledSetting.Visible = true;
            // The frequency setting is shown only while the external reference is enabled, while
            // the enable setting itself is always shown and editable.
            m.ExternalReferenceFrequencySetting.Visible = m.ExternalReferenceEnabled;
            m.ExternalReferenceEnabledSetting.ReadOnly = false;
            m.ExternalReferenceFrequencySetting.ReadOnly = false;
            m.ReferenceModuleAddressSetting.Visible = true;


        }

        public override void CheckReferenceLockedStatus(bool externelReferenceEnabled, double externelRerenceSignalFrequency)
        {
            M942X.CheckReferenceLockedStatus(externelReferenceEnabled, externelRerenceSignalFrequency);
        }

        public bool ExternalReferenceEnabled
        {
            get { return M942X.ExternalReferenceEnabled; }
            set { M942X.ExternalReferenceEnabled = value; }
        }
        public double ExternalReferenceFrequency
        {
            get { return M942X.ExternalReferenceFrequency; }
            set { M942X.ExternalReferenceFrequency = value; }
        }
        /// <summary>
        /// Tunes M942X.ReceiverFrequency, which is kept apart from the SourceFrequency that the
        /// generator sets.
        /// </summary>
        public double Frequency
        {
            get { return M942X.ReceiverFrequency; }
            set { M942X.ReceiverFrequency = value; }
        }


        /// <summary>
        /// Every ref argument goes by reference to M942X.CalculateACP, so whatever it assigns to
        /// span, rbw, sweepTime, refPower, Result or traceData reaches the caller.
        /// </summary>
        public void CalculateACP(Dictionary<double, double> offsets, ref double span, ref double rbw, ref double sweepTime, ref double refPower, ref Dictionary<double, double> Result, ref double[] traceData)
        {
            M942X.CalculateACP(offsets, ref  span, ref rbw, ref sweepTime, ref refPower, ref Result, ref traceData);

        }
        public double SampleRate
        {
            get { return M942X.SampleRate; }
            set { M942X.SampleRate = value; }
        }
        public double TriggerDelay
        {
            get { return M942X.TriggerDelay; }
            set { M942X.TriggerDelay = value; }

        }
        public SATriggerSource TriggerSource
        {
            get { return M942X.TriggerSource; }
            set { M942X.TriggerSource = value; }

        }

        public override void Reset()
        {
           
        }

        public int CaptureLength
        {
            get;
            set;
        }
        /// <summary>
        /// The result is returned as an opaque object. AutoRange reads its average and papr members
        /// at run time.
        /// </summary>
        public object MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            object resultObj = M942X.MeasureIQWaveformPower(sampleRate,measureTime);
            return resultObj;
        }

        public override void CheckWaveformCapability(WaveformProfile waveformProfile)
        {
            M942X.CheckWaveformCapabilityOfVsa(waveformProfile);
        }

        /// <summary>
        /// Passes M942X's integer result through unchanged.
        /// </summary>
        public override int CheckAcpCapability(AcpParameter aCPParameter)
        {
            int result = M942X.CheckAcpCapability(aCPParameter);
            return result;
        }

        # endregion ISingalAnalyzer SubRoutine



        # region ISignalAnalyzer Interface


        /// <summary>
        /// Because sampleRate is a double, numberOfSamples / sampleRate is floating-point division:
        /// 100000 samples at 50e6 gives a 0.002 s window. A sampleRate of zero yields infinity
        /// rather than an exception.
        /// </summary>
        bool ISignalAnalyzer.AutoRange(double sampleRate, int numberOfSamples)
        {
            double measureTime = numberOfSamples / sampleRate;
            object iqWavefromPowerObj = MeasureIQWaveformPower(sampleRate, measureTime);
            // These reads are bound at run time, so a result object with no average or papr member
            // throws a RuntimeBinderException here. The values are kept in refLevelForIQMeasure
            // and refPapr.
            refLevelForIQMeasure = ((dynamic)iqWavefromPowerObj).average;
            refPapr = ((dynamic)iqWavefromPowerObj).papr;

            // The outcome of AdjustRange is not passed on; the method returns true whenever it
            // gets past this call.
            AdjustRange(refLevelForIQMeasure, refPapr);

            return true;
        }

        bool ISignalAnalyzer.AdjustRange(double Power, double papr)
        {
            return AdjustRange(Power, papr);
        }

        /// <summary>
        /// Goes to the same M942X.Capture as the public Capture.
        /// </summary>
        Complex[] ISignalAnalyzer.Capture(int numberOfSamples)
        {
            Complex[] result = M942X.Capture(numberOfSamples);
            return result;
        }

        /// <summary>
        /// Goes to the same M942X call as the public MeasureIQWaveformPower.
        /// </summary>
        object ISignalAnalyzer.MeasureIQWaveformPower(double sampleRate, double measureTime)
        {
            object result = M942X.MeasureIQWaveformPower(sampleRate, measureTime);
            return result;
        }


        # endregion



        public override object Clone()
        {
            return this;
        }
        /// <summary>
        /// Only suppresses finalization, and Dispose(bool) does nothing; Close is what ends the
        /// M942X connection.
        /// </summary>
        public override void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        protected override void Dispose(bool disposing) { }
    }
}
