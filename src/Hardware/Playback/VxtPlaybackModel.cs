/*
 * Exposes a PXI signal generator to the playback framework as an exported PlaybackModel, wrapping
 * one SignalGeneratorModel whose driver is an M942XVsg. Most RF properties (frequency, amplitude,
 * sample clock, address) simply forward to that sub-model. The ARB flag, burst-shape masking and
 * PA-enable duty cycle are kept here and reach the hardware only when UpdateModelToInstrument
 * runs, for example from Play. Connect opens the driver at the model's address, and Couple closes
 * it when the address changes so the next Connect reopens it. Waveforms reach the instrument only
 * through the nested PxiDownloader; the direct Download, SelectWaveform and Disconnect overrides
 * throw NotSupportedException.
 */
using SignalStudio;
using SignalStudio.PxiInstruments;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignalStudio.Hardware.Playback
{
    [System.ComponentModel.Composition.Export(typeof(PlaybackModel))]
    public class VxtPlaybackModel : PlaybackModel
    {
        /// <summary>
        /// Cached typed view of SignalGeneratorModel.Driver, set in the constructor and refreshed
        /// in Connect; RFOutputEnabled writes to it directly.
        /// </summary>
        M942XVsg m9421Vsg;
        /// <summary>
        /// Starts true and is remembered even while disconnected, because the setter writes the
        /// field whether or not the driver is connected.
        /// </summary>
        bool arbEnabled = true;
        bool burstShappingMasking;
        /// <summary>
        /// Defaults to 1.0 and is copied onto the driver in UpdateModelToInstrument before the
        /// general model update.
        /// </summary>
        double paEnableSignalDutyCycle = 1.0;

        /// <summary>
        /// The setting holding the SignalGeneratorModel.
        /// </summary>
        public Setting<SignalGeneratorModel> SignalGeneratorModelSetting;

        public override bool ArbEnabled
        {
            get
            {
                return arbEnabled;
            }
            set
            {
                // The value goes to hardware only when the driver reports a live connection; the
                // field below is updated in every case so the choice survives a later connect.
                M942XVsg driver = SignalGeneratorModel.Driver as M942XVsg;
                if (driver.IsConnected())
                {
                    driver.ArbEnabled = value;
                }
                arbEnabled = value;
            }
        }
        public override bool BurstShappingMasking
        {
            get
            {
                return burstShappingMasking;
            }
            set
            {
                // Only stored here; it reaches the driver in UpdateModelToInstrument.
                burstShappingMasking = value;
            }
        }

        public override double PAEnableSignalDutyCycle
        {
            get
            {
                return paEnableSignalDutyCycle;
            }

            set
            {
                // Only stored here; it reaches the driver as PAEnableDutyCycle in
                // UpdateModelToInstrument.
                paEnableSignalDutyCycle = value;
            }
        }

        public override void SetupForEt()
        {
            // Pushes the whole sub-model's settings to the instrument, and does nothing when the
            // driver is not connected.
            M942XVsg driver = SignalGeneratorModel.Driver as M942XVsg;
            if (driver.IsConnected())
            {
                driver.UpdateModelToInstrument(SignalGeneratorModel);
            }
        }
        public override bool CanSupportEnvelopeTracking()
        {
            return true;
        }
        public override void Trig()
        {
            M942XVsg driver = SignalGeneratorModel.Driver as M942XVsg;
            if (driver.IsConnected())
            {
                driver.Trig();
            }
        }

        public override string Address
        {
            get
            {
                return SignalGeneratorModel.Address;
            }
        }

        public override double Frequency
        {
            get
            {
                return SignalGeneratorModel.Frequency;
            }
            set
            {
                SignalGeneratorModel.Frequency = value;
            }
        }
        public override DoubleSetting GetFrequencySetting()
        {
            return SignalGeneratorModel.FrequencySetting;
        }
        public override double Amplitude
        {
            get
            {
                return SignalGeneratorModel.Amplitude;
            }
            set
            {
                SignalGeneratorModel.Amplitude = value;
            }
        }
        public override double SampleClock
        {
            get
            {
                return SignalGeneratorModel.SampleClock;
            }
            set
            {
                SignalGeneratorModel.SampleClock = value;
            }
        }
        public override bool RFOutputEnabled
        {
            get
            {
                return SignalGeneratorModel.RFOutputEnabled;
            }
            set
            {
                // Writes both the sub-model setting and the cached driver, so the output state
                // changes without a full UpdateModelToInstrument.
                SignalGeneratorModel.RFOutputEnabled = value;
                m9421Vsg.RFOutputEnabled = value;
            }
        }

        /// <summary>
        /// Get/Set the SignalGeneratorModel.
        /// </summary>
        public SignalGeneratorModel SignalGeneratorModel
        {
            get
            {
                return SignalGeneratorModelSetting.Value;
            }
            set
            {
                SignalGeneratorModelSetting.Value = value;
            }
        }

        /// <summary>
        /// Gets the value indicating whether it is connected.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // True when either the sub-model's flag is set or the driver itself reports a live
                // connection, so a connection made outside Connect still counts.
                return SignalGeneratorModel.IsConnected || SignalGeneratorModel.Driver.IsConnected();
            }
        }

        /// <summary>
        /// Gets the value indicating whether it is SCPI.
        /// </summary>
        public override bool IsScpi
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value indicating whether it can support amplitude.
        /// </summary>
        /// <returns>The value indicating whether it can support amplitude.</returns>
        public override bool CanSupportAmplitude()
        {
            return true;
        }

        /// <summary>
        /// Gets the value indicating whether it can support sweep.
        /// </summary>
        /// <returns>The value indicating whether it can support sweep.</returns>
        public override bool CanSupportPowerSweep()
        {
            return false;
        }

        /// <summary>
        /// Gets the value indicating whether it can support servo.
        /// </summary>
        /// <returns>The value indicating whether it can support servo.</returns>
        public override bool CanSupportPowerServo()
        {
            return false;
        }

        public override bool CanSupportBurstShapeMasking()
        {
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the VxtPlaybackModel class.
        /// </summary>
        public VxtPlaybackModel()
        {
            // The setting must be created first, because every later line reads
            // SignalGeneratorModel through this setting's Value.
            SignalGeneratorModelSetting = CreateModelSetting<VxtPlaybackModel, SignalGeneratorModel>(x => x.SignalGeneratorModel, new SignalGeneratorModel())
                .Init();

            Name = "PxiVsg";
            DisplayName = "M942XA VXT";
            Sequence = 6;

            SignalGeneratorModel.IdentitySetting.Init("Keysight Technologies, M942XA");
            // The driver is assigned before the cast below, so m9421Vsg refers to this same
            // instance.
            SignalGeneratorModel.Driver = new M942XVsg();
            SignalGeneratorModel.AddressSetting.Editor = new SignalStudio.PxiInstruments.PxiAddressEditor2("M942XA");
            SignalGeneratorModel.ReferenceModuleAddressSetting.Editor = new SignalStudio.PxiInstruments.PxiAddressEditor2("M9300A");

            m9421Vsg = SignalGeneratorModel.Driver as M942XVsg;
            // The log is attached before InitializeRanges so the driver has a log during range
            // setup.
            m9421Vsg.Log = SignalGeneratorModel.Get<Log>();
            m9421Vsg.InitializeRanges(SignalGeneratorModel);
        }
        
        #region ModelBase

        public override IEnumerable<SignalStudio.InstrumentModel> SubModels()
        {
            yield return SignalGeneratorModel;
        }

        public override void Couple(Setting currentSetting)
        {
            // The sub-model couples first; the lines below then override what must stay fixed on
            // this hardware.
            SignalGeneratorModel.Couple(currentSetting);
            if (currentSetting == SignalGeneratorModel.AddressSetting)
            {
                // Changing the address drops the open session and clears the flag, so Connect
                // (which only connects when the driver is not connected) opens the new address.
                SignalGeneratorModel.Driver.Close();
                SignalGeneratorModel.IsConnected = false;
            }
            // The external-reference option is shown only when a reference module address is set,
            // i.e. not null or empty.
            SignalGeneratorModel.ExternalReferenceEnabledSetting.Visible = !string.IsNullOrEmpty(SignalGeneratorModel.ReferenceModuleAddress);
            // Runtime scaling is forced to 70 and locked on every coupling, so user edits never
            // stick.
            SignalGeneratorModel.RuntimeScaling = 70;
            SignalGeneratorModel.RuntimeScalingSetting.ReadOnly(true);
        }

        public override object CreateViewModel()
        {
            return new VxtPlaybackViewModel(this, this.Ancestor<ApplicationBase>().MatlabModel);
        }
        public override void UpdateToModel(InstrumentModel dest)
        {
            if (dest is RFSignalGeneratorModel)
            {
                var destModel = dest as RFSignalGeneratorModel;
                // Settings are copied only when the target holds a different list or is not yet
                // tagged "PxiVsg"; otherwise only the driver is shared.
                if (destModel.SettingList != SignalGeneratorModel.SettingList || destModel.ConfigurationType != "PxiVsg")
                {
                    destModel.ConfigurationType = "PxiVsg";
                    destModel.UpdateSettingList(SignalGeneratorModel.SettingList);

                    var typeItem = TypeCache.GetItem(destModel.GetType());
                    Accessor<ModelBase, Setting> accessor;
                    foreach (var setting in SignalGeneratorModel.SettingList)
                    {
                        // Each Setting object is assigned to the target's field of the same name
                        // through a cached accessor, so both models then share the same setting
                        // instances.
                        accessor = typeItem.GetFieldAccessor(setting.Name);
                        accessor.SetValue(
                            destModel,
                            setting);
                    }
                }
                // Assigned in every case, including when the settings were not copied.
                destModel.Driver = SignalGeneratorModel.Driver;
            }
        }

        #endregion

        #region HardwareModelBase

        public override Connection Build(Connection connection)
        {
            if (connection == null)
            {
                // A null connection is replaced with a new one, so callers always get a connection
                // whose SignalGenerator is this driver.
                connection = new Connection();
            }
            connection.SignalGenerator = SignalGeneratorModel.Driver as ISignalGenerator;
            return connection;
        }

        public override bool Connect(Connection connection = null)
        {
            if (!SignalGeneratorModel.Driver.IsConnected())
            {
                m9421Vsg = SignalGeneratorModel.Driver as M942XVsg;
                // The reference module address must be handed to the driver before Connect,
                // because the connect call itself uses it.
                m9421Vsg.referenceModuleAddress = SignalGeneratorModel.ReferenceModuleAddress;
                SignalGeneratorModel.Driver.Connect(SignalGeneratorModel.Address);
                SignalGeneratorModel.Identity = SignalGeneratorModel.Driver.HardwareResource.Identity;
                SignalGeneratorModel.IsConnected = true;
            }
            // When the driver was already connected, the current flag is returned unchanged.
            return SignalGeneratorModel.IsConnected;
        }

        public override void Disconnect(Connection connection = null)
        {
            throw new NotSupportedException("Disconnect is not supported.");
        }

        public override void Prepare(Connection connection)
        {

        }

        public override bool Download(Complex[] iqWaveform, string iqVariableName)
        {
            throw new NotSupportedException("Downloading an IQ variable is not supported.");
        }

        public override bool Download(string pcFileName, string instrumentFileName)
        {
            throw new NotSupportedException("Downloading a file is not supported.");
        }

        public override void SelectWaveform(Connection connection, string waveformName)
        {
            throw new NotSupportedException("Selecting a waveform is not supported.");
        }

        public override bool Play(Connection connection, double rms)
        {
            // Playback here only pushes the current settings to the instrument; the rms argument
            // is not used.
            UpdateModelToInstrument(connection);
            return SignalGeneratorModel.IsConnected;
        }

        #endregion
        public override void UpdateModelToInstrument(Connection connection)
        {
            // Assumes the connection's generator is an M942XVsg; the model-specific values are set
            // before the general update so it sends them along with the rest.
            Instrument instrument = connection.SignalGenerator as Instrument;
            (instrument as M942XVsg).PAEnableDutyCycle = paEnableSignalDutyCycle;
            (instrument as M942XVsg).BurstShappingMasking = burstShappingMasking;
            instrument.UpdateModelToInstrument(SignalGeneratorModel);
        }

        /// <summary>
        /// Create thedownloader.
        /// </summary>
        /// <returns>The downloader.</returns>
        public override IQDownloader CreateDownloader()
        {
            // MirrorSpectrumEnabled is fixed into the downloader at creation; Run rejects it when
            // it is set.
            return new PxiDownloader(this.Get<ExportServiceBase>(), MirrorSpectrumEnabled) { Log = this.Get<Log>() };
        }

        public override string GetExtOptions()
        {
            // Uses the first sub-model's driver, which is the only one SubModels yields, and
            // refreshes the hardware resource if it reports not connected before reading its
            // options.
            Instrument driver = this.SubModels().ToArray()[0].Driver;
            if (!driver.HardwareResource.Connected)
            {
                driver.HardwareResource.UpdateConnection(driver);
            }
            string extOptions = driver.HardwareResource.ExtOptions;
            return extOptions;                        
        }
        public class PxiDownloader : IQDownloader
        {
            /// <summary>
            /// Initializes a new instance of the PxiDownloader 
            /// </summary>
            /// <param name="exportService">The exportService</param>
            /// <param name="mirrorSpectrumEnabled">The value indicating whether has mirrored spectrum</param>
            public PxiDownloader(ExportServiceBase exportService, bool mirrorSpectrumEnabled)
                : base(exportService) { MirrorSpectrumEnabled = mirrorSpectrumEnabled; }

            /// <summary>
            /// Runs this method to process downloader.
            /// Calculates the RMS, rescales if needed and downloads the waveform to the signal generator.
            /// </summary>
            public override void Run(Connection connection = null)
            {
                // Runs in three steps: normalize the waveform, reject mirrored spectrum, then hand
                // a download item to FileDownloader.
                var generator = connection.SignalGenerator;
                Waveform.UpdateExportService(ExportService);
                Waveform.CalculateRms();
                // Waveforms with RMS above 1.0 are scaled down by its inverse; for example an RMS
                // of 2.0 gives ExtraScaling 0.5, and the RMS is then recalculated with that
                // scaling.
                if (Waveform.Rms > 1.0)
                {
                    Waveform.ExtraScaling = 1.0 / Waveform.Rms;
                    Waveform.CalculateRms();
                    Log.Info("ExtraScaling is {0}.", Waveform.ExtraScaling);
                }

                // Checked after scaling, so the RMS work is already done before this exception is
                // thrown.
                if (MirrorSpectrumEnabled) throw new NotSupportedException("Mirror spectrum is not supported.");

                var fileDownloader = new FileDownloader();
                var downloadItem = Waveform.CreateDownloadItem();
                downloadItem.Initialize();
                // Carries the downloader's SelectedAfterDownload choice onto the item before it is
                // sent.
                downloadItem.SelectedAfterDownload = SelectedAfterDownload;
                fileDownloader.Download(generator, downloadItem);
            }
        }
    }
}
