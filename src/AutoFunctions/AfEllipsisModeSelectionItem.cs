using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    /// <summary>
    /// Ellipsis mode selection item that doesn't do anything.
    /// The actual selection happens elsewhere.
    /// </summary>
    public class AfEllipsisModeSelectionItem : AfModeSelectionItem
    {
        public AfEllipsisModeSelectionItem() : base(AutoFunctionMode.Custom)
        {
            DisplayName = Properties.Resources.AfEllipsisModeSelectionItem_AfEllipsisModeSelectionItem_CustomTileList;
        }

        /// <summary>
        /// Shares the Custom mode but never serves settings, so matching never picks this
        /// placeholder over a real tile list.
        /// </summary>
        public override bool CanServe(IAutoFunctionSettings afParams)
        {
            return false;
        }
    }
}
