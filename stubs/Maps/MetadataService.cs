// Stand-in for the Maps host's metadata service: remembers which layers have their metadata stored.
using System;
using System.Collections.Generic;

namespace Maps.Common.Services.Metadata.Interfaces
{
    public interface IMetadataService
    {
        bool CheckMetadata(Guid layerGuid);

        void StoreAllLayerMetadata(Guid layerGuid, Guid sourceGuid);
    }

    public class MetadataService : IMetadataService
    {
        /// <summary>Gets each stored layer with the number of times its metadata was stored.</summary>
        public Dictionary<Guid, int> Stored { get; } = new Dictionary<Guid, int>();

        public bool CheckMetadata(Guid layerGuid) => Stored.ContainsKey(layerGuid);

        public void StoreAllLayerMetadata(Guid layerGuid, Guid sourceGuid)
        {
            Stored.TryGetValue(layerGuid, out int count);
            Stored[layerGuid] = count + 1;
        }
    }
}
