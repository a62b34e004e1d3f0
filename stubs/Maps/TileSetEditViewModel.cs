// Stand-in for the Maps host's tile-set editor base: the edited tile layer, its editability, tile sizes and counts, validation.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels.Messaging;
using Maps.Plugins.ViewModels.Validation.Base;
using Rendario.Types;

namespace Maps.Plugins.Interfaces
{
    /// <summary>The limits the host puts on a tile layer's size.</summary>
    public interface ITileLayerLimits
    {
    }

    /// <summary>Finds the host's view for a view model type.</summary>
    public interface IViewLookupService
    {
        Control GetView(Type viewModelType);
    }
}

namespace Maps.Plugins.ViewModels
{
    public abstract class TileSetEditViewModel : ValidationViewModelBase
    {
        protected readonly IEventAggregator eventAggregator;
        protected readonly IViewLookupService viewLookupService;
        protected readonly IMicroscopeManager microscopeManager;
        private readonly Maps.Plugins.Interfaces.Services.ISystemLockService systemLockService;

        protected TileSetEditViewModel(IServiceLocator serviceFactory, IMicroscopeManager microscopeManager, ITileLayer tileLayer, ITileLayerLimits tileLayerLimits)
        {
            eventAggregator = serviceFactory.GetService<IEventAggregator>();
            viewLookupService = serviceFactory.GetService<IViewLookupService>();
            systemLockService = serviceFactory.GetService<Maps.Plugins.Interfaces.Services.ISystemLockService>();
            this.microscopeManager = microscopeManager;
            CurrentTileLayer = tileLayer;
            if (tileLayer is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += OnTileLayerPropertyChanged;
            }

            microscopeManager.IsConnectedChanged += OnStateChanged;
            systemLockService.IsLockedChanged += OnStateChanged;
        }

        public ITileLayer CurrentTileLayer { get; }

        /// <summary>Gets whether the tile layer may be changed.</summary>
        public bool IsEditable => CurrentTileLayer != null && CurrentTileLayer.Permissions.HasFlag(LayerPermission.Modify);

        /// <summary>Gets whether the acquisition parameters may be changed: not once tiles are acquired.</summary>
        public bool CanEditAcquisitionParameters => IsEditable && !CurrentTileLayer.HasAcquiredTiles;

        /// <summary>Gets the largest pixel size the editor allows; null for no limit.</summary>
        public virtual Length PixelSizeMax => null;

        public virtual Length PixelSizeMin => null;

        public Length TileHfw => CurrentTileLayer.TileHfw.ToRendarioType();

        /// <summary>Gets the width of all tiles together, their overlaps counted once.</summary>
        public Length TotalHfw => new Length(CurrentTileLayer.TileHfw.Meters * (CurrentTileLayer.Columns - ((CurrentTileLayer.Columns - 1) * CurrentTileLayer.HorizontalOverlap)));

        public int OverlapHorizontalPixels => (int)Math.Round(CurrentTileLayer.TilePixelWidth * CurrentTileLayer.HorizontalOverlap);

        public int OverlapVerticalPixels => (int)Math.Round(CurrentTileLayer.TilePixelHeight * CurrentTileLayer.VerticalOverlap);

        public uint TileCount => CurrentTileLayer.Columns * CurrentTileLayer.Rows;

        protected virtual void UpdateState()
        {
            OnPropertyChanged(nameof(IsEditable));
            OnPropertyChanged(nameof(CanEditAcquisitionParameters));
        }

        protected virtual void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            OnPropertyChanged(nameof(TileHfw));
            OnPropertyChanged(nameof(TotalHfw));
            OnPropertyChanged(nameof(OverlapHorizontalPixels));
            OnPropertyChanged(nameof(OverlapVerticalPixels));
        }

        protected void UpdateTileCount()
        {
            OnPropertyChanged(nameof(TileCount));
        }

        /// <summary>Updates the state once for a burst of changes; the stand-in updates at once.</summary>
        protected void Debounce() => UpdateState();

        protected override void OnDispose(bool disposing)
        {
            if (CurrentTileLayer is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= OnTileLayerPropertyChanged;
            }

            microscopeManager.IsConnectedChanged -= OnStateChanged;
            systemLockService.IsLockedChanged -= OnStateChanged;
            Dispose(disposing);
            base.OnDispose(disposing);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private void OnTileLayerPropertyChanged(object sender, PropertyChangedEventArgs e) => OnCurrentTileLayerPropertyChanged(e.PropertyName);

        private void OnStateChanged(object sender, EventArgs e) => Debounce();
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public class ViewLookupService : IViewLookupService
    {
        /// <summary>Gets no view: the views are WPF controls, which the stand-in has none of.</summary>
        public Control GetView(Type viewModelType) => null;
    }
}
