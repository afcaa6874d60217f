namespace SignalStudio.Hardware.Playback
{
    /// <summary>
    /// View model for the PxiPlaybackView: the playback actions of the VxtPlaybackViewModel for the M9381A.
    /// </summary>
    public class PxiPlaybackViewModel : VxtPlaybackViewModel
    {
        /// <summary>
        /// Initializes a new instance of the PxiPlaybackViewModel class.
        /// </summary>
        /// <param name="playbackModel">The playbackModel.</param>
        /// <param name="matlabModel">The matlabModel.</param>
        public PxiPlaybackViewModel(PlaybackModel playbackModel, MatlabModel matlabModel)
            : base(playbackModel, matlabModel)
        {
        }

        /// <summary>
        /// Called when activating; keeps the model's own identity while it is not connected.
        /// </summary>
        protected override void OnActivate()
        {
            // base.OnActivate can change Model.Identity; the earlier value is put back only while
            // the driver is not connected.
            var identity = Model.Identity;
            base.OnActivate();
            if (!Model.Driver.IsConnected()) Model.Identity = identity;
        }
    }
}
