// Stand-in for the Maps host's tile-set templates: holds them and raises their change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Plugins.Interfaces
{
    public interface ITileSetTemplate
    {
        Guid Guid { get; }

        string DisplayName { get; }

        /// <summary>Gets the instrument mode the template is for, as its display string.</summary>
        string Mode { get; }

        bool IsFactory { get; }

        /// <summary>Gets the tile layer that holds the template's tiling.</summary>
        ITileLayer TileLayer { get; }
    }

    public class TileSetTemplate : ITileSetTemplate
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string DisplayName { get; set; }

        public string Mode { get; set; }

        public bool IsFactory { get; set; }

        public ITileLayer TileLayer { get; set; }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface ITileSetTemplatesService
    {
        event EventHandler TemplatesChanged;

        IEnumerable<ITileSetTemplate> Templates { get; }
    }

    public class TileSetTemplatesService : ITileSetTemplatesService
    {
        private List<ITileSetTemplate> templates = new List<ITileSetTemplate>();

        public event EventHandler TemplatesChanged;

        public IEnumerable<ITileSetTemplate> Templates => templates;

        public void SetTemplates(params ITileSetTemplate[] newTemplates)
        {
            templates = newTemplates.ToList();
            TemplatesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
