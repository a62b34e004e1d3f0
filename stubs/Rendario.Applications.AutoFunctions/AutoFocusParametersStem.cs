// Stand-in for the auto-function library's STEM auto-focus parameters: adds the focus search steps.
namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoFocusParametersStem : AutoFocusParameters
    {
        public AutoFocusParametersStem()
        {
        }

        public AutoFocusParametersStem(AutoFocusParametersStem other)
            : base(other)
        {
            FineSearchOnly = other.FineSearchOnly;
            CoarseStep = other.CoarseStep;
            FineStep = other.FineStep;
            NumberOfSteps = other.NumberOfSteps;
            DwellTime = other.DwellTime;
        }

        public bool FineSearchOnly { get; set; }

        /// <summary>Gets or sets the focus step of the coarse search, in meters.</summary>
        public double CoarseStep { get; set; } = 2e-6;

        /// <summary>Gets or sets the focus step of the fine search, in meters.</summary>
        public double FineStep { get; set; } = 2e-7;

        public int NumberOfSteps { get; set; } = 5;

        /// <summary>Gets or sets the dwell time of the focus images, in seconds.</summary>
        public double DwellTime { get; set; } = 2e-6;
    }
}
