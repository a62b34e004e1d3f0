// Stand-in for the auto-function library's auto-eucentric parameters: a copyable set that raises its changes.
using System.ComponentModel;

namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoEucentricParameters : INotifyPropertyChanged
    {
        private double finalStageAngle;
        private double maximumZHeightDeviation;

        public AutoEucentricParameters()
        {
        }

        public AutoEucentricParameters(AutoEucentricParameters other)
        {
            finalStageAngle = other.finalStageAngle;
            maximumZHeightDeviation = other.maximumZHeightDeviation;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets or sets the stage angle the routine ends at, in radians.</summary>
        public double FinalStageAngle
        {
            get => finalStageAngle;
            set
            {
                finalStageAngle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FinalStageAngle)));
            }
        }

        /// <summary>Gets or sets the largest Z-height deviation the routine accepts, in meters.</summary>
        public double MaximumZHeightDeviation
        {
            get => maximumZHeightDeviation;
            set
            {
                maximumZHeightDeviation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaximumZHeightDeviation)));
            }
        }
    }
}
