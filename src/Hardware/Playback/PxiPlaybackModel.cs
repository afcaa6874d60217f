/*
 * Wraps a single SignalGeneratorModel held in a setting and forwards frequency, amplitude, sample
 * clock, RF output and connection state to it. Connect opens the driver at the model's address,
 * Build puts that driver into a Connection as its signal generator, and Play and
 * UpdateModelToInstrument push the model's settings to it. ArbEnabled, SetupForEt and Trig expect
 * the driver to be an M938X and reach the hardware only while it is connected. The nested
 * PxiDownloader scales the waveform to an rms of at most 1 before downloading it.
 */
namespace SignalStudio.Hardware.Playback
{
    using System;
    using Framework;
    using Framework.Results;
    using System.Collections.Generic;
    using System.Linq;

    public class PxiPlaybackModel : PlaybackModel
    {
        /// <summary>
        /// Cached value, true by default; it is recorded even when the instrument is disconnected.
        /// </summary>
        private bool arbEnabled;

        /// <summary>
        /// Backing setting for SignalGeneratorModel, created in the constructor.
        /// </summary>
        public Setting<SignalGeneratorModel> SignalGeneratorModelSetting;

        public override bool ArbEnabled
        {
            get
            {
                return this.arbEnabled;
            }

            set
            {
                // Expects the driver to be an M938X; the value goes to the hardware only while
                // connected, but the cache is always updated.
                var inst = this.SignalGeneratorModel.Driver as SignalStudio.PxiInstruments.M938X;
                if (inst.IsConnected())
                {
                    inst.ArbEnabled = value;
                }
                this.arbEnabled = value;
            }
        }

        /// <summary>
        /// Pushes the whole model to the instrument when connected; otherwise does nothing.
        /// </summary>
        public override void SetupForEt()
        {
            var inst = this.SignalGeneratorModel.Driver as SignalStudio.PxiInstruments.M938X;
            if (inst.IsConnected())
            {
                inst.UpdateModelToInstrument(this.SignalGeneratorModel);
            }
        }

        public override bool CanSupportEnvelopeTracking()
        {
            return true;
        }

        /// <summary>
        /// Does nothing when the instrument is disconnected.
        /// </summary>
        public override void Trig()
        {
            var inst = this.SignalGeneratorModel.Driver as SignalStudio.PxiInstruments.M938X;
            if (inst.IsConnected())
            {
                inst.Trig();
            }
        }

        public override string Address
        {
            get
            {
                return this.SignalGeneratorModel.Address;
            }
        }

        public override double Frequency
        {
            get
            {
                return this.SignalGeneratorModel.Frequency;
            }

            set
            {
                this.SignalGeneratorModel.Frequency = value;
            }
        }

        public override DoubleSetting GetFrequencySetting()
        {
            return this.SignalGeneratorModel.FrequencySetting;
        }

        public override double Amplitude
        {
            get
            {
                return this.SignalGeneratorModel.Amplitude;
            }

            set
            {
                this.SignalGeneratorModel.Amplitude = value;
            }
        }

        public override double SampleClock
        {
            get
            {
                return this.SignalGeneratorModel.SampleClock;
            }

            set
            {
                this.SignalGeneratorModel.SampleClock = value;
            }
        }

        public override bool RFOutputEnabled
        {
            get
            {
                return this.SignalGeneratorModel.RFOutputEnabled;
            }

            set
            {
                this.SignalGeneratorModel.RFOutputEnabled = value;
            }
        }

        public SignalGeneratorModel SignalGeneratorModel
        {
            get
            {
                return this.SignalGeneratorModelSetting.Value;
            }

            set
            {
                this.SignalGeneratorModelSetting.Value = value;
            }
        }

