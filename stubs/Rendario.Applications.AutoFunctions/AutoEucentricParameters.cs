// Stand-in for the auto-function library's auto-eucentric parameters: a copyable set that raises its changes.
using System.ComponentModel;

namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoEucentricParameters : INotifyPropertyChanged
    {
        private int iterations;

        public AutoEucentricParameters()
        {
        }

        public AutoEucentricParameters(AutoEucentricParameters other)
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
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Iterations)));
            }
        }
    }
}
