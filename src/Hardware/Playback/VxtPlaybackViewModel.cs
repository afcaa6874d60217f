/*
 * Backs the playback view: it shows the first sub-model's settings in a property grid, drives
 * connect and disconnect from a Connected toggle, and downloads waveforms from files or MATLAB
 * variables. Connecting runs on a background task while IsConnecting blocks further toggle side
 * effects, and the result is written back through Connected on the UI thread. While the screen is
 * active it listens to each sub-model's IsConnected setting so the toggle follows connection
 * changes made elsewhere. Both download commands first make sure a connection exists and then run
 * the transfer inside a progress dialog.
 */
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;


namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// View model for the VxtPlaybackView.
    /// </summary>
    public class VxtPlaybackViewModel : Screen
    {
        /// <summary>
        /// The field indicating whether it is connecting.
        /// </summary>
        bool isConnecting;

        /// <summary>
        /// The field indicating whether it is connected.
        /// </summary>
        bool connected;
        
        /// <summary>
        /// Initializes a new instance of the VxtPlaybackViewModel class.
        /// </summary>
        /// <param name="playbackModel">The playbackModel.</param>
        /// <param name="matlabModel">The matlabModel.</param>
        public VxtPlaybackViewModel(PlaybackModel playbackModel, MatlabModel matlabModel)
        {
            PlaybackModel = playbackModel;
            MatlabModel = matlabModel;
            // Takes the first sub-model and assumes it is a SignalGeneratorModel; the property
            // grid is built once from its sorted settings.
            Model = PlaybackModel.SubModels().ToArray()[0] as SignalGeneratorModel;
            PropertyGridViewModel = new PropertyGridViewModel(Model.SortedSettings());
            connected = Model.IsConnected;
        }

        /// <summary>
        /// Gets the PropertyGridViewModel.
        /// </summary>
        public PropertyGridViewModel PropertyGridViewModel { get; private set; }

        /// <summary>
        /// Gets/Sets the Model. 
        /// </summary>
        public SignalGeneratorModel Model { get; private set; }

        /// <summary>
        /// Gets the MatlabModel.
        /// </summary>
        public MatlabModel MatlabModel { get; private set; }

        /// <summary>
        /// Gets the PlaybackModel.
        /// </summary>
        public PlaybackModel PlaybackModel { get; private set; }


        /// <summary>
        /// Gets or sets the value indicating whether it is connecting.
        /// </summary>
        public bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                // Skipping unchanged values avoids redundant change notifications.
                if (isConnecting == value) return;

                isConnecting = value;
                NotifyOfPropertyChange(() => IsConnecting);
            }
        }

        #region Screen

        /// <summary>
        /// Called when activating.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            // Subscribes on every activation; OnDeactivate removes the same handler so repeated
            // activations do not stack duplicates.
            PlaybackModel.SubModels().ForEach(x => { x.IsConnectedSetting.PropertyChanged += IsConnectedSetting_PropertyChanged; });
            
            // Resynchronizes from the driver's live state, and falls back to the fixed identity
            // text when disconnected.
            connected = Model.Driver.IsConnected();
            Model.IsConnected = connected;
            if (Model.Driver.IsConnected()) Model.Identity = Model.Driver.HardwareResource.Identity;
            else Model.Identity = "Keysight Technologies, M942XA";
            // The notification is queued to the UI thread rather than raised inline.
            Execute.OnUIThreadAsync(() => { NotifyOfPropertyChange(() => Connected); });
        }

        /// <summary>
        /// Called when deactivating.
        /// </summary>
        /// <param name="close">The value indicating whether close.</param>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // Unsubscribes exactly what OnActivate added.
            PlaybackModel.SubModels().ForEach(x => { x.IsConnectedSetting.PropertyChanged -= IsConnectedSetting_PropertyChanged; });
         }

        /// <summary>
        /// Selects the IsConnectedSetting_PropertyChanged
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The PropertyChangedEventArgs.</param>
        void IsConnectedSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Writes the field, not the property, so an external change updates the toggle without
            // triggering connect or close logic; the toggle is on only when every sub-model is
            // connected.
            connected = PlaybackModel.SubModels().All(x => x.IsConnected);
            Execute.OnUIThreadAsync(() => { NotifyOfPropertyChange(() => Connected); });
        }

        #endregion

        /// <summary>
        /// Gets or sets the Connected.
        /// </summary>
        public bool Connected
        {
            get { return connected; }
            set
            {
                // Notification happens before any side effect, so the view shows the new state at
                // once.
                if (value == connected) return;

                connected = value;
                NotifyOfPropertyChange(() => Connected);

                // While a connect is running, a toggle change is only displayed; DoConnect's
                // continuation later writes the real result back.
                if (IsConnecting) return;

                // Every case except switching on while the playback model reports no connection
                // closes the driver, marks the model disconnected and clears the hardware
                // resource's data.
                if (!value || PlaybackModel.IsConnected)
                {
                    Model.Driver.Close();
                    Model.IsConnected = false;
                    Model.Driver.HardwareResource.ClearData();
                }
                else
                {
                    DoConnect();
                }
            }
        }

        /// <summary>
        /// Do the connecting.
        /// </summary>
        protected virtual void DoConnect()
        {
            IsConnecting = true;
            // The connect runs off the UI thread, with the culture set for that thread first.
            Task.Factory.StartNew(() => {
                StaticMethods.UpdateCulture();
                var before = DateTime.Now;
                ModelConnect();
                if (Model.IsConnected) PlaybackModel.UpdateLocalSettings();
                // A connect faster than 200 ms sleeps a further 200 ms, so the busy state stays
                // visible; 50 ms of work gives about 250 ms in all.
                if ((DateTime.Now - before).TotalMilliseconds < 200) Thread.Sleep(200);
            }).ContinueWith((task) =>
            {
                // IsConnecting is cleared first so the write below runs the normal setter; after a
                // failure Connected goes from true to false, which closes the driver and clears
                // its data.
                IsConnecting = false;
                Connected = Model.IsConnected;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Connect to the signal generator.
        /// </summary>
        public void ModelConnect()
        {
            try
            {
                // Called from the background task in DoConnect and synchronously from
                // CheckConnection; failures are logged, never rethrown.
                PlaybackModel.Connect();
                if (Model.Driver.IsConnected())
                {
                    // Ranges are re-read from the connected hardware before the grid refresh
                    // below.
                    Model.Driver.InitializeRanges(Model);
                    Model.IsConnected = true;
                    Model.Identity =Model.Driver.HardwareResource.Identity;
                    Execute.OnUIThreadAsync(() =>
                    {
                        PropertyGridViewModel.UpdateGui();
                    });
                }

                else
                {
                    Model.IsConnected = false;
                    // Caught by this method's own handler, so a failed connect ends up only as a
                    // logged error.
                    throw new InvalidOperationException("The instrument is not connected.");
                }
            }
            catch (Exception exception)
            {
                Model.Get<Log>().Error(exception);
            }
        }

        /// <summary>
        /// Download the local file.
        /// </summary>
        public void DownloadFile()
        {
            if (!CheckConnection())
            {
                return;
            }

            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "*.wfm|*.wfm|*.mat|*.mat|*.txt|*.txt|*.csv|*.csv";
            var result = dlg.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                WaveformReader reader = null;
                string fileName = string.Empty;
                // With two or more files selected, a two-text-file reader is used only when the
                // first file is .txt or .csv, and all names are passed comma-joined.
                if (dlg.FileNames.Length >= 2)
                {
                    fileName = dlg.FileNames[0];
                    if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        reader = new UserDefinedFileReader(new IQTwoTextFiles(dlg.FileNames.Join<string>(",")), this.PlaybackModel.SampleClock);
                    }
                }
                else
                {
                    fileName = dlg.FileName;
                }

                // The instrument-side name is the selected file's name without extension.
                var instrumentFileName = Path.GetFileNameWithoutExtension(Path.GetFileName(fileName));
                var prefix = instrumentFileName.Replace(' ','_').Clip(22);
                if (reader == null)
                {
                    if (fileName.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
                    {
                        reader = new UserDefinedFileReader(new IQMatlabFile(fileName, ""), this.PlaybackModel.SampleClock);
                    }
                    else if (fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        reader = new UserDefinedFileReader(new IQTextFile(fileName), this.PlaybackModel.SampleClock);
                    }
                }

                DoDownload(() =>
                {
                    // A .wfm file is passed straight to the playback model; other types are read,
                    // exported to a temporary file, and that file is downloaded; a file with no
                    // matching reader is not downloaded.
                    if (fileName.EndsWith(".wfm", StringComparison.OrdinalIgnoreCase))
                    {
                        this.PlaybackModel.Download(fileName, instrumentFileName);
                    }
                    else if (reader != null)
                    {
                        var genericWaveform = reader.Go().Output;
                        genericWaveform.UpdateExportService(Model.Get<ExportServiceBase>());
                        var pcFileName = genericWaveform.ExportToTempFile(instrumentFileName);
                        this.PlaybackModel.Download(pcFileName, instrumentFileName);
                    }
                });
            }
        }

        /// <summary>
        /// Download a MATLAB waveform variable.
        /// </summary>
        public void DownloadMatlabWaveform()
        {
            if (!CheckConnection())
            {
                return;
            }

            var dlg = new VariableBrowserViewModel(MatlabModel);
            // Proceeds only when the dialog returns true and a non-blank variable name was chosen.
            if (SignalStudio.Framework.Results.Loader.ShowDialog(dlg) == true && !string.IsNullOrWhiteSpace(dlg.VariableName))
            {
                var variableName = dlg.VariableName;
                DoDownload(() => this.PlaybackModel.Download(MatlabModel.GetComplexArray(variableName), variableName));
            }
        }

        private void DoDownload(Action action)
        {
            // The progress dialog hides cancel and its cancel action does nothing, so a started
            // download runs to the end.
            var viewModel = new ProgressViewModel()
            {
                DisplayName = "Download",
                Action = vw => { action(); },
                CancelAction = vw => { },
                CancelVisible = false
            };

            viewModel.Do(vw => SignalStudio.Framework.Results.Loader.ShowDialog(vw));
        }

        /// <summary>
        /// Do connection availability check.
        /// </summary>
        /// <returns>The value indicating whether it is connection is available.</returns>
        private bool CheckConnection()
        {
            if (!Model.IsConnected)
            {
                // Tries a synchronous connect on the calling thread; the caller stops when the
                // model is still not connected afterwards.
                ModelConnect();
            }

            return Model.IsConnected;
        }
    }
}
