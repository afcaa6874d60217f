// Stand-in for the Keysight M9381A IVI-COM driver (Agilent.AgM938x.Interop) and a simulated M9381A module.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ivi.Driver.Interop;
using PxiSimulation;

namespace Agilent.AgM938x.Interop
{
    #region Enums

    public enum AgM938xALCHoldModeEnum
    {
        AgM938xALCHoldModeTrackOnTrigger,
    }

    public enum AgM938xMarkerEnum
    {
        AgM938xMarkerNone = 0,
    }

    public enum AgM938xModulationPlaybackModeEnum
    {
        AgM938xModulationPlaybackModeContinuous,
        AgM938xModulationPlaybackModeSingle,
    }

    public enum AgM938xPowerSearchModeEnum
    {
        AgM938xPowerSearchModeAuto,
        AgM938xPowerSearchModeManual,
    }

    public enum AgM938xStartEventEnum
    {
        /// <summary>The value callers pass by default (0): playback starts at once.</summary>
        AgM938xStartEventImmediate = 0,
    }

    public enum AgM938xSynchronizationTriggerTypeEnum
    {
        AgM938xSynchronizationTriggerTypeDataMarker,
    }

    public enum AgM938xTriggerEnum
    {
        AgM938xTriggerFrontPanelTrigger2,
        AgM938xTriggerPXITrigger2,
        AgM938xTriggerPXITrigger7,
    }

    /// <summary>The waveform marker (1 to 4) that drives a function such as RF blanking, ALC hold or a sync output.</summary>
    public enum MarkerRouting
    {
        None = 0,
        Marker1 = 1,
        Marker2 = 2,
        Marker3 = 3,
        Marker4 = 4,
    }

    #endregion

    #region Interfaces

    [ComImport, Guid("CEF44AE8-687C-40CD-8FD4-C81BCF886C17"), CoClass(typeof(AgM938xClass))]
    public interface AgM938x : IAgM938x
    {
    }

    public interface IAgM938x : IIviDriver
    {
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        bool Initialized { get; }
        void Close();
        void Apply();
        IIviDriverIdentity Identity { get; }
        IIviDriverUtility Utility { get; }
        IAgM938xSystem System { get; }
        IAgM938xRF RF { get; }
        IAgM938xALC ALC { get; }
        IAgM938xModulation Modulation { get; }
        IAgM938xModulation3 Modulation3 { get; }
        IAgM938xCalibration Calibration { get; }
        IAgM938xCalibration2 Calibration2 { get; }
        IAgM938xModules Modules { get; }
        IAgM938xModules2 Modules2 { get; }
        IAgM938xMultiChannelSync MultiChannelSync { get; }
        IAgM938xTriggers Triggers { get; }
        IAgM938xTriggers2 Triggers2 { get; }
    }

    public interface IAgM938xSystem
    {
        string SerialNumber { get; }
        string Options { get; }
        IAgM938xLicensing Licensing { get; }
        void GetModuleSlotAssignments(ref int[] Slots);
        void GetModuleInformation(int Slot, ref string Information);
    }

    public interface IAgM938xLicensing
    {
        string InstalledLicenses { get; }
    }

    public interface IAgM938xRF
    {
        double Frequency { get; set; }
        double Level { get; set; }
        bool OutputEnabled { get; set; }
        IAgM938xRFLimits Limits { get; }
    }

    public interface IAgM938xRFLimits
    {
        void Frequency(ref double Min, ref double Max);
        void Level(ref double Min, ref double Max);
    }

    public interface IAgM938xALC
    {
        bool Enabled { get; set; }
        AgM938xALCHoldModeEnum HoldMode { get; set; }
        AgM938xTriggerEnum TriggerSource { get; set; }
    }

    public interface IAgM938xModulation
    {
        bool Enabled { get; set; }
        double Scale { get; set; }
        double SampleRate { get; set; }
        AgM938xModulationPlaybackModeEnum PlaybackMode { get; set; }
        IAgM938xModulationIQ IQ { get; }
        IAgM938xModulationImpairment Impairment { get; }
        void PlayArb(string Name, AgM938xStartEventEnum StartEvent);
        void Stop();
        string CatalogContents();
        void ClearCatalog();
    }

