// Stand-in for the microscope abstraction's instrument modes; names that the files spell in several ways are aliases.
using System.ComponentModel;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public enum InstrumentMode
    {
        Invalid,
        Unknown = Invalid,
        NONE = Invalid,
        [Description("TEM")]
        Tem,
        TEM = Tem,
        [Description("EFTEM")]
        Eftem,
        EFTEM = Eftem,
        [Description("STEM")]
        Stem,
        STEM = Stem,
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper
{
    using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

    public static class InstrumentModeConverter
    {
        /// <summary>Gets the mode as the templates name it: its description, such as "TEM".</summary>
        public static string InstrumentModeToString(InstrumentMode mode) => Maps.Common.PerseusBase.EnumExtensions.GetEnumDescription(mode);
    }
}
