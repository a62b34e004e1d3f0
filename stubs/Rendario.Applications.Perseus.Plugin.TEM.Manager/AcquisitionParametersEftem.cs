// Stand-in for the plug-in back end's EFTEM acquisition parameters: the TEM ones, taken with the energy filter.
namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class AcquisitionParametersEftem : AcquisitionParametersTem
    {
    }
}
