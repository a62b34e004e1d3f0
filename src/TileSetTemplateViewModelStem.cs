/*
 * Read-only view model that exposes a STEM tile-set template's settings for display, built from
 * the template's tile layer and a STEM tile-set model. Grid values (columns, rows, overlap, tile
 * width, total area) come from the tile layer and fall back to empty or null when there is no
 * layer. Scan settings come from the model, and several getters throw InvalidOperationException
 * with a resource message when a required value is missing. Factory templates return null for
 * magnification mode and field of view before that check. Nothing is cached, so each getter reads
 * the model anew.
 */
using System;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using System.Linq;
using System.Windows;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Maps.Common;
using Maps.Common.Extensions;
using Maps.Plugins.ViewModels;
using TilingMath = Maps.Common.TilingMath.StagePositioning;
using Length = Rendario.Types.Length;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// The view model for displaying tile set template properties. Used in workflow editor and data display for microscopes using EDS.
    /// </summary>
    public class TileSetTemplateViewModelStem : ViewModelBase
    {
        /// <summary>
        /// Read from the template once in the constructor; the grid getters null-check it rather
        /// than the template.
        /// </summary>
        private readonly ITileLayer tileLayer;
        private readonly ITileSetModelStem tileSetModelStem;
        private readonly ITileSetTemplate template;

        /// <summary>
        /// Initializes a new instance of the TileSetTemplateViewModelStem class.
        /// </summary>
        /// <param name="template">The template for which to show the view model.</param>
        /// <param name="tileSetModelStem">The model to show EDS template parts.</param>
        public TileSetTemplateViewModelStem(ITileSetTemplate template, ITileSetModelStem tileSetModelStem)
        {
            tileLayer = template.TileLayer;
            this.tileSetModelStem = tileSetModelStem;
            this.template = template;
        }

        #region properties
        public bool IsFactoryTemplate => this.template.IsFactory;

        /// <summary>
        /// Example: 4 columns and 3 rows display as "4, 3".
        /// </summary>
        public string TileColumnsRows => tileLayer == null
                                             ? string.Empty
                                             : $"{tileLayer.Columns}, {tileLayer.Rows}";

        public string TileOverlap => tileLayer == null ? string.Empty :
            $"{tileLayer.HorizontalOverlap.ToRendarioType()}, {tileLayer.VerticalOverlap.ToRendarioType()}";

        public Length TileHfw => tileLayer?.TileHfw.ToRendarioType();

        /// <summary>
        /// Returns the total area the tileset will cover.
        /// </summary>
        public SizeLength TotalArea
        {
            get
            {
                if (tileLayer == null)
                {
                    return null;
                }

                // The overlap fraction is passed as a percentage, so 0.1 becomes Percentage(10).
                var width = TilingMath.GetTotalSize(tileLayer.Columns, tileLayer.TileHfw.ToRendarioType(), new Percentage(tileLayer.HorizontalOverlap * 100));
                
                var vfw = tileLayer.TileVfw.ToRendarioType();
                // Height is the rows times the tile height, minus the overlap shared at each of
                // the rows−1 seams. Example: 3 rows, vfw 10 µm and overlap 0.2 give 30 − 0.2·2·10
                // = 26 µm.
                var height = tileLayer.Rows * vfw - (tileLayer.VerticalOverlap * (tileLayer.Rows - 1) * vfw);
                return new SizeLength(width, height);
            }
        }

        public MagnificationModeStem? SelectedMagnificationMode
        {
            get
            {
                // This check comes first, so a factory template with no magnification mode returns
                // null instead of throwing.
                if (template.IsFactory)
                {
                    return null;
                }

                if (!this.tileSetModelStem.StemMagnificationMode.HasValue)
                {
                    // A non-factory template must carry a magnification mode; without one, reading
                    // this property throws.
                    throw new System.InvalidOperationException(Resources.TileSetTemplateViewModelStem_SelectedMagnificationMode_StemMagnificationModeRequired);
                }

                return this.tileSetModelStem.StemMagnificationMode.Value;
            }
        }

        public Length ScanFieldOfView
        {
            get
            {
                // Same factory exemption as SelectedMagnificationMode; only non-factory templates
                // require a field of view.
                if (template.IsFactory)
                {
                    return null;
                }

                if (this.tileSetModelStem.ScanFieldOfView == null)
                {
                    throw new System.InvalidOperationException(Resources.TileSetTemplateViewModelStem_ScanFieldOfView_FieldOfViewRequired);
                }

                return new Length(this.tileSetModelStem.ScanFieldOfView.Value);
            }
        }

        public string Resolution
        {
            get
            {
                // Unlike mode and field of view, this has no factory exemption, so any template
                // without a scan resolution throws here.
                if (!this.tileSetModelStem.ScanResolution.HasValue)
                {
                    throw new System.InvalidOperationException(Resources.TileSetTemplateViewModelStem_Resolution_ResolutionRequired);
                }

                return new ScanResolutionDisplay(this.tileSetModelStem.ScanResolution.Value).DisplayValue;
            }
        }

        public Length TilePixelSize
        {
            get
            {
                // A scan resolution must be present, but the size itself is computed from the tile
                // layer and expressed in meters.
                if (this.tileSetModelStem.ScanResolution == null)
                {
                    throw new System.InvalidOperationException(Resources.TileSetTemplateViewModelStem_Resolution_ResolutionRequired);
                }

                return new Length(TileSetModelStem.GetPixelSize(this.tileLayer), LinearUnit.Meters);
            }
        }

        /// <summary>
        /// Gets the dwell time.
        /// </summary>
        /// <value>
        /// The dwell time.
        /// </value>
        public Dwell DwellTime
        {
            get
            {
                // Throws for any template whose model has no dwell time.
                if (this.tileSetModelStem.DwellTime == null)
                {
                    throw new System.InvalidOperationException(Resources.TileSetTemplateViewModelStem_DwellTime_DwellTimeRequired);
                }

                return new Dwell(this.tileSetModelStem.DwellTime.Value);
            }
        }

        /// <summary>
        /// Gets the default stem detector.
        /// </summary>
        /// <value>
        /// The default stem detector.
        /// </value>
        public string DefaultStemDetectorName => this.tileSetModelStem.DefaultStemDetectorName;

        /// <summary>
        /// Select is lazy, so each read builds new StemDetectorParametersViewModel instances, one
        /// per key/value pair in the model's dictionary.
        /// </summary>
        public System.Collections.Generic.IEnumerable<StemDetectorParametersViewModel> SelectedStemDetectorParameters =>
            this.tileSetModelStem.StemDetectorParameters
                .Select(detector => new StemDetectorParametersViewModel(detector.Key, detector.Value));

        /// <summary>
        /// Gets the spot size.
        /// </summary>
        /// <value>
        /// The spot size.
        /// </value>
        public uint? SelectedSpotSize => this.tileSetModelStem.SpotSize;

        /// <summary>
        /// The meter value is converted to a Rendario Length; it is null when the model has no
        /// camera length.
        /// </summary>
        public Length CameraLength => this.tileSetModelStem.CameraLength.HasValue
                                          ? BaseLength.FromMeters(this.tileSetModelStem.CameraLength.Value).ToRendarioType()
                                          : null;

        /// <summary>
        /// Radians are scaled by 1000, so 0.01 rad displays as 10; the result is null when no angle
        /// is set.
        /// </summary>
        public double? BeamConvergenceAngle => this.tileSetModelStem.BeamConvergenceAngle?.Radians * 1000;

        /// <summary>
        /// Gets the beam convergence angle visibility.
        /// It is collapsed in preview and CondenserMode is not equal Probe Mode LargeProbe(0)
        /// otherwise it is visible for Probe Mode LargeProbe(0) or preview.
        /// </summary>
        /// <value>
        /// The beam convergence angle visibility.
        /// </value>
        public Visibility BeamConvergenceAngleVisibility
        {
            get
            {
                // Visible only for a non-factory template in LargeProbe condenser mode; every
                // other case collapses the field.
                if (this.IsFactoryTemplate || this.tileSetModelStem.CondenserMode != CondenserMode.LargeProbe)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the Beam Convergence Angle Range from DcMotor
        /// </summary>
        /// <value>
        /// Beam Convergence Angle Range from DcMotor
        /// </value>
        public BeamConvergenceAngleRange? BeamConvergenceAngleRange => this.tileSetModelStem.BeamConvergenceAngleRange;

        /// <summary>
        /// Shows the enum member's name as text.
        /// </summary>
        public string FocusMethod => this.tileSetModelStem.FocusMethod.ToString();

        public Length IntensityFocus => this.tileSetModelStem.IntensityFocus.HasValue
                                          ? BaseLength.FromMeters(this.tileSetModelStem.IntensityFocus.Value).ToRendarioType()
                                          : null;

        public Length ObjectiveFocus => this.tileSetModelStem.ObjectiveFocus.HasValue
                                          ? BaseLength.FromMeters(this.tileSetModelStem.ObjectiveFocus.Value).ToRendarioType()
                                          : null;

        public Length StageZ => this.tileSetModelStem.StageZ.HasValue
                                          ? BaseLength.FromMeters(this.tileSetModelStem.StageZ.Value).ToRendarioType()
                                          : null;

        /// <summary>
        /// A missing value counts as enabled.
        /// </summary>
        public bool ImageCorrectionEnabled => this.tileSetModelStem.DigitalCorrectionEnabled ?? true;

        /// <summary>
        /// An unset time gives a Dwell built from a single-space string instead of null.
        /// </summary>
        public Dwell StageSettlingTime => this.tileSetModelStem.StageSettlingTime != null ? new Dwell(this.tileSetModelStem.StageSettlingTime.Value) : new Dwell(" ");

        /// <summary>
        /// A missing value counts as disabled.
        /// </summary>
        public bool EdsAcquisitionEnabled => this.tileSetModelStem.EdsAcquisitionEnabled != null && this.tileSetModelStem.EdsAcquisitionEnabled.Value;

        #endregion

        }
}
