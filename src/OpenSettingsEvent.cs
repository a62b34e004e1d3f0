/*
 * Carries one auto-function view model, set at construction and read-only afterwards, for whatever
 * handles this event.
 */
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class OpenSettingsEvent
    {
        public AutoFunctionViewModelBase AutoFunctionVm { get; }

        public OpenSettingsEvent(AutoFunctionViewModelBase autoFunctionVm)
        {
            this.AutoFunctionVm = autoFunctionVm;
        }
    }
}
