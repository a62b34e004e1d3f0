// Stand-in for the plug-in back end's default auto-function templates: the templates per mode, the selection, saved in memory.
using System;
using System.Collections.Generic;
using System.Linq;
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

        IEnumerable<AutoFunctionTemplateSettings> TemTemplates { get; }

        IEnumerable<AutoFunctionTemplateSettings> EftemTemplates { get; }

        IEnumerable<AutoFunctionTemplateSettings> StemTemplates { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesTem { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesEftem { get; }

        SelectedAutoFunctionTemplates SelectedTemplatesStem { get; }

        void Save();

        /// <summary>Replaces the selection with the one last saved.</summary>
        void Load();
    }

    public class AutoFunctionsDefaultTemplatesModel : IAutoFunctionsDefaultTemplatesModel
    {
        private static readonly InstrumentMode[] Modes = { InstrumentMode.Tem, InstrumentMode.Eftem, InstrumentMode.Stem };
        private readonly Dictionary<InstrumentMode, List<AutoFunctionTemplateSettings>> templates = Modes.ToDictionary(m => m, m => new List<AutoFunctionTemplateSettings>());
        private Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> selected = Modes.ToDictionary(m => m, m => new SelectedAutoFunctionTemplates());
        private Dictionary<InstrumentMode, SelectedAutoFunctionTemplates> saved = Modes.ToDictionary(m => m, m => new SelectedAutoFunctionTemplates());

        public event EventHandler AvailableAutoFunctionTemplatesChanged;

        public IEnumerable<AutoFunctionTemplateSettings> TemTemplates => templates[InstrumentMode.Tem];

        public IEnumerable<AutoFunctionTemplateSettings> EftemTemplates => templates[InstrumentMode.Eftem];

        public IEnumerable<AutoFunctionTemplateSettings> StemTemplates => templates[InstrumentMode.Stem];

        public SelectedAutoFunctionTemplates SelectedTemplatesTem => selected[InstrumentMode.Tem];

        public SelectedAutoFunctionTemplates SelectedTemplatesEftem => selected[InstrumentMode.Eftem];

        public SelectedAutoFunctionTemplates SelectedTemplatesStem => selected[InstrumentMode.Stem];

        /// <summary>Replaces the templates of a mode, as the template store does when one is added or removed.</summary>
        public void SetTemplates(InstrumentMode mode, params AutoFunctionTemplateSettings[] newTemplates)
        {
            templates[mode] = newTemplates.ToList();
            AvailableAutoFunctionTemplatesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gets the selection of a mode as last saved.</summary>
        public SelectedAutoFunctionTemplates GetSavedTemplates(InstrumentMode mode) => saved[mode];

        public void Save() => saved = Copy(selected);

        public void Load() => selected = Copy(saved);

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
