// Stand-in for the Maps host's layers and tiles: plain objects holding what the caller sets.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Maps.Plugins.DataTypes;
using Rendario.Applications.Perseus.Interfaces;

namespace Maps.Plugins.DataTypes
{
    [Flags]
    public enum LayerPermission
    {
        None = 0,
        Show = 1,
        Modify = 2,
    }
}

namespace Rendario.Applications.Perseus.Interfaces
{
    public interface IPerseusLayer
    {
        bool Visible { get; }
    }
}

namespace Maps.Plugins.Interfaces
{
    public interface ILayer
    {
        Guid Guid { get; }

        string DisplayName { get; }

        LayerPermission Permissions { get; }
    }

    public interface ITile
    {
        bool Queued { get; set; }
    }

    public interface IChannelDefinition
    {
        string DisplayName { get; }
    }

    public interface ITileLayer : ILayer
    {
        uint Columns { get; }

        uint Rows { get; }

        /// <summary>Gets the overlap of neighbouring tiles, as a fraction of a tile.</summary>
        double HorizontalOverlap { get; }

        double VerticalOverlap { get; }

        int TilePixelWidth { get; set; }

        int TilePixelHeight { get; set; }

        bool HasAcquiredTiles { get; }

        bool AllTilesAreAcquired { get; }

        IList<IChannelDefinition> ChannelDefinitions { get; }

        Rendario.Types.Angle ScanRotation { get; set; }

        Rendario.Applications.Perseus.Base.Types.Length TileHfw { get; set; }

        Rendario.Applications.Perseus.Base.Types.Length TileVfw { get; }

        ITile[,] Tiles { get; }
    }

    public class Layer : ILayer, IPerseusLayer
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string DisplayName { get; set; } = "Layer";

        public LayerPermission Permissions { get; set; } = LayerPermission.Show | LayerPermission.Modify;

        public bool Visible { get; set; } = true;
    }

    public class GroupLayer : Layer
    {
        public List<ILayer> Children { get; } = new List<ILayer>();
    }

    public class Tile : ITile
    {
        public bool Queued { get; set; }

        public bool Acquired { get; set; }
    }

    public class ChannelDefinition : IChannelDefinition
    {
        public string DisplayName { get; set; }
    }

    public class TileLayer : Layer, Rendario.Applications.Perseus.Plugin.Interfaces.ITileLayer, INotifyPropertyChanged
    {
        private Rendario.Applications.Perseus.Base.Types.Length tileHfw;
        private double horizontalOverlap = 0.1;
        private double verticalOverlap = 0.1;

        public TileLayer(uint columns = 1, uint rows = 1)
        {
            Resize(columns, rows);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public uint Columns { get; private set; }

        public uint Rows { get; private set; }

        /// <summary>Gets or sets the overlap of neighbouring tiles, raising its change as "OverlapHorizontal", as the host's tile layer does.</summary>
        public double HorizontalOverlap
        {
            get => horizontalOverlap;
            set
            {
                horizontalOverlap = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverlapHorizontal"));
            }
        }

        /// <summary>Gets or sets the overlap of tiles above each other, raising its change as "OverlapVertical".</summary>
        public double VerticalOverlap
        {
            get => verticalOverlap;
            set
            {
                verticalOverlap = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OverlapVertical"));
            }
        }

        public int TilePixelWidth { get; set; } = 1024;

        public int TilePixelHeight { get; set; } = 1024;

        public bool HasAcquiredTiles => Tiles.Cast<Tile>().Any(t => t.Acquired);

        public bool AllTilesAreAcquired => Tiles.Cast<Tile>().All(t => t.Acquired);

        public IList<IChannelDefinition> ChannelDefinitions { get; } = new List<IChannelDefinition>();

        public Rendario.Types.Angle ScanRotation { get; set; } = new Rendario.Types.Angle(0, Rendario.Types.AngleUnit.Radians);

        public Rendario.Applications.Perseus.Base.Types.Length TileHfw
        {
            get => tileHfw;
            set
            {
                tileHfw = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TileHfw)));
            }
        }

        /// <summary>Gets the tile's height: its width scaled by the tile's pixel aspect.</summary>
        public Rendario.Applications.Perseus.Base.Types.Length TileVfw => Rendario.Applications.Perseus.Base.Types.Length.FromMeters(TileHfw.Meters * TilePixelHeight / TilePixelWidth);

        public ITile[,] Tiles { get; private set; }

        public void Resize(uint columns, uint rows)
        {
            Columns = columns;
            Rows = rows;
            Tiles = new ITile[columns, rows];
            for (int column = 0; column < columns; column++)
            {
                for (int row = 0; row < rows; row++)
                {
                    Tiles[column, row] = new Tile();
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Columns)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Rows)));
        }

        public void AcquireAll()
        {
            foreach (Tile tile in Tiles)
            {
                tile.Acquired = true;
            }
        }
    }
}
