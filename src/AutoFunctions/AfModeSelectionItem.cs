/*
 * Defines the base entry of an auto-function mode list. Each entry pairs a mode with the text
 * shown for it and decides whether given settings belong to this choice.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class AfModeSelectionItem : ViewModelBase
    {
        public string DisplayName { get; set; }
        public AutoFunctionMode Mode { get; set; }

        public AfModeSelectionItem(AutoFunctionMode mode)
        {
            switch (mode)
            {
                case AutoFunctionMode.None:
                    DisplayName = Properties.Resources.AfModeSelectionItem_AfModeSelectionItem_None;
                    break;
                case AutoFunctionMode.FirstTile:
                    DisplayName = Properties.Resources.AfModeSelectionItem_AfModeSelectionItem_FirstTile;
                    break;
                case AutoFunctionMode.EveryTile:
                    DisplayName = Properties.Resources.AfModeSelectionItem_AfModeSelectionItem_EveryTile;
                    break;
                default:
                    // A mode without a resource string shows its enum name. Subclasses such as the
                    // custom tile-list item overwrite DisplayName after this constructor has run.
                    DisplayName = mode.ToString();
                    break;
            }

            Mode = mode;
        }

        public override string ToString() => DisplayName;

        /// <summary>
        /// The default match compares only the mode. Subclasses override it to add conditions or to
        /// never match.
        /// </summary>
        public virtual bool CanServe(IAutoFunctionSettings afParams)
        {
            return Mode == afParams.Mode;
        }
    }
}