    public interface IAgM938xModulation3
    {
        double BasebandDelay { get; set; }
        IAgM938xModulationIQ2 IQ2 { get; }
        void Stop();
        void ClearCatalog();
    }

    public interface IAgM938xModulationIQ
    {
        void ArbInformation(string Name, ref double SampleRate, ref double RmsValue, ref double ScaleFactor, ref AgM938xMarkerEnum RFBlankMarker, ref AgM938xMarkerEnum ALCHoldMarker);
        void EditArbInformation(string Name, double SampleRate, double RmsValue, double ScaleFactor, MarkerRouting RFBlankMarker, MarkerRouting ALCHoldMarker);
        void RemoveArb(string Name);
        void UploadArbAgilentFile(string Name, string FileName);
    }

    public interface IAgM938xModulationIQ2
    {
        IAgM938xArbMemory ArbMemory { get; }
    }

    public interface IAgM938xArbMemory
    {
        void CheckAvailableMemory(ref long FreeBytes, ref long TotalBytes, ref long FilesInCatalog);
    }

    public interface IAgM938xModulationImpairment
    {
        bool Enabled { get; set; }
        double IOffset { get; set; }
        double QOffset { get; set; }
        double Ratio { get; set; }
        double QuadratureSkew { get; set; }
        double Skew { get; set; }
    }

    public interface IAgM938xCalibration
    {
        IAgM938xPowerSearch PowerSearch { get; }
        IAgM938xIQAlignment IQAlignment { get; }
    }

    public interface IAgM938xCalibration2
    {
        IAgM938xPowerSearch2 PowerSearch { get; }
    }

    public interface IAgM938xPowerSearch
    {
        AgM938xPowerSearchModeEnum Mode { get; set; }
    }

    public interface IAgM938xPowerSearch2
    {
        void DoPowerSearch(ref double MeasuredPower, ref double PowerError);
        void UsePowerSearchResult(double MeasuredPower, double PowerError);
    }

    public interface IAgM938xIQAlignment
    {
        bool Enabled { get; set; }
        void AlignIQAtDC();
    }

    public interface IAgM938xModules
    {
        IAgM938xReference Reference { get; }
    }

    public interface IAgM938xModules2
    {
        IAgM938xModulator2 Modulator2 { get; }
        IAgM938xReference2 Reference2 { get; }
    }

    public interface IAgM938xReference
    {
        bool Locked { get; }
        bool ExternalReferenceEnabled { get; set; }
        double ExternalReferenceFrequency { get; set; }
    }

    public interface IAgM938xReference2
    {
        bool BackPlaneReferenceEnabled { get; set; }
    }

    public interface IAgM938xModulator2
    {
        bool StartPlaybackOn10MHzClock { get; set; }
    }

    public interface IAgM938xMultiChannelSync
    {
        void InitializeSynchronizationClocks();
    }

    public interface IAgM938xTriggers
    {
        IAgM938xExternalTrigger ExternalTrigger { get; }
        IAgM938xSynchronizationOutputTrigger SynchronizationOutputTrigger { get; }
    }

    public interface IAgM938xTriggers2
    {
        IAgM938xSynchronizationOutputTrigger2 SynchronizationOutputTrigger2 { get; }
    }

    public interface IAgM938xExternalTrigger
    {
        bool Enabled { get; set; }
        double Holdoff { get; set; }
    }

    public interface IAgM938xSynchronizationOutputTrigger
    {
        MarkerRouting DataMarker { get; set; }
        bool Enabled { get; set; }
        double PulseWidth { get; set; }
        AgM938xSynchronizationTriggerTypeEnum Type { get; set; }
    }

    public interface IAgM938xSynchronizationOutputTrigger2
    {
        void SetDestinationList(ref AgM938xTriggerEnum[] Destinations);
    }

