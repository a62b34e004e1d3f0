// Stand-in for the plug-in back end's manager of its tile layers: knows each layer's mode and acquisition parameters.
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ITemTileLayerManager : ITileLayerManager
    {
        bool IsStemTileLayer(ITileLayer tileLayer);

        bool CanAlign(AlignmentType alignmentType, ITileLayer tileLayer);

        (ITemAcquisitionParameters, InstrumentMode) GetTileLayerParametersWithMode(ITileLayer tileLayer);

        /// <summary>Gets the parameters of the tile layers that the older editors edit.</summary>
        Rendario.Applications.Perseus.Plugin.Interfaces.ILayerDataCache<TemAcquisitionParameters> TileLayerDataCache { get; }

        bool CanBeAcquired(ITileLayer tileLayer, out string reason);
    }

    public class TemTileLayerManager : ITemTileLayerManager
    {
        private readonly Dictionary<ITileLayer, (AcquisitionParametersTem, InstrumentMode)> temEftemLayers = new Dictionary<ITileLayer, (AcquisitionParametersTem, InstrumentMode)>();

        /// <param name="stemTileLayerDataCache">Where the STEM parameters of the plug-in's STEM tile layers are kept.</param>
        public TemTileLayerManager(LayerDataCache<AcquisitionParametersStem> stemTileLayerDataCache)
        {
            StemTileLayerDataCache = stemTileLayerDataCache;
        }

        public LayerDataCache<AcquisitionParametersStem> StemTileLayerDataCache { get; }

        public Rendario.Applications.Perseus.Plugin.Interfaces.ILayerDataCache<TemAcquisitionParameters> TileLayerDataCache { get; } = new LayerDataCache<TemAcquisitionParameters>();

        /// <summary>Takes a TEM or EFTEM tile layer into the plug-in's care.</summary>
        public void Add(ITileLayer tileLayer, InstrumentMode mode, AcquisitionParametersTem parameters) => temEftemLayers[tileLayer] = (parameters, mode);

        public bool CanServe(ITileLayer tileLayer) => tileLayer != null && (temEftemLayers.ContainsKey(tileLayer) || IsStemTileLayer(tileLayer));

        /// <summary>Gets whether the tile layer can be acquired: it is the plug-in's and has tiles left to acquire.</summary>
        public bool CanBeAcquired(ITileLayer tileLayer, out string reason)
        {
            reason = !CanServe(tileLayer) && TileLayerDataCache.GetParameters(tileLayer) == null ? "The tile set is not a tile set of the TEM plug-in."
                : tileLayer.AllTilesAreAcquired ? "All tiles of the tile set are acquired."
                : string.Empty;
            return reason.Length == 0;
        }

        public bool IsStemTileLayer(ITileLayer tileLayer) => StemTileLayerDataCache.GetParameters(tileLayer) != null;

        /// <summary>Gets whether the layer can be aligned: only served layers with acquired tiles can.</summary>
        public bool CanAlign(AlignmentType alignmentType, ITileLayer tileLayer) => CanServe(tileLayer) && tileLayer.HasAcquiredTiles;

        public (ITemAcquisitionParameters, InstrumentMode) GetTileLayerParametersWithMode(ITileLayer tileLayer)
        {
            return temEftemLayers.TryGetValue(tileLayer, out var found) ? found : (StemTileLayerDataCache.GetParameters(tileLayer), InstrumentMode.Stem);
        }
    }

    /// <summary>Holds the TEM plug-in's identity in the host.</summary>
    public static class PluginGuidHolder
    {
        public static readonly System.Guid Guid = new System.Guid("6f1f3c1e-2a53-4f39-9a7e-1d3c8f0b7a41");
    }
}

namespace Maps.Plugins.Interfaces
{
    public enum AlignmentType
    {
        Magnification,
    }
}
