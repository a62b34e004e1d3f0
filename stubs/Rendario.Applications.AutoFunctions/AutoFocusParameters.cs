// Stand-in for the auto-function library's auto-focus parameters: a copyable set that raises its changes.
using System.ComponentModel;

namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoFocusParameters : INotifyPropertyChanged
    {
        private FocusAdjustmentMethod focusMethod;

        public AutoFocusParameters()
        {
        }

        public AutoFocusParameters(AutoFocusParameters other)
        {
            focusMethod = other.focusMethod;
            DesiredDefocus = other.DesiredDefocus;
            IterateToDefocus = other.IterateToDefocus;
            UseAutoStigmate = other.UseAutoStigmate;
            UseThreeImageMethod = other.UseThreeImageMethod;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FocusAdjustmentMethod FocusMethod
        {
            get => focusMethod;
            set
            {
                focusMethod = value;
                OnPropertyChanged(nameof(FocusMethod));
            }
        }

        /// <summary>Gets or sets the defocus set after focusing, in meters.</summary>
        public double DesiredDefocus { get; set; }

        /// <summary>Gets or sets the defocus the focusing iterates to, in meters.</summary>
        public double IterateToDefocus { get; set; }

        public bool UseAutoStigmate { get; set; }

        public bool UseThreeImageMethod { get; set; }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
