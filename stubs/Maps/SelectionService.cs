// Stand-in for the Maps host's selection service: holds the current layer, the selected layers and tiles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISelectionService
    {
        event EventHandler CurrentLayerChanged;

        event EventHandler SelectedLayersChanged;

        event EventHandler SelectedTilesChanged;

        ILayer CurrentLayer { get; }

        IList<ILayer> SelectedLayers { get; }

        IList<ITile> SelectedTiles { get; }

        void SelectLayer(ILayer layer);
    }

    public class SelectionService : ISelectionService
    {
        public event EventHandler CurrentLayerChanged;

        public event EventHandler SelectedLayersChanged;

        public event EventHandler SelectedTilesChanged;

        public ILayer CurrentLayer { get; private set; }

        public IList<ILayer> SelectedLayers { get; private set; } = new List<ILayer>();

        public IList<ITile> SelectedTiles { get; private set; } = new List<ITile>();

        public void SelectLayer(ILayer layer) => SelectLayers(layer);

        /// <summary>Selects the layers, the first one becoming the current layer, and clears the tile selection.</summary>
        public void SelectLayers(params ILayer[] layers)
        {
            CurrentLayer = layers.FirstOrDefault();
            SelectedLayers = layers.ToList();
            SelectedTiles = new List<ITile>();
            CurrentLayerChanged?.Invoke(this, EventArgs.Empty);
            SelectedLayersChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectTiles(params ITile[] tiles)
        {
            SelectedTiles = tiles.ToList();
            SelectedTilesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
