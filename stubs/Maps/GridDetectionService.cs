// Stand-in for the Maps host's grid detection: the grid masks found per tile layer, and the host's view model that offers them.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IGridDetectionService
    {
        event EventHandler GridTileLayersChanged;

        /// <summary>Gets the grid masks detected on the tile layer.</summary>
        IList<string> GetGridMasks(ITileLayer tileLayer);
    }

    public class GridDetectionService : IGridDetectionService
    {
        private readonly Dictionary<ITileLayer, List<string>> masks = new Dictionary<ITileLayer, List<string>>();

        public event EventHandler GridTileLayersChanged;

        public IList<string> GetGridMasks(ITileLayer tileLayer) => tileLayer != null && masks.TryGetValue(tileLayer, out var found) ? found : new List<string>();

        public void SetGridMasks(ITileLayer tileLayer, params string[] gridMasks)
        {
            masks[tileLayer] = gridMasks.ToList();
            GridTileLayersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Maps.Plugins.ViewModels
{
    public class GridMaskViewModel : ViewModelBase
    {
        private readonly IGridDetectionService gridDetectionService;

        public GridMaskViewModel(IGridDetectionService gridDetectionService, ILayersManagerService layersManagerService)
        {
            this.gridDetectionService = gridDetectionService;
        }

        public IList<string> GridMasks { get; private set; } = new List<string>();

        public bool IsEnabled { get; private set; }

        public void UpdateGridMaskList(ITileLayer tileLayer, object tileSetModel, bool canEdit)
        {
            GridMasks = gridDetectionService.GetGridMasks(tileLayer);
            IsEnabled = canEdit && GridMasks.Count > 0;
            OnPropertyChanged(nameof(GridMasks));
            OnPropertyChanged(nameof(IsEnabled));
        }
    }
}
