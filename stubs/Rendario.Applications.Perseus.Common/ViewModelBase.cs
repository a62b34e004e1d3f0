// Stand-in for the Perseus host's view-model base, the older name of the Maps host's one.
namespace Rendario.Applications.Perseus.Common.ViewModels
{
    public abstract class ViewModelBase : Maps.Plugins.ViewModels.ViewModelBase
    {
    }
}
