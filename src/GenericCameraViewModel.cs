using System.Windows;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// Instances of this type are used for 'generic' cameras (unknown plugins/services) when properties are used that 
    /// cannot be handled generically (e.g. 'ExposureSeconds')
    /// </summary>
    public class GenericCameraViewModel : CameraViewModel
    {
        public GenericCameraViewModel(ICameraModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Always collapsed, so panels bound to Visibility stay hidden for cameras that this
        /// generic view model cannot handle.
        /// </summary>
        public override Visibility Visibility => Visibility.Collapsed;
    }
}
