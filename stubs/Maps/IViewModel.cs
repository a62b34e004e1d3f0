// Stand-in for the Maps host's view-model interface.
using System.ComponentModel;

namespace Maps.Plugins.Interfaces
{
    public interface IViewModel : INotifyPropertyChanged
    {
    }
}
