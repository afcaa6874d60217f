/*
 * A screen view model that connects a PXI signal analyzer and captures IQ data either into a .mat,
 * .txt or .csv file or into a MATLAB workspace variable. The Connected property works as a two-way
 * switch. Setting it true starts DoConnect on a background task, and setting it false closes the
 * driver. Changes to the model's IsConnected setting flow back into the backing field without
 * running either branch. Each capture goes through DoCapture, which builds a PxiWaveformCapture
 * from the current settings and runs it inside a modal progress dialog.
 */
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Engine;
using SignalStudio.Framework;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SignalStudio.PxiInstruments;

namespace SignalStudio.Hardware.Capture
{
    public class PxiCaptureViewModel : Screen
    {
        private bool isConnecting = false;
        public bool IsConnecting
        {
            get { return this.isConnecting; }
            set
            {
                if (this.isConnecting == value)
                    return;
                this.isConnecting = value;
                NotifyOfPropertyChange(() => IsConnecting);
            }
        }

        public PropertyGridViewModel PropertyGridViewModel { get; private set; }
        public SignalAnalyzerModel Model { get; private set; }
        public MatlabModel MatlabModel { get; private set; }

        public PxiCaptureViewModel(InstrumentModel saModel, MatlabModel matlabModel)
        {
            // Callers must pass a SignalAnalyzerModel, because Model is dereferenced right after
            // this cast.
            this.Model = saModel as SignalAnalyzerModel;
            this.MatlabModel = matlabModel;
            this.PropertyGridViewModel = new PropertyGridViewModel(saModel.SortedSettings());
            // This writes the backing field directly so that the setter's connect and close logic
            // does not run during construction.
            this.connected = Model.IsConnected;
        }

        // Screen LifeCycle
        protected override void OnActivate()
        {
            base.OnActivate();
            // The subscription exists only while the screen is active, because OnDeactivate
            // removes it again.
            Model.IsConnectedSetting.PropertyChanged += ConnectedSetting_PropertyChanged;
        }

        private void View_Activited(object sender, Caliburn.Micro.ActivationEventArgs e)
        {
            Execute.OnUIThreadAsync(() => { connected = Model.IsConnected; NotifyOfPropertyChange(() => Connected); });
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            Model.IsConnectedSetting.PropertyChanged -= ConnectedSetting_PropertyChanged;
        }

        private void ConnectedSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Value changes are mirrored. The field is written directly on the UI thread, so
            // a model-side connect or disconnect updates the toggle without re-entering the
            // setter's connect and close branch.
            if (e.PropertyName == "Value")
                Execute.OnUIThreadAsync(() => { connected = Model.IsConnected; NotifyOfPropertyChange(() => Connected); });
        }

        private bool connected;
        public bool Connected
        {
            get { return connected; }
            set
            {
                if (value == connected)
                    return;

                connected = value;
                NotifyOfPropertyChange(() => Connected);

                // While DoConnect's task runs, further toggles only change the displayed value and
                // neither start a second connect nor close the driver.
                if (IsConnecting)
                    return;

                // For example, switching on while the model is disconnected runs DoConnect. Every
                // other change goes to the else branch, which closes the driver and clears the
                // model flag. That includes the continuation setting false after a failed connect.
                if (value && !Model.IsConnected)
                    DoConnect();
                else
                {
                    Model.Driver.Close();
                    Model.IsConnected = false;
                }
            }
        }

