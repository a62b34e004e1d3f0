// Stand-in for the plug-in back end's default auto-function templates: the host's tile-set templates per mode, the selection, saved in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    public class SelectedAutoFunctionTemplates
    {
        public AutoFunctionTemplateSettings AutoFocusTemplateSettings { get; set; }

        public AutoFunctionTemplateSettings AutoEucentricTemplateSettings { get; set; }
    }

    public interface IAutoFunctionsDefaultTemplatesModel
    {
        event EventHandler AvailableAutoFunctionTemplatesChanged;

        event EventHandler SelectedDefaultAutoFunctionTemplatesChanged;

        List<AutoFunctionTemplateSettings> TemTemplates { get; }

        List<AutoFunctionTemplateSettings> EftemTemplates { get; }

        List<AutoFunctionTemplateSettings> StemTemplates { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesTem { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesEftem { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesStem { get; }

        List<AutoFunctionTemplateSettings> GetAllTemplatesForMode(InstrumentMode mode);

        SelectedAutoFunctionTemplates GetSelectedTemplatesForMode(InstrumentMode mode);

        /// <summary>Gets the acquisition parameters of the mode's default auto-focus template; null when none is selected.</summary>
        IAcquisitionParameters GetSelectedAutoFocusTemplateParametersForMode(InstrumentMode mode);

        bool IsDefaultAutoFocusTemplateSelected(InstrumentMode mode);

        bool IsDefaultAutoEucentricTemplateSelected(InstrumentMode mode);

        void Save();

        /// <summary>Replaces the selection with the one last saved.</summary>
        void Load();
    }

    public class AutoFunctionsDefaultTemplatesModel : IAutoFunctionsDefaultTemplatesModel
    {
        private static readonly InstrumentMode[] Modes = { InstrumentMode.Tem, InstrumentMode.Eftem, InstrumentMode.Stem };
        private readonly ITileSetTemplatesService tileSetTemplatesService;
        private readonly TemTileLayerManager tileLayers;
        private Dictionary<InstrumentMode, List<AutoFunctionTemplateSettings>> templates;
        private Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> selected = Modes.ToDictionary(m => m, m => new SelectedAutoFunctionTemplates());
        private Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> saved = Modes.ToDictionary(m => m, m => new SelectedAutoFunctionTemplates());

        /// <param name="tileSetTemplatesService">The host's tile-set templates, which are the auto-function templates.</param>
        /// <param name="tileLayers">Where the templates' acquisition parameters are kept.</param>
        public AutoFunctionsDefaultTemplatesModel(ITileSetTemplatesService tileSetTemplatesService, TemTileLayerManager tileLayers)
        {
            this.tileSetTemplatesService = tileSetTemplatesService;
            this.tileLayers = tileLayers;
            ReadTemplates();
            tileSetTemplatesService.TemplatesChanged += OnTemplatesChanged;
        }

        public event EventHandler AvailableAutoFunctionTemplatesChanged;

        public event EventHandler SelectedDefaultAutoFunctionTemplatesChanged;

        public List<AutoFunctionTemplateSettings> TemTemplates => templates[InstrumentMode.Tem];

        public List<AutoFunctionTemplateSettings> EftemTemplates => templates[InstrumentMode.Eftem];

        public List<AutoFunctionTemplateSettings> StemTemplates => templates[InstrumentMode.Stem];

        public SelectedAutoFunctionTemplates SelectedTemplatesTem => selected[InstrumentMode.Tem];

        public SelectedAutoFunctionTemplates SelectedTemplatesEftem => selected[InstrumentMode.Eftem];

        public SelectedAutoFunctionTemplates SelectedTemplatesStem => selected[InstrumentMode.Stem];

        /// <summary>Gets the selection of a mode as last saved.</summary>
        public SelectedAutoFunctionTemplates GetSavedTemplates(InstrumentMode mode) => saved[mode];

        public List<AutoFunctionTemplateSettings> GetAllTemplatesForMode(InstrumentMode mode) => templates[mode];

        public SelectedAutoFunctionTemplates GetSelectedTemplatesForMode(InstrumentMode mode) => selected[mode];

        public IAcquisitionParameters GetSelectedAutoFocusTemplateParametersForMode(InstrumentMode mode) => selected[mode].AutoFocusTemplateSettings?.AcquisitionParameters;

        public bool IsDefaultAutoFocusTemplateSelected(InstrumentMode mode) => selected[mode].AutoFocusTemplateSettings != null;

        public bool IsDefaultAutoEucentricTemplateSelected(InstrumentMode mode) => selected[mode].AutoEucentricTemplateSettings != null;

        public void Save()
        {
            saved = Copy(selected);
            SelectedDefaultAutoFunctionTemplatesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Load()
        {
            selected = Copy(saved);
            SelectedDefaultAutoFunctionTemplatesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnTemplatesChanged(object sender, EventArgs e)
        {
            ReadTemplates();
            AvailableAutoFunctionTemplatesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReadTemplates()
        {
            templates = Modes.ToDictionary(mode => mode, mode => tileSetTemplatesService.Templates
                .Where(template => template.Mode == Helper.InstrumentModeConverter.InstrumentModeToString(mode))
                .Select(template => new AutoFunctionTemplateSettings(template.DisplayName, template.Guid, mode, tileLayers.GetTileLayerParametersWithMode(template.TileLayer).Item1))
                .ToList());
            foreach (InstrumentMode mode in Modes)
            {
                foreach (SelectedAutoFunctionTemplates choice in new[] { selected[mode], saved[mode] })
                {
                    choice.AutoFocusTemplateSettings = templates[mode].Find(t => t.Guid == choice.AutoFocusTemplateSettings?.Guid);
                    choice.AutoEucentricTemplateSettings = templates[mode].Find(t => t.Guid == choice.AutoEucentricTemplateSettings?.Guid);
                }
            }
        }

        private static Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> Copy(Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> selection)
        {
            return selection.ToDictionary(p => p.Key, p => new SelectedAutoFunctionTemplates
            {
                AutoFocusTemplateSettings = p.Value.AutoFocusTemplateSettings,
                AutoEucentricTemplateSettings = p.Value.AutoEucentricTemplateSettings,
            });
        }
    }
}
