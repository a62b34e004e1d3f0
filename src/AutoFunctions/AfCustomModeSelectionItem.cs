/*
 * Offers a user-defined tile list as one choice of auto-function mode. The item shows the list's
 * name and keeps showing it after the list is renamed. It matches settings only when they are in
 * Custom mode and carry this list's Guid.
 */
using System.ComponentModel;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions
{
    public class AfCustomModeSelectionItem : AfModeSelectionItem
    {
        public ISelectedTileList SelectedTileList { get; }

        public AfCustomModeSelectionItem(ISelectedTileList tileList) : base(AutoFunctionMode.Custom)
        {
            DisplayName = tileList.Name;
            SelectedTileList = tileList;

            // The subscription keeps DisplayName in step with later renames of the list. OnDispose
            // removes the handler so the tile list stops referencing this item.
            SelectedTileList.PropertyChanged += SelectedTileList_PropertyChanged;
        }

        private void SelectedTileList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISelectedTileList.Name))
            {
                DisplayName = SelectedTileList.Name;
                // DisplayName is a plain auto-property, so its change must be announced here for
                // bound views to refresh.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public override bool CanServe(IAutoFunctionSettings afParams)
        {
            if (afParams.Mode != AutoFunctionMode.Custom)
            {
                return false;
            }

            return SelectedTileList.Guid == afParams.SelectedTileListGuid;
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                SelectedTileList.PropertyChanged -= SelectedTileList_PropertyChanged;
            }

            base.OnDispose(disposing);
        }
    }
}
