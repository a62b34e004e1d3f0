// Stand-in for the Perseus host's older tile-set editor base and command: thin subclasses of the Maps ones, with the older members.
using System;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces;

namespace Rendario.Applications.Perseus.Common.ViewModels
{
    /// <summary>The disk space the acquisition of a tile set needs.</summary>
    public class DiskSpaceNeeded
    {
        public DiskSpaceNeeded(long spaceNeeded)
        {
            SpaceNeeded = spaceNeeded;
        }

        /// <summary>Gets the space in bytes.</summary>
        public long SpaceNeeded { get; }
    }

    public abstract class TileSetEditViewModel : Maps.Plugins.ViewModels.TileSetEditViewModel
    {
        protected TileSetEditViewModel(IServiceFactory serviceFactory, IMicroscopeManager microscopeManager, ITileLayerManager tileLayerManager, Plugin.Interfaces.ITileLayer tileLayer, Plugin.Interfaces.ITileLayerLimits tileLayerLimits)
            : base(serviceFactory, microscopeManager, tileLayer, tileLayerLimits)
        {
        }

        public new Plugin.Interfaces.ITileLayer CurrentTileLayer => (Plugin.Interfaces.ITileLayer)base.CurrentTileLayer;

        public uint Rows => CurrentTileLayer.Rows;

        public uint Columns => CurrentTileLayer.Columns;

        /// <summary>Gets the space the tiles need on disk: 16-bit pixels.</summary>
        public DiskSpaceNeeded DiskSpaceNeeded => new DiskSpaceNeeded(2L * CurrentTileLayer.TilePixelWidth * CurrentTileLayer.TilePixelHeight * TileCount);
    }

    /// <summary>The older name of the Maps host's relay command.</summary>
    public class RelayCommand : Maps.Plugins.ViewModels.RelayCommand
    {
        public RelayCommand(Action<object> execute)
            : base(execute)
        {
        }
    }
}

namespace Maps.Plugins.ViewModels
{
    /// <summary>A command whose executability is set from outside.</summary>
    public class RelayCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> execute;
        private bool canExecute = true;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute;

        public void Execute(object parameter) => execute(parameter);

        public void SetCanExecute(bool value)
        {
            canExecute = value;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Rendario.Applications.Perseus.Plugin.Interfaces
{
    /// <summary>The older name of the host's tile layer.</summary>
    public interface ITileLayer : Maps.Plugins.Interfaces.ITileLayer
    {
    }

    /// <summary>The older name of the host's tile-layer limits.</summary>
    public interface ITileLayerLimits : Maps.Plugins.Interfaces.ITileLayerLimits
    {
    }

    /// <summary>The older name of the host's per-layer data cache.</summary>
    public interface ILayerDataCache<T> : Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<T>
    {
    }
}