    #endregion

    #region Simulated M9381A

    /// <summary>
    /// The driver object of a simulated M9381A: keeps the settings it is given, the catalog of uploaded
    /// waveforms, and the waveform that plays.
    /// </summary>
    public class AgM938xClass : AgM938x
    {
        #region Specifications and catalog entries

        /// <summary>
        /// The specifications of the simulated M9381A, all in one place.
        /// </summary>
        public static class Specifications
        {
            public const double MinFrequency = 1e6;                       // 1 MHz
            public const double MaxFrequency = 3e9;                       // 3 GHz (option F03)
            public const double MaxFrequencyF06 = 6e9;                    // 6 GHz with option F06
            public const double MinLevel = -130;                          // dBm
            public const double MaxLevel = 19;                            // dBm
            public const double MaxLevel1EA = 22;                         // dBm with option 1EA (high output power)
            public const long ArbMemoryBytes = 512L * 1024 * 1024 * 4;    // 512 MSa, 4 bytes a sample (16-bit I and Q)

            public static bool HasOption(string options, string option) =>
                options.Split(',').Any(o => string.Equals(o.Trim(), option, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A waveform in the module's catalog.</summary>
        public class ArbWaveform
        {
            public string Name { get; set; }
            public long Samples { get; set; }

            /// <summary>RMS of the file's I/Q samples (full scale 1.0), computed at upload.</summary>
            public double SamplesRms { get; set; }

            // The waveform's catalog information (ArbInformation, EditArbInformation).
            public double SampleRate { get; set; }
            public double RmsValue { get; set; }
            public double ScaleFactor { get; set; }
            public MarkerRouting RFBlankMarker { get; set; }
            public MarkerRouting ALCHoldMarker { get; set; }

            public long Bytes => 4 * Samples;
        }

        #endregion

        private readonly SimulatedSession session = new SimulatedSession("M9381");
        private readonly SystemNode system;
        private RFNode rf;
        private ALCNode alc;
        private ModulationNode modulation;
        private CalibrationNode calibration;
        private ModulesNode modules;
        private MultiChannelSyncNode multiChannelSync;
        private TriggersNode triggers;

        public AgM938xClass()
        {
            system = new SystemNode(session);
            session.Resetting += RestoreDefaults;
            RestoreDefaults();
        }

        /// <summary>The catalog of uploaded waveforms (a reset keeps it).</summary>
        public Dictionary<string, ArbWaveform> Catalog { get; } = new Dictionary<string, ArbWaveform>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The waveform that plays, or null.</summary>
        public ArbWaveform Playing { get; private set; }

        private bool HasReferenceModule =>
            session.Check().Parts.Any(p => p.Key.StartsWith("M9300", StringComparison.OrdinalIgnoreCase));

        /// <summary>Every setting to its default; the catalog stays, playback stops.</summary>
        private void RestoreDefaults()
        {
            rf = new RFNode(session);
            alc = new ALCNode();
            modulation = new ModulationNode(this);
            calibration = new CalibrationNode(this);
            modules = new ModulesNode(this);
            multiChannelSync = new MultiChannelSyncNode(session);
            triggers = new TriggersNode();
            Playing = null;
        }

        /// <summary>
        /// IdQuery and OptionString are ignored here, and a session is always simulated; an IVI-COM
        /// driver uses IdQuery to read and check the instrument's identity, and parses OptionString
        /// for settings such as Simulate.
        /// </summary>
        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            session.Initialize(ResourceName);
            if (Reset)
                session.Reset();
        }

        public bool Initialized => session.Initialized;

        public void Close() => session.Close();

        /// <summary>Applies the settings: the reference module locks, and a setting out of the module's range is reported.</summary>
        public void Apply()
        {
            session.Check();
            double min = 0, max = 0;
            rf.Limits.Frequency(ref min, ref max);
            if (rf.Frequency < min || rf.Frequency > max)
                session.AddError(-222, "Data out of range; RF frequency " + rf.Frequency + " Hz");
            rf.Limits.Level(ref min, ref max);
            if (rf.Level < min || rf.Level > max)
                session.AddError(-222, "Data out of range; RF level " + rf.Level + " dBm");
            if (HasReferenceModule)
                modules.ReferenceNode.Locked = true;
        }

        public IIviDriverIdentity Identity => session;
        public IIviDriverUtility Utility => session;
        public IAgM938xSystem System => system;
        public IAgM938xRF RF => rf;
        public IAgM938xALC ALC => alc;
        public IAgM938xModulation Modulation => modulation;
        public IAgM938xModulation3 Modulation3 => modulation;
        public IAgM938xCalibration Calibration => calibration;
        public IAgM938xCalibration2 Calibration2 => calibration;
        public IAgM938xModules Modules => modules;
        public IAgM938xModules2 Modules2 => modules;
        public IAgM938xMultiChannelSync MultiChannelSync => multiChannelSync;
        public IAgM938xTriggers Triggers => triggers;
        public IAgM938xTriggers2 Triggers2 => triggers;

        private ArbWaveform Find(string name)
        {
            if (name == null || !Catalog.TryGetValue(name, out var waveform))
                throw new COMException("Waveform not found in the catalog: '" + name + "'.", unchecked((int)0x80040E21));
            return waveform;
        }

        #region System

        public class SystemNode : IAgM938xSystem, IAgM938xLicensing
        {
            private readonly SimulatedSession session;

            internal SystemNode(SimulatedSession session)
            {
                this.session = session;
            }

            public string SerialNumber => session.SerialNumber;
            public string Options => session.Options;
            public IAgM938xLicensing Licensing => this;

            /// <summary>No licence is installed in the simulated module.</summary>
            public string InstalledLicenses => string.Empty;

            /// <summary>The slots of the instrument's modules (the description's parts).</summary>
            public void GetModuleSlotAssignments(ref int[] Slots)
            {
                Slots = session.Check().Parts.Select(p => p.Value).ToArray();
            }

            /// <summary>The model of the instrument's module in a slot.</summary>
            public void GetModuleInformation(int Slot, ref string Information)
            {
                var models = session.Check().Parts.Where(p => p.Value == Slot).Select(p => p.Key).ToList();
                if (models.Count == 0)
                    throw new COMException("The instrument has no module in slot " + Slot + ".", unchecked((int)0x80040E22));
                Information = models[0];
            }
        }

        #endregion

        #region RF and ALC

        public class RFNode : IAgM938xRF
        {
            internal RFNode(SimulatedSession session)
            {
                Limits = new RFLimitsNode(session);
            }

            public double Frequency { get; set; } = 1e9;
            public double Level { get; set; } = Specifications.MinLevel;
            public bool OutputEnabled { get; set; }
            public IAgM938xRFLimits Limits { get; }
        }

        public class RFLimitsNode : IAgM938xRFLimits
        {
            private readonly SimulatedSession session;

            internal RFLimitsNode(SimulatedSession session)
            {
                this.session = session;
            }

            public void Frequency(ref double Min, ref double Max)
            {
                Min = Specifications.MinFrequency;
                Max = Specifications.HasOption(session.Options, "F06") ? Specifications.MaxFrequencyF06 : Specifications.MaxFrequency;
            }

            public void Level(ref double Min, ref double Max)
            {
                Min = Specifications.MinLevel;
                Max = Specifications.HasOption(session.Options, "1EA") ? Specifications.MaxLevel1EA : Specifications.MaxLevel;
            }
        }

        public class ALCNode : IAgM938xALC
        {
            public bool Enabled { get; set; } = true;
            public AgM938xALCHoldModeEnum HoldMode { get; set; }
            public AgM938xTriggerEnum TriggerSource { get; set; }
        }

        #endregion

        #region Modulation and waveform catalog

        public class ModulationNode : IAgM938xModulation, IAgM938xModulation3
        {
            private readonly AgM938xClass owner;
            private readonly ModulationIQNode iq;

            internal ModulationNode(AgM938xClass owner)
            {
                this.owner = owner;
                iq = new ModulationIQNode(owner);
            }

            public bool Enabled { get; set; }
            public double Scale { get; set; } = 1.0;
            public double SampleRate { get; set; } = 50e6;
            public AgM938xModulationPlaybackModeEnum PlaybackMode { get; set; }
            public double BasebandDelay { get; set; }
            public IAgM938xModulationIQ IQ => iq;
            public IAgM938xModulationIQ2 IQ2 => iq;
            public IAgM938xModulationImpairment Impairment { get; } = new ImpairmentNode();

            /// <summary>
            /// StartEvent is ignored and the waveform counts as playing as soon as the call
            /// returns; the real driver starts playback on the start event it is given.
            /// </summary>
            public void PlayArb(string Name, AgM938xStartEventEnum StartEvent)
            {
                owner.session.Check();
                owner.Playing = owner.Find(Name);
            }

            public void Stop()
            {
                owner.Playing = null;
            }

            /// <summary>The names of the catalog's waveforms, comma-separated.</summary>
            public string CatalogContents() => string.Join(",", owner.Catalog.Keys);

            public void ClearCatalog()
            {
                owner.Catalog.Clear();
                owner.Playing = null;
            }
        }

        public class ImpairmentNode : IAgM938xModulationImpairment
        {
            public bool Enabled { get; set; }
            public double IOffset { get; set; }
            public double QOffset { get; set; }
            public double Ratio { get; set; }
            public double QuadratureSkew { get; set; }
            public double Skew { get; set; }
        }

        public class ModulationIQNode : IAgM938xModulationIQ, IAgM938xModulationIQ2, IAgM938xArbMemory
        {
            private readonly AgM938xClass owner;

            internal ModulationIQNode(AgM938xClass owner)
            {
                this.owner = owner;
            }

            public IAgM938xArbMemory ArbMemory => this;

            public void ArbInformation(string Name, ref double SampleRate, ref double RmsValue, ref double ScaleFactor, ref AgM938xMarkerEnum RFBlankMarker, ref AgM938xMarkerEnum ALCHoldMarker)
            {
                var waveform = owner.Find(Name);
                SampleRate = waveform.SampleRate;
                RmsValue = waveform.RmsValue;
                ScaleFactor = waveform.ScaleFactor;
                RFBlankMarker = (AgM938xMarkerEnum)waveform.RFBlankMarker;
                ALCHoldMarker = (AgM938xMarkerEnum)waveform.ALCHoldMarker;
            }

            public void EditArbInformation(string Name, double SampleRate, double RmsValue, double ScaleFactor, MarkerRouting RFBlankMarker, MarkerRouting ALCHoldMarker)
            {
                var waveform = owner.Find(Name);
                waveform.SampleRate = SampleRate;
                waveform.RmsValue = RmsValue;
                waveform.ScaleFactor = ScaleFactor;
                waveform.RFBlankMarker = RFBlankMarker;
                waveform.ALCHoldMarker = ALCHoldMarker;
            }

            /// <summary>Removes a waveform from the catalog, if it is there; removing the waveform that plays stops it.</summary>
            public void RemoveArb(string Name)
            {
                if (owner.Playing != null && string.Equals(owner.Playing.Name, Name, StringComparison.OrdinalIgnoreCase))
                    owner.Playing = null;
                owner.Catalog.Remove(Name);
            }

            /// <summary>
            /// Reads a waveform file (interleaved big-endian 16-bit I and Q, full scale 32767) into the catalog under Name,
            /// at the modulation's sample rate, with the RMS of its samples (full scale 1.0) and scale factor 1.
            /// </summary>
            public void UploadArbAgilentFile(string Name, string FileName)
            {
                owner.session.Check();
                var iq = WaveformFile.Read(FileName);
                if (iq == null)
                {
                    owner.session.AddError(-321, "Waveform file '" + FileName + "' does not hold whole I/Q pairs of 16-bit samples.");
                    return;
                }
                RemoveArb(Name);
                long free = 0, total = 0, files = 0;
                CheckAvailableMemory(ref free, ref total, ref files);
                if (iq.Length * 2 > free)
                    throw new COMException("Not enough waveform memory for '" + Name + "'.", unchecked((int)0x80040E23));

                long samples = iq.Length / 2;
                double rms = WaveformFile.Rms(iq);
                owner.Catalog[Name] = new ArbWaveform
                {
                    Name = Name,
                    Samples = samples,
                    SamplesRms = rms,
                    SampleRate = owner.modulation.SampleRate,
                    RmsValue = rms,
                    ScaleFactor = 1.0,
                };
            }

            /// <summary>Waveform memory in bytes, free and total, and the number of waveforms in the catalog.</summary>
            public void CheckAvailableMemory(ref long FreeBytes, ref long TotalBytes, ref long FilesInCatalog)
            {
                TotalBytes = Specifications.ArbMemoryBytes;
                FreeBytes = TotalBytes - owner.Catalog.Values.Sum(w => w.Bytes);
                FilesInCatalog = owner.Catalog.Count;
            }
        }

        #endregion

        #region Calibration

        public class CalibrationNode : IAgM938xCalibration, IAgM938xCalibration2
        {
            private readonly PowerSearchNode powerSearch;

            internal CalibrationNode(AgM938xClass owner)
            {
                powerSearch = new PowerSearchNode(owner);
                IQAlignment = new IQAlignmentNode(owner.session);
            }

            public IAgM938xPowerSearch PowerSearch => powerSearch;
            IAgM938xPowerSearch2 IAgM938xCalibration2.PowerSearch => powerSearch;
            public IAgM938xIQAlignment IQAlignment { get; }
        }

        public class PowerSearchNode : IAgM938xPowerSearch, IAgM938xPowerSearch2
        {
            private readonly AgM938xClass owner;

            internal PowerSearchNode(AgM938xClass owner)
            {
                this.owner = owner;
            }

            public AgM938xPowerSearchModeEnum Mode { get; set; }

            /// <summary>The power search result in use: the output level is corrected by -PowerError.</summary>
            public double MeasuredPower { get; private set; }
            public double PowerError { get; private set; }

            /// <summary>
            /// Measures the output power (ALC off). A CW output is at the level; a waveform's output is at the level
            /// scaled by the runtime scaling, its scale factor, and the ratio of its samples' RMS to the RMS value
            /// it is played at (its catalog information).
            /// </summary>
            public void DoPowerSearch(ref double MeasuredPower, ref double PowerError)
            {
                owner.session.Check();
                double power = owner.rf.Level;
                var waveform = owner.Playing;
                if (owner.modulation.Enabled && waveform != null)
                {
                    double gain = waveform.RmsValue > 0 ? owner.modulation.Scale * waveform.ScaleFactor * waveform.SamplesRms / waveform.RmsValue : 0;
                    if (gain <= 0)
                        throw new COMException("Power search failed: no signal at the RF output.", unchecked((int)0x80040E24));
                    power += 20 * Math.Log10(gain);
                }
                MeasuredPower = power;
                PowerError = power - owner.rf.Level;
            }

            public void UsePowerSearchResult(double MeasuredPower, double PowerError)
            {
                this.MeasuredPower = MeasuredPower;
                this.PowerError = PowerError;
            }
        }

        public class IQAlignmentNode : IAgM938xIQAlignment
        {
            private readonly SimulatedSession session;

            internal IQAlignmentNode(SimulatedSession session)
            {
                this.session = session;
            }

            public bool Enabled { get; set; }

            /// <summary>True once the I/Q modulator was aligned at DC.</summary>
            public bool AlignedAtDC { get; private set; }

            /// <summary>
            /// Only records that the call was made, after the session check; the real call aligns
            /// the I/Q modulator in the hardware.
            /// </summary>
            public void AlignIQAtDC()
            {
                session.Check();
                AlignedAtDC = true;
            }
        }

        #endregion

        #region Modules and synchronization

        public class ModulesNode : IAgM938xModules, IAgM938xModules2
        {
            internal ModulesNode(AgM938xClass owner)
            {
                ReferenceNode = new ReferenceNode(owner);
            }

            internal ReferenceNode ReferenceNode { get; }
            public IAgM938xReference Reference => ReferenceNode;
            public IAgM938xReference2 Reference2 => ReferenceNode;
            public IAgM938xModulator2 Modulator2 { get; } = new ModulatorNode();
        }

        public class ReferenceNode : IAgM938xReference, IAgM938xReference2
        {
            private readonly AgM938xClass owner;
            private bool locked;
            private bool externalReferenceEnabled;
            private double externalReferenceFrequency = 10e6;
            private bool backPlaneReferenceEnabled;

            internal ReferenceNode(AgM938xClass owner)
            {
                this.owner = owner;
            }

            /// <summary>Whether the reference module is locked: once its settings are applied. Fails without a reference module.</summary>
            public bool Locked
            {
                get
                {
                    if (!owner.HasReferenceModule)
                        throw new COMException("The instrument has no reference module.", unchecked((int)0x80040E25));
                    return locked;
                }
                internal set => locked = value;
            }

            public bool ExternalReferenceEnabled
            {
                get => externalReferenceEnabled;
                set { externalReferenceEnabled = value; locked = false; }
            }

            public double ExternalReferenceFrequency
            {
                get => externalReferenceFrequency;
                set { externalReferenceFrequency = value; locked = false; }
            }

            public bool BackPlaneReferenceEnabled
            {
                get => backPlaneReferenceEnabled;
                set { backPlaneReferenceEnabled = value; locked = false; }
            }
        }

        public class ModulatorNode : IAgM938xModulator2
        {
            public bool StartPlaybackOn10MHzClock { get; set; }
        }

        public class MultiChannelSyncNode : IAgM938xMultiChannelSync
        {
            private readonly SimulatedSession session;

            internal MultiChannelSyncNode(SimulatedSession session)
            {
                this.session = session;
            }

            /// <summary>True once the synchronization clocks were initialized.</summary>
            public bool ClocksInitialized { get; private set; }

            /// <summary>
            /// Only sets ClocksInitialized, after the session check; unlike the real driver, it
            /// sets up no clocks.
            /// </summary>
            public void InitializeSynchronizationClocks()
            {
                session.Check();
                ClocksInitialized = true;
            }
        }

        #endregion

        #region Triggers

        public class TriggersNode : IAgM938xTriggers, IAgM938xTriggers2
        {
            private readonly SynchronizationOutputTriggerNode synchronizationOutputTrigger = new SynchronizationOutputTriggerNode();

            public IAgM938xExternalTrigger ExternalTrigger { get; } = new ExternalTriggerNode();
            public IAgM938xSynchronizationOutputTrigger SynchronizationOutputTrigger => synchronizationOutputTrigger;
            public IAgM938xSynchronizationOutputTrigger2 SynchronizationOutputTrigger2 => synchronizationOutputTrigger;
        }

        public class ExternalTriggerNode : IAgM938xExternalTrigger
        {
            public bool Enabled { get; set; }
            public double Holdoff { get; set; }
        }

        public class SynchronizationOutputTriggerNode : IAgM938xSynchronizationOutputTrigger, IAgM938xSynchronizationOutputTrigger2
        {
            public MarkerRouting DataMarker { get; set; }
            public bool Enabled { get; set; }
            public double PulseWidth { get; set; }
            public AgM938xSynchronizationTriggerTypeEnum Type { get; set; }

            /// <summary>The lines the synchronization output trigger drives.</summary>
            public AgM938xTriggerEnum[] Destinations { get; private set; } = new AgM938xTriggerEnum[0];

            public void SetDestinationList(ref AgM938xTriggerEnum[] Destinations)
            {
                this.Destinations = (AgM938xTriggerEnum[])Destinations.Clone();
            }
        }

        #endregion
    }

    #endregion
}
