// Stand-in for the Maps host's layers: plain objects holding what the caller sets.
using System;

namespace Maps.Plugins.Interfaces
{
    public interface ILayer
    {
        Guid Guid { get; }

        string DisplayName { get; }
    }

    public interface ITileLayer : ILayer
    {
    }

    public class Layer : ILayer
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string DisplayName { get; set; }
    }

    public class TileLayer : Layer, ITileLayer
    {
    }
}
