/*
 * Exposes a camera model's electron counting and integrated-image alignment to the view, and
 * passes values straight through to the model. A camera change announces both flags again,
 * together with the visibility flag, because that flag is read from the model's support property.
 */
using System;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class FalconEcCameraViewModel : CameraViewModel
    {
        private readonly IFalconEcCameraModel model;

        public FalconEcCameraViewModel(IFalconEcCameraModel model)
            : base(model)
        {
            this.model = model;
        }

        protected override void OnCameraChanged(object sender, EventArgs e)
        {
            base.OnCameraChanged(sender, e);
            OnPropertyChanged("ElectronCounting");
            OnPropertyChanged("AlignIntegratedImage");
            OnPropertyChanged("IsAlignIntegratedImageVisible");
        }

        public bool ElectronCounting
        {
            get { return this.model.ElectronCounting; }
            set { this.model.ElectronCounting = value; }
        }

        public bool AlignIntegratedImage
        {
            get { return this.model.AlignIntegratedImage; }
            set
            {
                // A write is dropped when the model reports no support. The getter then keeps
                // returning the model's previous value.
                if (this.model.IsAlignIntegratedImageSupported)
                {
                    this.model.AlignIntegratedImage = value;
                }
            }
        }

        public bool IsAlignIntegratedImageVisible
        {
            get { return this.model.IsAlignIntegratedImageSupported; }
        }
    }
}
