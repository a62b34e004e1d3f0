// Stand-in for the auto-function library's STEM auto-focus parameters: adds the focus measure.
namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public class AutoFocusParametersStem : AutoFocusParameters
    {
        private FocusAdjustmentMethod focusMethod;

        public AutoFocusParametersStem()
        {
        }

        public AutoFocusParametersStem(AutoFocusParametersStem other)
            : base(other)
        {
            focusMethod = other.focusMethod;
        }

        public FocusAdjustmentMethod FocusMethod
        {
            get => focusMethod;
            set
            {
                focusMethod = value;
                OnPropertyChanged(nameof(FocusMethod));
            }
        }
    }
}
