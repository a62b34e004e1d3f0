// Stand-in for the plug-in back end's histogram settings: holds the value and raises its change.
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemHistogramSettings : INotifyPropertyChanged
    {
        bool AutoHistogramEqualization { get; set; }
    }

    public class TemHistogramSettings : ITemHistogramSettings
    {
        private bool autoHistogramEqualization;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AutoHistogramEqualization
        {
            get => autoHistogramEqualization;
            set
            {
                autoHistogramEqualization = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AutoHistogramEqualization)));
            }
        }
    }
}
