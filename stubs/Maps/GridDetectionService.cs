// Stand-in for the Maps host's grid detection (its service is handed in by the host) and the host's view model that offers the grid masks.
using System;
using System.Collections.Generic;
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
