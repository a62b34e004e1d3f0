// Stand-in for the auto-function library's auto-focus parameters: a copyable set that raises its changes.
using System.ComponentModel;

namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoFocusParameters : INotifyPropertyChanged
    {
        private int iterations;

        public AutoFocusParameters()
        {
        }

        public AutoFocusParameters(AutoFocusParameters other)
        {
            iterations = other.iterations;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Iterations
        {
            get => iterations;
            set
            {
                iterations = value;
                OnPropertyChanged(nameof(Iterations));
            }
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
