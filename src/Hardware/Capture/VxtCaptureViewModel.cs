/*
 * Connects a capture instrument, mirrors its connection state in a bindable Connected flag, and
 * captures IQ data to a file or to a Matlab workspace variable. When the UI toggles Connected, the
 * setter either starts DoConnect on a background task or closes the driver. ModelConnect does the
 * actual connect and logs failures instead of throwing, so callers read Model.IsConnected
 * afterwards. While the screen is active it listens to the model's IsConnectedSetting, so changes
 * made elsewhere refresh the flag on the UI thread. Both capture commands go through DoCapture,
 * which runs the capture inside a modal progress dialog.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using SignalStudio.Controls;
using SignalStudio.Engine;
using SignalStudio.Framework;
using SignalStudio.Framework.Results;
using Caliburn.Micro;
using Microsoft.Win32;
using Keysight.KtMPxiChassis.ChassisControl;
using System.Threading.Tasks;

namespace SignalStudio.Hardware.Capture
{
    public class VxtCaptureViewModel : Screen
    {
        #region Fields

        /// <summary>
        /// True while DoConnect's background task runs; the Connected setter checks it so a toggle
        /// made during a connect does not touch the driver.
        /// </summary>
        private bool isConnecting;
        /// <summary>
        /// Backing field for Connected. OnActivate and the event handlers write it directly so that
        /// resyncing the flag does not run the setter's connect or close logic.
        /// </summary>
        private bool connected;

        public PropertyGridViewModel PropertyGridViewModel { get; private set; }

        public SignalAnalyzerModel Model { get; private set; }

        public MatlabModel MatlabModel { get; private set; }

        public CaptureModel CaptureModel { get; private set; }
        #endregion

        #region Constructor
        public VxtCaptureViewModel(VxtCaptureModel captureModel, MatlabModel matlabModel)
        {
            this.CaptureModel = captureModel;
            this.Model = captureModel.SignalAnalyzerModel;
            this.MatlabModel = matlabModel;

            // update the gui

            this.PropertyGridViewModel = new PropertyGridViewModel(this.Model.SortedSettings());
            // Assigned to the field rather than the property, so building the view model never
            // opens or closes the driver.
            this.connected = this.Model.IsConnected;
        }
        #endregion

        #region Override methods
        protected override void OnActivate()
        {
            base.OnActivate();
            // Removed again in OnDeactivate, so handlers do not pile up across repeated
            // activations.
            this.Model.IsConnectedSetting.PropertyChanged += this.ConnectedSetting_PropertyChanged;

            // update connection status
            this.connected = this.Model.Driver.IsConnected();
            this.Model.IsConnected = this.connected;
            if (this.Model.Driver.IsConnected())
            {
                this.Model.Identity = this.Model.Driver.HardwareResource.Identity;
            }
            else
            {
                this.Model.Identity = "Keysight Technologies, M942XA";
            }

            // The field is already updated; only the change notification is posted to the UI
            // thread.
            Execute.OnUIThreadAsync(() => this.NotifyOfPropertyChange(() => this.Connected));
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            this.Model.IsConnectedSetting.PropertyChanged -= this.ConnectedSetting_PropertyChanged;
        }
        #endregion


        #region Command
        public void CaptureToFile()
        {
            // Unlike CaptureToMatlab, this command never tries to connect; it does nothing when
            // disconnected.
            if (!this.Model.IsConnected)
            {
                return;
            }

            var saveDialog = new SaveFileDialog();
            saveDialog.Filter = "*.mat|*.mat|*.txt|*.txt|*.csv|*.csv";
            if (saveDialog.ShowDialog() == true)
            {
                // The capture runs only after a file name is accepted, so cancelling the dialog
                // costs no capture.
                Complex[] iqData = this.DoCapture();
                if (iqData == null)
                {
                    return;
                }

                var file = saveDialog.FileName;
                IQFile writer = null;
                // The extension check ignores case, so "run1.MAT" gets the Matlab writer, while
                // .txt and .csv share the text writer. Any other extension leaves writer null, and
                // the captured data is dropped.
                if (file.EndsWith(".mat", StringComparison.OrdinalIgnoreCase))
                {
                    writer = new IQMatlabFile(file, "");
                }
                else if (file.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ||
                    file.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    writer = new IQTextFile(file);
                }

                if (writer == null)
                {
                    return;
                }

                writer.WriteComplex64(iqData);
            }
        }

        public void CaptureToMatlab()
        {
            // CheckConnection may connect synchronously on this thread before the variable dialog
            // opens.
            if (!this.CheckConnection())
            {
                return;
            }

            var dlg = new VariableBrowserViewModel(this.MatlabModel);
            var result = Loader.ShowDialog(dlg);
            if (result == true)
            {
                var file = dlg.VariableName;

                // try connection
                if (!this.Model.IsConnected)
                {
                    return;
                }

                var iqData = this.DoCapture();
                // An empty capture is skipped here, whereas CaptureToFile only rejects null.
                if (iqData == null || iqData.Length == 0)
                {
                    return;
                }

                // A blank variable name or a service that has not started silently drops the
                // captured data.
                if (!string.IsNullOrWhiteSpace(file) && this.MatlabModel.Service().Started)
                {
                    this.MatlabModel.PutComplexArray(file, iqData);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns false after a message box when the address is blank. Otherwise it connects
        /// synchronously through ModelConnect if needed and returns the resulting model flag.
        /// ModelConnect logs its errors, so a false result is the caller's only sign of failure.
        /// </summary>
        public bool CheckConnection()
        {
            if (string.IsNullOrWhiteSpace(this.Model.Address))
            {
                Loader.ShowMessageBox("The instrument address is emtpy.");
                return false;
            }

            if (!this.Model.IsConnected)
            {
                this.ModelConnect();
            }

            return this.Model.IsConnected;
        }

        #region Private methods
        /// <summary>
        /// The progress Action writes iqData through the closure. The method returns whatever the
        /// capture left there, or null if the action never assigned it. Cancel is hidden and its
        /// action is empty, so a started capture cannot be stopped from the dialog.
        /// </summary>
        private Complex[] DoCapture()
        {
            var iqData = default(Complex[]);

            var vm = new ProgressViewModel
            {
                DisplayName = "Capture",
                Action = x => { var capture = this.CaptureModel.CreateIQCapture(); capture.Run(this.CaptureModel.Build(null)); iqData = capture.Output; },
                CancelAction = x => { },
                CancelVisible = false,
            };

            vm.Do(vw =>
                {
                    Loader.ShowDialog(vw);
                });
            return iqData;
        }
        #endregion

        #region IsConnecting
        public bool IsConnecting
        {
            get { return this.isConnecting; }
            set
            {
                // The equality guard avoids raising a notification when the value has not changed.
                if (this.isConnecting == value)
                {
                    return;
                }

                this.isConnecting = value;
                this.NotifyOfPropertyChange(() => this.IsConnecting);
            }
        }
        #endregion

        #region Events
        private void View_Activited(object sender, ActivationEventArgs e)
        {
            Execute.OnUIThreadAsync(() =>
            {
                this.connected = this.Model.IsConnected;
                this.NotifyOfPropertyChange(() => this.Connected);
            });
        }

        private void ConnectedSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the setting's Value matter; other property notifications from the
            // setting are ignored.
            if (e.PropertyName == "Value")
            {
                Execute.OnUIThreadAsync(() =>
                {
                    // Writes the field, not the property, so an external connection change is only
                    // reflected and does not re-trigger connect or close.
                    connected = this.Model.IsConnected;
                    this.NotifyOfPropertyChange(() => this.Connected);
                });
            }
        }

        /// <summary>
        /// The setter is driven by the UI toggle. When no connect is in progress, true with the
        /// model disconnected starts DoConnect. Every other change, including false, closes the
        /// driver and clears the model flag.
        /// </summary>
        public bool Connected
        {
            get { return this.connected; }
            set
            {
                if (value == this.connected) return;
                this.connected = value;
                this.NotifyOfPropertyChange(() => this.Connected);

                // A toggle made while DoConnect runs only updates the displayed flag; the
                // continuation later overwrites it with the real state.
                if (this.IsConnecting)
                {
                    return;
                }

                if (value && !this.Model.IsConnected)
                {
                    this.DoConnect();
                }
                else
                {
                    this.Model.Driver.Close();
                    this.Model.IsConnected = false;
                }
            }
        }

        /// <summary>
        /// Runs ModelConnect on a thread-pool task. The continuation is scheduled on the
        /// synchronization context captured at the call, so this must be called from a thread that
        /// has one, such as the UI thread.
        /// </summary>
        protected virtual void DoConnect()
        {
            this.IsConnecting = true;

            Task.Factory.StartNew(() =>
            {
                SignalStudio.StaticMethods.UpdateCulture();
                var sw = DateTime.Now;

                ModelConnect();

                // A connect that returns in 50 ms still keeps IsConnecting set for about 250 ms in
                // total; a connect that takes 200 ms or longer adds no delay.
                if ((DateTime.Now - sw).TotalMilliseconds < 200)
                {
                    System.Threading.Thread.Sleep(200);
                }
                // connection does not support cancellation
            }).ContinueWith(task =>
            {
                // Cleared before Connected is assigned, so a failed connect (Connected becoming
                // false) reaches the setter's close branch instead of being stopped by the
                // IsConnecting guard.
                this.IsConnecting = false;

                // keep gui button status the same as the actual connection status
                this.Connected = this.Model.IsConnected;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Calls CaptureModel.Connect and then checks the driver. On success it sets the flag and
        /// identity and refreshes the property grid on the UI thread. On failure the exception,
        /// including one thrown by Connect itself, is caught and logged. If Connect throws, the
        /// model flag keeps its previous value.
        /// </summary>
        public void ModelConnect()
        {
            try
            {
                this.CaptureModel.Connect();
                if (this.Model.Driver.IsConnected())
                {
                    this.Model.IsConnected = true;
                    this.Model.Identity = this.Model.Driver.HardwareResource.Identity;
                    Execute.OnUIThreadAsync(() =>
                    {
                        this.PropertyGridViewModel.UpdateGui();
                    });
                }
                else
                {
                    this.Model.IsConnected = false;
                    // Thrown only so that the catch below logs this case like any other failure.
                    throw new InvalidOperationException("The instrument is not connected.");
                }
            }
            catch (Exception ex)
            {
                this.Model.Get<Log>().Error(ex);
            }
        }

        #endregion
    }
}
