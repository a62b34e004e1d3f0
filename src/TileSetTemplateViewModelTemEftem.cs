using System;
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
using Length = Rendario.Types.Length;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    #region TileSetTemplateViewModelTemEftem

    /// <summary>
    /// The view model for displaying tile set template properties. Used in workflow editor and data display.
    /// </summary>
    public abstract class TileSetTemplateViewModelTemEftem : ViewModelBase
    {
        private readonly ITileLayer tileLayer;
        private readonly ITileSetModelTemEftem tileSetModel;
        private readonly CameraViewModel selectedCamera;
        private readonly ITileSetTemplate template;

        /// <summary>
        /// Initializes a new instance of the TileSetTemplateViewModelTemEftem class.
        /// </summary>
        /// <param name="template">The template for which to show the view model.</param>
        /// <param name="tileSetModel">The model to show TEM template parts.</param>
        /// <param name="selectedCamera">The camera sensor used for display.</param>
        protected TileSetTemplateViewModelTemEftem(ITileSetTemplate template, ITileSetModelTemEftem tileSetModel, CameraViewModel selectedCamera)
        {
            // The template must not be null because its tile layer is read here; the tile layer
            // itself may be null.
            this.template = template;
            this.tileSetModel = tileSetModel;
            this.selectedCamera = selectedCamera;
            // Read once; the tile properties below use this reference and tolerate it being null.
            this.tileLayer = template.TileLayer;
        }

        #region properties
        public bool IsFactoryTemplate => this.template.IsFactory;

        public CameraViewModel SelectedCamera => this.selectedCamera;
        public double? Intensity => this.tileSetModel.Intensity;

        /// <summary>
        /// Gets the spot size.
        /// </summary>
        public uint? SelectedSpotSize => this.tileSetModel.SpotSize;

        public ProbeModeTem? SelectedProbeMode => tileSetModel.ProbeMode;

        public string FocusMethod => this.tileSetModel.FocusMethod.ToString();

        public Length TileHfw => tileLayer?.TileHfw.ToRendarioType();

        public Visibility IlluminatedAreaVisibility
        {
            get
            {
                // Only one of the illuminated area and the intensity is shown, chosen by condenser
                // mode; any other mode hides both.
                if (this.tileSetModel.CondenserMode == CondenserMode.LargeProbe)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility IntensityVisibility
        {
            get
            {
                if (this.tileSetModel.CondenserMode == CondenserMode.Intensity)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Without a tile layer the tile fields show as empty text.
        /// </summary>
        public string TileColumnsRows => tileLayer == null ? string.Empty : tileLayer.Columns.ToString() + ", " + tileLayer.Rows;

        public string TileOverlap => tileLayer == null ? string.Empty :
            $"{tileLayer.HorizontalOverlap.ToRendarioType()}, {tileLayer.VerticalOverlap.ToRendarioType()}";

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        /// <value>
        /// The resolution.
        /// </value>
        public string Resolution => this.tileSetModel.Resolution == null ?
            "Maximum" : new ScanResolutionDisplay(this.tileSetModel.Resolution.Value).DisplayValue;

        /// <summary>
        /// Gets the tile pixelsize (because tilehfw only shows display value with 1 fraction figure this does not always lead to the correct tile pixel size).
        /// </summary>
        public Length TilePixelSize => this.tileLayer == null ? null : this.tileLayer.TilePixelWidth == 0 ? new Length(0, LinearUnit.Meters) : this.TileHfw / this.tileLayer.TilePixelWidth;
        /// <summary>
        /// Gets the dwell time.
        /// </summary>
        /// <value>
        /// The dwell time.
        /// </value>
        public Dwell ExposureTime => this.tileSetModel.ExposureTime != null ? new Dwell(this.tileSetModel.ExposureTime.Value) : new Dwell(" ");

        /// <summary>
        /// Gets the illuminated area.
        /// </summary>
        /// <value>
        /// The illuminated area.
        /// </value>
        public Length IlluminatedArea => this.tileSetModel.IlluminatedArea != null ? BaseLength.FromMeters(this.tileSetModel.IlluminatedArea.Value).ToRendarioType() : null;

        /// <summary>
        /// Gets the focus to apply.
        /// </summary>
        /// <value>
        /// The focus.
        /// </value>
        public Length Focus => this.tileSetModel.Focus != null ? BaseLength.FromMeters(this.tileSetModel.Focus.Value).ToRendarioType() : null;

        /// <summary>
        /// Stored in meters and converted for display; a missing value stays null.
        /// </summary>
        public Length Defocus => this.tileSetModel.Defocus != null ? BaseLength.FromMeters(this.tileSetModel.Defocus.Value).ToRendarioType() : null;

        public Length StageZ => this.tileSetModel.StageZ.HasValue
                                    ? BaseLength.FromMeters(this.tileSetModel.StageZ.Value).ToRendarioType()
                                    : null;

        /// <summary>
        /// Gets a value indicating whether [image correction enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [image correction enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool? ImageCorrectionEnabled => this.tileSetModel.DigitalCorrectionEnabled ?? true;

        /// <summary>
        /// A missing settling time is shown through a Dwell built from a single space.
        /// </summary>
        public Dwell StageSettlingTime => this.tileSetModel.StageSettlingTime != null ? new Dwell(this.tileSetModel.StageSettlingTime.Value) : new Dwell(" ");

        /// <summary>
        /// Formatting needs both the value and the mode; if either is missing the field is blank.
        /// </summary>
        public string Magnification => this.tileSetModel.Magnification == null || this.tileSetModel.MagnificationMode == null
                                   ? ""
                                   : new MagnificationTem(-1, this.tileSetModel.Magnification.Value, this.tileSetModel.MagnificationMode.Value).DisplayValue;

        public SizeLength TotalArea
        {
            get
            {
                if (tileLayer == null)
                {
                    return null;
                }

                // The width helper takes overlap as a Percentage, hence the factor of 100 on the
                // stored fraction.
                var width = Maps.Common.TilingMath.StagePositioning.GetTotalSize(tileLayer.Columns, tileLayer.TileHfw.ToRendarioType(), new Percentage(tileLayer.HorizontalOverlap * 100));
                
                var vfw= tileLayer.TileVfw.ToRendarioType();
                // Example: 4 rows of 8 µm at overlap 0.25 give 32 − 0.25 × 3 × 8 = 26 µm.
                var height = tileLayer.Rows * vfw - (tileLayer.VerticalOverlap * (tileLayer.Rows - 1) * vfw);
                return new SizeLength(width, height);
            }
        }
        /// <summary>
        /// Zero and a missing diameter both show as None. ToString uses the current culture, so the
        /// decimal separator follows the UI culture.
        /// </summary>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "reviewed")]
        public string SelectedC2Value => tileSetModel.SelectedC2Diameter.HasValue && !tileSetModel.SelectedC2Diameter.Value.Equals(0d) ?
                                            tileSetModel.SelectedC2Diameter.Value.ToString() : "None";
        #endregion
    }

    #endregion
}
