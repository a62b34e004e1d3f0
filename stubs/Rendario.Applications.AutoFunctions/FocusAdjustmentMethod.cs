// Stand-in for the auto-function library's ways of measuring focus.
namespace Rendario.Applications.AutoFunctions.Datamodel
{
    /// <summary>Ways of measuring focus; the names for focusing after a given defocus are aliases.</summary>
    public enum FocusAdjustmentMethod
    {
        Defocus,
        AUTO_FOCUS_AFTER_GIVEN_DEFOCUS = Defocus,
        AxialProjection,
        SigmaBased,
    }
}
