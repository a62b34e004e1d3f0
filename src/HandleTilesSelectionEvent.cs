/*
 * Message published through the event aggregator naming the auto function whose tiles are being
 * chosen and which selection step to perform.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;


namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class HandleTilesSelectionEvent
    {
        public IAutoFunction AutoFunction { get; }

        public TilesSelectionRequest Request { get; }

        public HandleTilesSelectionEvent(IAutoFunction autoFunction, TilesSelectionRequest request)
        {
            this.AutoFunction = autoFunction;
            this.Request = request;
        }
    }
}
