/*
 * Concrete TEM template view model that adds nothing to TileSetTemplateViewModelTemEftem, so all
 * its display properties come from that base class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    #region TileSetTemplateViewModelTem

    /// <summary>
    /// The view model for displaying tile set template properties. Used in workflow editor and data display.
    /// </summary>
    public class TileSetTemplateViewModelTem : TileSetTemplateViewModelTemEftem
    {
        /// <summary>
        /// Passes the template, model and camera unchanged to the base constructor, which reads the
        /// tile layer from the template.
        /// </summary>
        public TileSetTemplateViewModelTem(ITileSetTemplate template, ITileSetModelTemEftem tileSetModel, CameraViewModel selectedCamera)
            : base(template, tileSetModel, selectedCamera)
        {
        }
    }

    #endregion
}
