// Stand-in for the Maps host's interface of a plug-in's acquisition parameters.
namespace Maps.Plugins.Interfaces
{
    public interface IAcquisitionParameters
    {
    }
}
