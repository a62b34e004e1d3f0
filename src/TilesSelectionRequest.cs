/*
 * Tile-selection step carried by HandleTilesSelectionEvent: start, refresh or finish.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public enum TilesSelectionRequest
    {
        StartTilesSelection,
        RefreshTileSelection,
        FinishTileSelection,
    }
}