        public void CaptureToFile()
        {
            // Unlike CaptureToMatlab, this method never tries to connect, and it does nothing when
            // disconnected.
            if (!Model.IsConnected)
                return;

            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "*.mat|*.mat|*.txt|*.txt|*.csv|*.csv";

            if (dlg.ShowDialog() == true)
            {
                var capdata = this.DoCapture();
                if (capdata == null)
                    return;

                var filename = dlg.FileName;
                IQFile iq = null;
                // The writer is chosen by extension, ignoring case. Any other extension yields no
                // writer, and the captured data is dropped.
                if (filename.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
                    iq = new IQMatlabFile(filename);
                else if (filename.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ||
                    filename.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                        iq = new IQTextFile(filename);
                if (iq != null)
                    iq.WriteComplex64(capdata);
            }
        }

        public void CaptureToMatlab()
        {
            if (!CheckConnection())
                return;

            var dlg = new VariableBrowserViewModel(this.MatlabModel);

            if (Framework.Results.Loader.ShowDialog(dlg) == true)
            {
                var varName = dlg.VariableName;
                if (!Model.IsConnected)
                    return;

                var capdata = this.DoCapture();
                if (capdata == null || capdata.Length == 0)
                    return;

                // The data is only pushed when a name was entered and the MATLAB service has
                // started. Otherwise the capture is discarded without a message.
                if (!string.IsNullOrWhiteSpace(varName) && this.MatlabModel.Service().Started)
                {
                    this.MatlabModel.PutComplexArray(varName, capdata);
                }
            }
        }

        public bool CheckConnection()
        {
            // Because ModelConnect logs failures instead of throwing, the result is read back from
            // Model.IsConnected.
            if (string.IsNullOrWhiteSpace(Model.Address))
            {
                Framework.Results.Loader.ShowMessageBox("The instrument address is emtpy.", string.Empty, MessageBoxOptions.Ok);
                return false;
            }

            if (!Model.IsConnected)
            {
                ModelConnect();
            }
            return Model.IsConnected;
        }

        private Complex[] DoCapture()
        {
            // capdata is assigned inside the progress action's closure and stays null unless that
            // action sets it. Callers rely on this null check.
            Complex[] capdata = null;

            var progress = new ProgressViewModel()
            {
                DisplayName = "Capture",
                Action = x => { capdata = new PxiWaveformCapture(null, Model.Frequency, Model.TriggerSource, Model.TriggerDelay, Model.SampleRate, Model.RefPowerMode, Model.RefPower, Model.CaptureLength, Model.MirrorSpectrumEnabled).Capture(Model.Driver as ISignalAnalyzer); },
                CancelAction = x => { },
                CancelVisible = false,
            };
            progress.Do(vw =>
                {
                    Framework.Results.Loader.ShowDialog(vw);
                });

            
            return capdata;
        }

        #region Connect
        protected virtual void DoConnect()
        {
            IsConnecting = true;

            Task.Factory.StartNew(() =>
                {
                    StaticMethods.UpdateCulture();
                    var start = DateTime.Now;
                    this.ModelConnect();

                    var span = DateTime.Now - start;
                    // Fast attempts are padded. If connecting took under 200 ms, a further 200 ms
                    // sleep follows, so a 50 ms connect finishes after about 250 ms.
                    if (span.TotalMilliseconds < 200)
                        Thread.Sleep(200);
                }).ContinueWith(task =>
                    {
                        // This runs on the synchronization context captured when DoConnect was
                        // called. IsConnecting is cleared first, so that assigning the real state
                        // can close the driver after a failure.
                        IsConnecting = false;
                        Connected = Model.IsConnected;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void ModelConnect()
        {
            try
            {
                Model.Driver.Connect(Model.Address);
                if (Model.Driver.IsConnected())
                {
                    // Ranges are initialized before IsConnected is set. The grid refresh is posted
                    // to the UI thread because this method can run on a worker task.
                    Model.Driver.InitializeRanges(Model);
                    Model.IsConnected = true;
                    Model.Identity = Model.Driver.HardwareResource.Identity;
                    Execute.OnUIThreadAsync(() =>
                    {
                        PropertyGridViewModel.UpdateGui();
                    });
                }
                else
                {
                    Model.IsConnected = false;
                    // This exception is caught just below and only logged, so callers detect
                    // failure through Model.IsConnected alone.
                    throw new InvalidOperationException("The instrument is not connected.");
                }
            }
            catch (Exception ex)
            {
                Model.Get<Log>().Error(ex);
            }
        }
        #endregion
    }
}
