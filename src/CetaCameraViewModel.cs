/*
 * Exposes a camera model's noise-reduction flag and summed-frame count to the view, and reads and
 * writes both straight through to the model. When the base class reports a camera change, both
 * properties are announced again so bound controls read the new model values.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;


namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class CetaCameraViewModel : CameraViewModel
    {
        private readonly ICetaCameraModel model;

        public CetaCameraViewModel(ICetaCameraModel model)
            : base(model)
        {
            this.model = model;
        }

        protected override void OnCameraChanged(object sender, EventArgs e)
        {
            base.OnCameraChanged(sender, e);
            OnPropertyChanged("NoiseReduction");
            OnPropertyChanged("FramesSummed");
        }

        public bool NoiseReduction
        {
            get { return this.model.NoiseReduction; }
            set { this.model.NoiseReduction = value; }
        }

        /// <summary>
        /// The validation attribute rejects counts below one. The setter does no check of its own,
        /// so the model receives whatever value is assigned.
        /// </summary>
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(Resources), ErrorMessageResourceName = nameof(Resources.CetaCameraViewModel_FramesSummed_FramesSummedValueNotPositive))]
        public int FramesSummed
        {
            get { return this.model.FramesSummed; }
            set { this.model.FramesSummed = value; }
        }
    }
}
