// Stand-in for the plug-in back end's parameters of one STEM detector: holds them and raises their changes.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface IStemDetectorParameters : INotifyPropertyChanged
    {
        bool IsSelectionAllowed { get; }

        bool IsSelected { get; set; }

        /// <summary>Gets or sets the contrast as a fraction (0 to 1).</summary>
        double? Contrast { get; set; }

        /// <summary>Gets or sets the brightness as a fraction (0 to 1).</summary>
        double? Brightness { get; set; }
    }

    public class StemDetectorParameters : IStemDetectorParameters
    {
        private bool isSelectionAllowed = true;
        private bool isSelected;
        private double? contrast;
        private double? brightness;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelectionAllowed
        {
            get => isSelectionAllowed;
            set => Set(ref isSelectionAllowed, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }

        public double? Contrast
        {
            get => contrast;
            set => Set(ref contrast, value);
        }

        public double? Brightness
        {
            get => brightness;
            set => Set(ref brightness, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
