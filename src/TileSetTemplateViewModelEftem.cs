/*
 * Adds energy-filter slit values to the shared TEM/EFTEM template view model, reading them from
 * the model passed to the constructor through its EFTEM interface.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Types;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    #region TileSetTemplateViewModelEftem

    /// <summary>
    /// The view model for displaying tile set template properties. Used in workflow editor and data display.
    /// </summary>
    public class TileSetTemplateViewModelEftem : TileSetTemplateViewModelTemEftem
    {
        private readonly ITileSetModelEftem tileSetModelEftem;

        public TileSetTemplateViewModelEftem(ITileSetTemplate template, ITileSetModelTemEftem tileSetModel, CameraViewModel selectedCamera)
            : base(template, tileSetModel, selectedCamera)
        {
            // The as cast gives null for a model that is not ITileSetModelEftem, and both slit
            // properties read through this field.
            this.tileSetModelEftem = tileSetModel as ITileSetModelEftem;
        }

        public bool UseEnergyFilterSlit => this.tileSetModelEftem.UseEnergyFilterSlit;

        public double EnergyFilterSlitWidth => this.tileSetModelEftem.EnergyFilterSlitWidth;
    }

    #endregion
}
