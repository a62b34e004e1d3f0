/*
 * Converts instrument modes to and from the text shown in the view. The display text is the enum
 * name in upper case, and Invalid is shown as an empty string.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;

using Maps.Plugins.ViewModels;


namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    internal static class InstrumentModeConversion
    {
        public static string ToDisplayString(this InstrumentMode instrumentMode)
        {
            if (instrumentMode == InstrumentMode.Invalid)
            {
                return string.Empty;
            }

            return instrumentMode.ToString().ToUpper();
        }

        public static InstrumentMode FromDisplayString(string displayString)
        {
            InstrumentMode instrumentMode = InstrumentMode.Invalid;
            // Parsing ignores case, so upper-case display text maps back to its member. Text that
            // does not parse, or that parses to Invalid, raises ValidationException.
            if (!System.Enum.TryParse(displayString, true, out instrumentMode) || instrumentMode == InstrumentMode.Invalid)
            {
                throw new ValidationException(Resources.InstrumentModeConversion_FromDisplayString_InputNotValid);
            }

            return instrumentMode;
        }
    }
}
