// Stand-in for the auto-function library's ways of measuring focus.
namespace Rendario.Applications.AutoFunctions.Datamodel
{
    public enum FocusAdjustmentMethod
    {
        AxialProjection,
        SigmaBased,
    }
}
