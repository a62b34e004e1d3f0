// Stand-in for the Maps host's per-layer data cache: one parameters object per tile layer.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.Services.Layers.DataCache
{
    public interface ILayerDataCache<T>
    {
        T GetParameters(ITileLayer layer);

        T GetOrCreateParameters(ITileLayer layer);
    }

    public class LayerDataCache<T> : Rendario.Applications.Perseus.Plugin.Interfaces.ILayerDataCache<T>
        where T : class, new()
    {
        private readonly Dictionary<ITileLayer, T> parameters = new Dictionary<ITileLayer, T>();

        public T GetParameters(ITileLayer layer) => layer != null && parameters.TryGetValue(layer, out var found) ? found : null;

        public T GetOrCreateParameters(ITileLayer layer)
        {
            if (!parameters.TryGetValue(layer, out var found))
            {
                parameters[layer] = found = new T();
            }

            return found;
        }
    }
}
