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
            FinalStageAngle = other.FinalStageAngle;
            MaximumZHeightDeviation = other.MaximumZHeightDeviation;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the stage angle the routine ends at, in radians.</summary>
        public double FinalStageAngle { get; set; } = 15 * System.Math.PI / 180;

        /// <summary>Gets or sets the largest Z-height deviation the routine accepts, in meters.</summary>
        public double MaximumZHeightDeviation { get; set; } = 1e-6;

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