        /// <summary>
        /// Reports the model's flag, not a live query of the driver.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return this.SignalGeneratorModel.IsConnected;
            }
        }

        public override bool IsScpi
        {
            get
            {
                return false;
            }
        }

        public override bool CanSupportAmplitude()
        {
            return true;
        }

        public override bool CanSupportPowerSweep()
        {
            return false;
        }

        public override bool CanSupportPowerServo()
        {
            return false;
        }

        public override bool CanSupportBurstShapeMasking()
        {
            return false;
        }

        /// <summary>
        /// Base constructors run first, so a derived class such as M9381PlaybackModel can override
        /// the name, sequence and driver set here.
        /// </summary>
        public PxiPlaybackModel()
        {
            this.arbEnabled = true;
            this.SignalGeneratorModelSetting = ModelBase.CreateModelSetting<PxiPlaybackModel, SignalGeneratorModel>(x => (x.SignalGeneratorModel))
                .Init(new SignalGeneratorModel());
            this.Name = "PxiVsg";
            this.DisplayName = "PXI VSG";
            this.Sequence = 2;
        }

        public override IEnumerable<InstrumentModel> SubModels()
        {
            yield return this.SignalGeneratorModel;
        }

        /// <summary>
        /// The sub-model couples first. An address change then closes the driver and clears the
        /// flag, so the next Connect, which skips an already connected driver, reopens it at the
        /// new address.
        /// </summary>
        public override void Couple(Setting currentSetting)
        {
            this.SignalGeneratorModel.Couple(currentSetting);

            // if the address changed
            if (object.ReferenceEquals(currentSetting, this.SignalGeneratorModel.AddressSetting))
            {
                this.SignalGeneratorModel.Driver.Close();
                this.SignalGeneratorModel.IsConnected = false;
            }
        }

        public override object CreateViewModel()
        {
            return new PxiPlaybackViewModel(this, this.Ancestor<ApplicationBase>().MatlabModel);
        }

        /// <summary>
        /// Only acts on an RFSignalGeneratorModel. If the destination already shares this
        /// setting-list instance and is tagged "PxiVsg", only the driver is reassigned. Otherwise
        /// it is retagged, given this setting list, and each setting is stored into the destination
        /// field whose name matches the setting's Name. The driver is shared in both cases.
        /// </summary>
        public override void UpdateToModel(InstrumentModel dest)
        {
            var destInst = dest as RFSignalGeneratorModel;

            if (destInst != null)
            {
                if (!object.ReferenceEquals(destInst.SettingList, this.SignalGeneratorModel.SettingList) || destInst.ConfigurationType != "PxiVsg")
                {
                    destInst.ConfigurationType = "PxiVsg";
                    destInst.UpdateSettingList(this.SignalGeneratorModel.SettingList);

                    var destItem = TypeCache.GetItem(destInst.GetType());
                    foreach (var item in this.SignalGeneratorModel.SettingList)
                    {
                        var accessor = destItem.GetFieldAccessor(item.Name);
                        accessor.SetValue(destInst, item);
                    }
                }

                destInst.Driver = this.SignalGeneratorModel.Driver;
            }
        }

        /// <summary>
        /// A null connection gets a new Connection; an existing one only has its SignalGenerator
        /// replaced. A driver that is not an ISignalGenerator leaves that slot null.
        /// </summary>
        public override Connection Build(Connection connection)
        {
            if (connection == null)
            {
                connection = new Connection();
            }

            connection.SignalGenerator = this.SignalGeneratorModel.Driver as ISignalGenerator;

            return connection;
        }

        /// <summary>
        /// The connection argument is ignored. The driver log is attached before connecting so that
        /// connect messages reach the model's log. An exception from Driver.Connect propagates and
        /// leaves the flag unchanged.
        /// </summary>
        public override bool Connect(Connection connection = null)
        {
            this.SignalGeneratorModel.Driver.Log = this.SignalGeneratorModel.Get<Log>();
            if (!this.SignalGeneratorModel.Driver.IsConnected())
            {
                this.SignalGeneratorModel.Driver.Connect(this.SignalGeneratorModel.Address);
                this.SignalGeneratorModel.Identity = this.SignalGeneratorModel.Driver.HardwareResource.Identity;
                this.SignalGeneratorModel.IsConnected = true;
            }

            return this.SignalGeneratorModel.IsConnected;
        }

        public override void Prepare(Connection connection)
        {
        }

        /// <summary>
        /// The rms argument is unused; the result is the model's connection flag after the push.
        /// </summary>
        public override bool Play(Connection connection, double rms)
        {
            this.UpdateModelToInstrument(connection);

            return this.SignalGeneratorModel.IsConnected;
        }

        public override void UpdateModelToInstrument(Connection connection)
        {
            // Relies on Build having stored the driver, which must be an Instrument, as the signal
            // generator.
            var inst = connection.SignalGenerator as Instrument;
            inst.UpdateModelToInstrument(this.SignalGeneratorModel);
        }

        public override IQDownloader CreateDownloader()
        {
            return new PxiDownloader(this.Get<ExportServiceBase>(), this.MirrorSpectrumEnabled)
            {
                Log = this.Get<Log>()
            };
        }

        public override string GetExtOptions()
        {
            // The first sub-model is always SignalGeneratorModel, so this reads its driver.
            var inst = this.SubModels().ToArray()[0].Driver;
            if (!inst.HardwareResource.Connected)
            {
                inst.HardwareResource.UpdateConnection(inst);
            }

            var option = inst.HardwareResource.ExtOptions;
            return option;
        }

        public class PxiDownloader : IQDownloader
        {
            public PxiDownloader(ExportServiceBase exportService, bool mirrorSpectrumEnabled)
                : base(exportService)
            {
                this.MirrorSpectrumEnabled = mirrorSpectrumEnabled;
            }

            /// <summary>
            /// Dereferences connection, so a non-null connection such as one made by Build is
            /// required despite the default.
            /// </summary>
            public override void Run(Connection connection = null)
            {
                var generator = connection.SignalGenerator;
                this.Waveform.UpdateExportService(this.ExportService);
                this.Waveform.CalculateRms();
                // For a waveform rms of 2, ExtraScaling becomes 1/2 = 0.5 and the rms is
                // recalculated; an rms of 1 or less skips scaling.
                if (this.Waveform.Rms > 1)
                {
                    // set extrascaling to limit the waveform rms to 1 v
                    this.Waveform.ExtraScaling = 1 / this.Waveform.Rms;
                    this.Waveform.CalculateRms();
                    this.Log.Info("ExtraScaling is {0}.", this.Waveform.ExtraScaling);
                }

                // Mirror spectrum is rejected after scaling but before anything is downloaded.
                if (this.MirrorSpectrumEnabled)
                {
                    throw new NotSupportedException("Mirror spectrum is not supported.");
                }

                var fileDownloader = new FileDownloader();
                var downloadItem = this.Waveform.CreateDownloadItem();
                downloadItem.Initialize();
                downloadItem.SelectedAfterDownload = this.SelectedAfterDownload;
                fileDownloader.Download(generator, downloadItem);
            }
        }
    }
}
