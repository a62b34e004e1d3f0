/*
 * Camera view model for a BioQuantum camera that adds an ElectronCounting setting, read from and
 * written to the model.
 */
using System;

using Rendario.Applications.Perseus.Plugin.TEM.Manager;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <inheritdoc />
    public class BioQuantumCameraViewModel : CameraViewModel
    {
        private readonly IBioQuantumCameraModel model;

        /// <inheritdoc />
        public BioQuantumCameraViewModel(IBioQuantumCameraModel model): base(model)
        {
            this.model = model;
        }

        /// <inheritdoc />
        protected override void OnCameraChanged(object sender, EventArgs e)
        {
            base.OnCameraChanged(sender, e);

            // Any camera change also re-announces ElectronCounting, because its value comes from
            // the model and is not stored here.
            OnPropertyChanged(nameof(ElectronCounting));
        }

        /// <summary>
        /// The value is not cached, and setting it raises no change notification here. Bindings
        /// refresh only when the model raises CameraChanged.
        /// </summary>
        public bool ElectronCounting
        {
            get => model.ElectronCounting;
            set => model.ElectronCounting = value;
        }
    }
}
