using System;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Maps.Plugins.ViewModels;
using System.Windows;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// ViewModel for TEM Camera
    /// </summary>
    public abstract class CameraViewModel : ViewModelBase
    {
        
        private readonly ICameraModel model;

        /// <summary>
        /// CameraViewModel constructor, stores the model and listens to its camera changes.
        /// </summary>
        protected CameraViewModel(ICameraModel model)
        {
            this.model = model;
            // Each view model stays subscribed to its model's CameraChanged. Nothing here removes
            // the handler.
            this.model.CameraChanged += OnCameraChanged;
        }

        /// <summary>
        /// Camera changed event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnCameraChanged(object sender, EventArgs e)
        {
            // Only IsSelected is announced. CameraName is also read from the model but is not
            // re-announced when the camera changes.
            OnPropertyChanged(nameof(IsSelected));
        }

        #region Properties

        /// <summary>
        /// Camera name
        /// </summary>
        public string CameraName => model.CameraName;

        /// <summary>
        /// if the camera is the selected camera
        /// </summary>
        public bool IsSelected => model.IsSelected;

        /// <summary>
        /// if the camera can be selected from the UI
        /// </summary>
        public virtual Visibility Visibility => Visibility.Visible;

        #endregion


        /// <summary>
        /// Default description of the camera.
        /// </summary>
        /// <returns>a string containing the Camera information</returns>
        public override string ToString()
        {
            // The camera name is what appears wherever the view model is shown as text.
            return CameraName;
        }
    }
}
