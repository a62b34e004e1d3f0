// Stand-in for the plug-in back end's iDPC processing: queues processing for STEM tile sets acquired in DPC mode.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface IIdpcProcessingService
    {
        bool CanProcessIdpc(ITileLayer tileLayer);

        void QueueIdpcProcessing(ITileLayer tileLayer);
    }

    public class IdpcProcessingService : IIdpcProcessingService
    {
        /// <summary>Gets the tile layers acquired with DPC mode enabled.</summary>
        public HashSet<ITileLayer> DpcLayers { get; } = new HashSet<ITileLayer>();

        public List<ITileLayer> Queued { get; } = new List<ITileLayer>();

        public bool CanProcessIdpc(ITileLayer tileLayer) => tileLayer != null && DpcLayers.Contains(tileLayer);

        public void QueueIdpcProcessing(ITileLayer tileLayer) => Queued.Add(tileLayer);
    }
}
