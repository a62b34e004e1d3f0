/*
 * Holds the scale, angle and registration quality shown in a dialog, all fixed at construction,
 * and tracks whether the dialog is closing. Close sets IsClosing and raises Closing only once per
 * close. SetClosed clears the flag so that a later Close can raise the event again.
 */
using System;

using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;

using Maps.Plugins.ViewModels;


namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class CreateTilingCorrectionDialogViewModel : ViewModelBase, IClosing
    {
        private bool isClosing;

        public double Scale { get; }

        public Angle Angle { get; }

        public IRegistrationQuality Quality { get; }

        public CreateTilingCorrectionDialogViewModel(double scale, Angle angle, IRegistrationQuality quality)
        {
            this.Scale = scale;
            this.Angle = angle;
            this.Quality = quality;
        }

        public bool IsClosing
        {
            get => this.isClosing;
            private set
            {
                // PropertyChanged is raised only when the value really changes, so repeated Close
                // or SetClosed calls add no extra notifications.
                if (this.isClosing != value)
                {
                    this.isClosing = value;
                    this.OnPropertyChanged(nameof(this.IsClosing));
                }
            }
        }

        public event EventHandler Closing;

        private void Close()
        {
            if (!this.IsClosing)
            {
                this.IsClosing = true;
                this.Closing?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetClosed()
        {
            this.IsClosing = false;
        }
    }
}
