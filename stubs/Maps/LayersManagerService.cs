// Stand-in for the Maps host's layers manager: holds the project's layer tree and creates sub-tile layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.Interfaces
{
    /// <summary>The host's interface of a plug-in's manager of the tile layers it owns.</summary>
    public interface ITileLayerManager
    {
        bool CanServe(ITileLayer tileLayer);
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface ILayersManagerService
    {
        event EventHandler TileLayerReset;

        event EventHandler TileLayerResized;

        bool IsLayerInHiddenGroupLayer(ILayer layer);

        GroupLayer FindParent(Guid layerGuid);

        ITileLayer CreateSubTiles(ITileLayer tileLayer, ITile tile, uint count, GroupLayer parent, ITileLayerManager owner);
    }

    public class LayersManagerService : ILayersManagerService
    {
        private readonly ProjectWatcher projectWatcher;

        public LayersManagerService(ProjectWatcher projectWatcher)
        {
            this.projectWatcher = projectWatcher;
        }

        public event EventHandler TileLayerReset;

        public event EventHandler TileLayerResized;

        public GroupLayer Root { get; } = new GroupLayer { DisplayName = "Project" };

        public void Add(ILayer layer, GroupLayer parent = null)
        {
            (parent ?? Root).Children.Add(layer);
            projectWatcher.AddLayer(layer);
        }

        public bool IsLayerInHiddenGroupLayer(ILayer layer)
        {
            for (var parent = layer == null ? null : FindParent(layer.Guid); parent != null; parent = FindParent(parent.Guid))
            {
                if (!parent.Visible)
                {
                    return true;
                }
            }

            return false;
        }

        public GroupLayer FindParent(Guid layerGuid) => Find(Root, layerGuid);

        /// <summary>Creates a layer of count x count tiles covering the tile, in the parent group.</summary>
        public ITileLayer CreateSubTiles(ITileLayer tileLayer, ITile tile, uint count, GroupLayer parent, ITileLayerManager owner)
        {
            var subTiles = new TileLayer(count, count)
            {
                DisplayName = $"{tileLayer.DisplayName} sub-tiles",
                TileHfw = Rendario.Applications.Perseus.Base.Types.Length.FromMeters(tileLayer.TileHfw.Meters / count),
                ScanRotation = tileLayer.ScanRotation,
            };
            Add(subTiles, parent);
            return subTiles;
        }

        private static GroupLayer Find(GroupLayer group, Guid layerGuid)
        {
            if (group.Children.Any(child => child.Guid == layerGuid))
            {
                return group;
            }

            return group.Children.OfType<GroupLayer>().Select(child => Find(child, layerGuid)).FirstOrDefault(found => found != null);
        }
    }

    public class LayerAddedEventArgs : EventArgs
    {
        public LayerAddedEventArgs(ILayer layer)
        {
            Layer = layer;
        }

        public ILayer Layer { get; }
    }

    public class GroupPropertyChangedEventArgs : EventArgs
    {
        public GroupPropertyChangedEventArgs(GroupLayer group, string propertyName)
        {
            Group = group;
            PropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
        }

        public GroupLayer Group { get; }

        public System.ComponentModel.PropertyChangedEventArgs PropertyChangedEventArgs { get; }
    }

    public interface IProjectWatcher
    {
        event EventHandler<LayerAddedEventArgs> LayerAdded;

        event EventHandler<GroupPropertyChangedEventArgs> GroupPropertyChanged;
    }

    /// <summary>Reports the changes of the project that the other host stand-ins make.</summary>
    public class ProjectWatcher : IProjectWatcher
    {
        public event EventHandler<LayerAddedEventArgs> LayerAdded;

        public event EventHandler<GroupPropertyChangedEventArgs> GroupPropertyChanged;

        public void AddLayer(ILayer layer) => LayerAdded?.Invoke(this, new LayerAddedEventArgs(layer));

        public void SetVisible(GroupLayer group, bool visible)
        {
            group.Visible = visible;
            GroupPropertyChanged?.Invoke(this, new GroupPropertyChangedEventArgs(group, nameof(group.Visible)));
        }
    }
}
