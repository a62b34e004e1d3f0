/*
 * Listens to microscope events for three automatic functions and turns their images and
 * measurements into bindable properties. The three functions are STEM autofocus, TEM/EFTEM
 * autofocus, and eucentric height; the eucentric events from both STEM and TEM/EFTEM go to one
 * shared pair of handlers. Each status handler sets a running flag for the active task states and
 * clears that function's images when a task is aborted or pending. Image handlers render the raw
 * image on the dispatcher, apply automatic levels, and publish the result by its description. A
 * negative tilt image is kept so that a later cross-correlation image can be paired with it. The
 * TEM autofocus path and the eucentric path write the same tilt and cross-correlation properties.
 * STEM measurement updates become plot points and padded axis bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;

using Rendario.Applications.AutoFunctions.BusinessLogic.Tasks;
using Rendario.Applications.Common.Services;
using Rendario.Applications.Common.Tasks;
using Rendario.Applications.Common.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Imaging.Wpf;
using Rendario.SharedObjects;
using JetBrains.Annotations;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// ViewModel for Auto Function Side View.
    /// </summary>
    public class AutoFunctionsSideViewViewModel : ViewModelBase
    {
        /// <summary>
        /// These are the scale factors from raw cross-correlation image pixels to the view size.
        /// They are set only when a cross-correlation image arrives.
        /// </summary>
        private double widthRatio;
        private double heightRatio;
        /// <summary>
        /// This is the view size used for the ratio calculation, 300 by 300 unless a binding
        /// changes it.
        /// </summary>
        private double imageWidth = 300;
        private double imageHeight = 300;
        /// <summary>
        /// Cross-correlation images are drawn with this gamma instead of automatic levels.
        /// </summary>
        private readonly double defaultGamma = 1;
        private bool isAutoFocusStemRunning;
        private bool isAutoFocusTemRunning;
        private bool isAutoEucentricRunning;
        private string positiveImageLabel = Resources.AutoFunctionsSideViewViewModel_LabelPositiveImage_PositiveImage;
        private string negativeImageLabel = Resources.AutoFunctionsSideViewViewModel_LabelNegativeImage_NegativeImage;
        private ImageSource positiveTiltImageSource;
        private ImageSource negativeTiltImageSource;
        private ImageSource crossCorrelationImageSource;
        private ImageSource autoFocusStemImageSource;
        private readonly IDispatcherService dispatcherService;
        /// <summary>
        /// These are the X-axis range of the plot when there are no measurement points.
        /// </summary>
        private const double DefaultMinX = 0;
        private const double DefaultMaxX = 1;
        private ICrossCorrelationImageDataModel crossCorrelationImageDataModel;
        private readonly ICrossCorrelationHelper crossCorrelationHelper;
        /// <summary>
        /// The axis padding is this many percent of the data span, which becomes a 0.01 fraction in
        /// CalculateBoundaries.
        /// </summary>
        private const double MarginPercent = 1;
        /// <summary>
        /// This holds the most recent negative tilt image from either autofocus or eucentric, until
        /// the next reset. A cross-correlation image is paired with it.
        /// </summary>
        private MicroscopeImage negativeMicroscopeImage;
        private string autoFocusStemImageLabel;
        private Point[] points;
        private double horizontalLineLocation;
        /// <summary>
        /// These are the starting plot bounds before any measurement arrives.
        /// </summary>
        private double minX, maxX = 1, minY = -1, maxY = 1;

        /// <summary>
        /// Constructor for AutoFunctionsSideViewViewModel.
        /// </summary>
        /// <param name="microscope">IMicroscope used to communicate to the microscope.</param>
        /// <param name="dispatcherService">IDispatcherService used in updating of dispatching process.</param>
        /// <param name="crossCorrelationHelper">ICrossCorrelationHelper used to retrieve cross correlation panel graphics.</param>
        public AutoFunctionsSideViewViewModel([NotNull] IMicroscope microscope, IDispatcherService dispatcherService,
                                              ICrossCorrelationHelper crossCorrelationHelper)
        {
            this.dispatcherService = dispatcherService;
            this.crossCorrelationHelper = crossCorrelationHelper;
            // The eucentric STEM events and the eucentric TEM/EFTEM events are routed to the same
            // handlers, so either kind of task drives IsAutoEucentricRunning and the shared tilt
            // images.
            microscope.AutoFocusStemExecutionStatusChanged += Microscope_AutoFocusStemExecutionStatusChanged;
            microscope.AutoEucentricStemExecutionStatusChanged += Microscope_AutoEucentricExecutionStatusChanged;
            microscope.AutoEucentricStemImageAvailable += Microscope_AutoEucentricImageAvailable;
            microscope.AutoFocusStemImageAvailable += Microscope_AutoFocusStemImageAvailable;
            microscope.StemMeasurementUpdated += Microscope_StemMeasurementUpdated;
            microscope.AutoEucentricTemEftemExecutionStatusChanged += Microscope_AutoEucentricExecutionStatusChanged;
            microscope.AutoEucentricTemEftemImageAvailable += Microscope_AutoEucentricImageAvailable;
            microscope.AutoFocusTemEftemExecutionStatusChanged += Microscope_AutoFocusTemExecutionStatusChanged;
            microscope.AutoFocusTemEftemImageAvailable += Microscope_AutoFocusTemImageAvailable;

            // The image sources start as empty bitmaps rather than null. A reset later sets them
            // to null.
            PositiveTiltImageSource = new BitmapImage();
            NegativeTiltImageSource = new BitmapImage();
            CrossCorrelationImageSource = new BitmapImage();
            // The data model is created once here. The cross-correlation paths then change its
            // members and never replace it.
            CrossCorrelationImageDataModel = new CrossCorrelationImageDataModel(dispatcherService);

        }

        #region Image Width/Height

        /// <summary>
        /// Image's width to height ratios.
        /// </summary>
        public double WidthRatio
        {
            get { return widthRatio; }
            set
            {
                widthRatio = value;
                OnPropertyChanged(nameof(WidthRatio));
            }
        }

        /// <summary>
        /// Image's height ratio is calculated from the image view width and height
        /// </summary>
        public double HeightRatio
        {
            get { return heightRatio; }
            set
            {
                heightRatio = value;
                OnPropertyChanged(nameof(HeightRatio));
            }
        }

        /// <summary>
        /// Width of auto function image in pixels.
        /// </summary>
        public double ImageWidth
        {
            get { return imageWidth; }
            set
            {
                imageWidth = value;
                OnPropertyChanged(nameof(ImageWidth));
            }
        }

        /// <summary>
        /// Height of auto function image in pixels.
        /// </summary>
        public double ImageHeight
        {
            get { return imageHeight; }
            set
            {
                imageHeight = value;
                OnPropertyChanged(nameof(ImageHeight));
            }
        }
        #endregion

        #region AutoFocusStem

        /// <summary>
        /// Point array of auto focus stem images which is used to draw AutoFocus Stem Scatter and Linear plot.
        /// </summary>
        public Point[] Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// Location of the horizontal red line in the graph which indicates where the convergence has occurred.
        /// </summary>
        public double HorizontalLineLocation
        {
            get
            {
                return horizontalLineLocation;
            }
            set
            {
                horizontalLineLocation = value;
                OnPropertyChanged(nameof(HorizontalLineLocation));
            }
        }

        /// <summary>
        /// Used to set the scatter plot's minimum X-axis boundary, slightly lower than the smallest x value.
        /// </summary>
        public double MinX
        {
            get
            {
                return minX;
            }

            set
            {
                minX = value;
                OnPropertyChanged(nameof(MinX));
            }
        }

        /// <summary>
        /// Used to set the scatter plot's maximum X-axis boundary, slightly greater than the greatest x value.
        /// </summary>
        public double MaxX
        {
            get
            {
                return maxX;
            }

            set
            {
                maxX = value;
                OnPropertyChanged(nameof(MaxX));
            }
        }

        /// <summary>
        /// Used to set the scatter plot's minimum Y-axis boundary, slightly lower than the smallest y value.
        /// </summary>
        public double MinY
        {
            get
            {
                return minY;
            }

            set
            {
                minY = value;
                OnPropertyChanged(nameof(MinY));
            }
        }

        /// <summary>
        /// Used to set the scatter plot's maximum Y-axis boundary, slightly greater than the greatest y value.
        /// </summary>
        public double MaxY
        {
            get
            {
                return maxY;
            }

            set
            {
                maxY = value;
                OnPropertyChanged(nameof(MaxY));
            }
        }

        /// <summary>
        /// Monitors the execution state for the Stem AutoFocus.
        /// </summary>
        public bool IsAutoFocusStemRunning
        {
            get
            {
                return isAutoFocusStemRunning;
            }
            set
            {
                // Change notification is raised only on a real change, because the status handlers
                // assign this on every status event.
                if (isAutoFocusStemRunning == value)
                {
                    return;
                }

                isAutoFocusStemRunning = value;
                OnPropertyChanged(nameof(IsAutoFocusStemRunning));
            }
        }

        /// <summary>
        /// Label for Stem AutoFocus Image.
        /// </summary>
        public string AutoFocusStemImageLabel
        {
            get
            {
                return autoFocusStemImageLabel;
            }
            set
            {
                autoFocusStemImageLabel = value;
                OnPropertyChanged(nameof(AutoFocusStemImageLabel));
            }
        }

        /// <summary>
        /// Source for Stem AutoFocus Image.
        /// </summary>
        public ImageSource AutoFocusStemImageSource
        {
            get => autoFocusStemImageSource;
            set
            {
                autoFocusStemImageSource = value;

                // The change notification goes through the dispatcher, so this setter can be used
                // from a microscope event thread.
                dispatcherService.Invoke(() =>
                {
                    OnPropertyChanged(nameof(AutoFocusStemImageSource));
                });
            }
        }

        private void Microscope_AutoFocusStemExecutionStatusChanged(object sender, EventArgs<TaskExecutionStatus> e)
        {
            // The flag is true only for the four active states. Every other status, including
            // completion, clears it.
            IsAutoFocusStemRunning = e.Data == TaskExecutionStatus.Initializing ||
                                     e.Data == TaskExecutionStatus.Acquiring ||
                                     e.Data == TaskExecutionStatus.Analyzing  ||
                                     e.Data == TaskExecutionStatus.Correcting;

            // An aborted or pending task clears the image. A finished task keeps its last image on
            // screen.
            if (e.Data == TaskExecutionStatus.Aborted || e.Data == TaskExecutionStatus.Pending)
            {
                ResetAutoFocusStemImages();
            }
        }

        private void Microscope_AutoFocusStemImageAvailable(object sender, CommunicateImageEventArgs e)
        {
            if (e.Image != null)
            {
                // Rendering, level calculation and the assignment all run on the dispatcher,
                // because the renderer's image is a UI object.
                dispatcherService.Invoke(() =>
                {
                    var renderer = RenderImage(e.Image);
                    var histogram = e.Image.Statistics.Histogram;
                    // The histogram comes from the microscope image's statistics. If it is null or
                    // empty, the renderer keeps its default levels.
                    CalculateLevels(AutoLevelsOption.Default, renderer, histogram);
                    AutoFocusStemImageSource = renderer.Image;
                });
            }
        }

        private void ResetAutoFocusStemImages()
        {
            AutoFocusStemImageSource = null;
        }

        private void Microscope_StemMeasurementUpdated(object sender, EventArgs<List<DefocusPoint>> e)
        {
            // X is the step number and Y is the measured quality, one point per measurement, in
            // the order they were received.
            Points = e.Data.Select(measurement => new Point(measurement.StepNumber, measurement.MeasuredQuality)).ToArray();
            // The label shows the defocus of the last measurement in micro units, rounded to 2
            // decimals. For example, a defocus of 1.23456 micro units gives 1.23. With no
            // measurements, the label has no value.
            AutoFocusStemImageLabel = Points.Length > 0
                                          ? string.Format(Resources.AutoFunctionsSideViewViewModel_Microscope_StemMeasurementUpdated_LabelAutoFocusImageAtDefocusValue,
                                                          Math.Round(e.Data[e.Data.Count - 1].Defocus.ToMicro(), 2))
                                          : Resources.AutoFunctionsSideViewViewModel_Microscope_StemMeasurementUpdated_LabelAutoFocusImage;
            // The bounds are recalculated after Points is replaced, because they are derived from
            // the new points.
            CalculateBoundaries();
        }

        private void CalculateBoundaries()
        {
            // With no points, the axes fall back to fixed defaults instead of scanning.
            if (Points == null || Points.Length == 0)
            {
                ResetBoundaries();
                return;
            }

            var firstPoint = Points.First();

            // Min and max are set first to the line intersection
            minY = firstPoint.Y < horizontalLineLocation ? firstPoint.Y : horizontalLineLocation;
            // The Y range starts from the first point and the horizontal line position, so the
            // line is always inside the Y range.
            maxY = firstPoint.Y > horizontalLineLocation ? firstPoint.Y : horizontalLineLocation;
            maxX = firstPoint.X;
            minX = firstPoint.X;

            // This pass over the remaining points writes the fields directly. Change notification
            // is raised only when the padded values are assigned through the properties below.
            for (var index = 1; index < Points.Length; index++)
            {
                var point = Points[index];
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }

                if (point.Y < minY)
                {
                    minY = point.Y;
                }

                if (point.X > maxX)
                {
                    maxX = point.X;
                }

                if (point.X < minX)
                {
                    minX = point.X;
                }
            }

            // A span below 0.5 is replaced by 0.5, so a single point or equal steps still get a
            // visible margin. For example, X from 1 to 5 gives a span of 4 and a margin of 4 × 1 ×
            // 0.01 = 0.04.
            var diffX = Math.Abs(maxX - minX) < 0.5 ? 0.5 : maxX - minX;
            // If RangeComparer reports the two Y extremes as equal, 0.5 is used as the span
            // instead of zero.
            var diffY = RangeComparer.Compare(maxY, minY) == 0 ? 0.5 : maxY - minY;

            // For example, Y from 0.2 to 0.8 gives a span of 0.6, so MaxY becomes 0.806 and MinY
            // becomes 0.194. X from 1 to 5 gives MaxX 5.04 and MinX 0.96.
            MaxX = maxX + diffX * MarginPercent * 0.01;
            MinX = minX - diffX * MarginPercent * 0.01;
            MaxY = maxY + diffY * MarginPercent * 0.01;
            MinY = minY - diffY * MarginPercent * 0.01;
            // The lower Y bound is clamped to 0, so negative quality values are pushed off the
            // bottom of the plot.
            if (MinY < 0)
            {
                MinY = 0;
            }
        }

        private void ResetBoundaries()
        {
            MinY = 0;
            // The line position plus 1 keeps the horizontal line visible on an empty plot.
            MaxY = HorizontalLineLocation + 1;
            MinX = DefaultMinX;
            MaxX = DefaultMaxX;
        }
        #endregion

        #region AutoFocusTEM

        /// <summary>
        /// Monitors the execution state for the Tem AutoFocus.
        /// </summary>
        public bool IsAutoFocusTemRunning
        {
            get
            {
                return isAutoFocusTemRunning;
            }
            set
            {
                if (isAutoFocusTemRunning == value)
                {
                    return;
                }

                isAutoFocusTemRunning = value;
                OnPropertyChanged(nameof(IsAutoFocusTemRunning));
            }
        }

        private void Microscope_AutoFocusTemExecutionStatusChanged(object sender, EventArgs<TaskExecutionStatus> e)
        {
            // This uses the same active-state rule as the STEM flag, but it is driven only by the
            // TEM/EFTEM autofocus status event.
            IsAutoFocusTemRunning = e.Data == TaskExecutionStatus.Initializing ||
                                    e.Data == TaskExecutionStatus.Acquiring  ||
                                    e.Data == TaskExecutionStatus.Analyzing  ||
                                    e.Data == TaskExecutionStatus.Correcting;

            // Clearing here also clears any eucentric images currently shown, because both paths
            // use the same properties.
            if (e.Data == TaskExecutionStatus.Aborted || e.Data == TaskExecutionStatus.Pending)
            {
                ResetAutoFocusTemImages();
            }
        }

        private void Microscope_AutoFocusTemImageAvailable(object sender, CommunicateImageEventArgs e)
        {
            if (e.Image != null)
            {
                var histogram = e.Image.Statistics.Histogram;
                ShowAutoFocusTemImage(e.Image, e.Description, histogram);
            }
        }

        private void ShowAutoFocusTemImage(MicroscopeImage microscopeImage, string description, int[] histogram)
        {
            // The whole image update runs on the dispatcher. Tilt images and the cross-correlation
            // image arrive as separate events, told apart by their description string.
            dispatcherService.Invoke(() =>
            {
                var renderer = RenderImage(microscopeImage);

                //Calculate the chose image's view-width to height ratio.
                var imageViewRatio = CalculateImageViewRatio(ImageHeight, ImageWidth, microscopeImage.RawImage);

                // A description that matches no case renders the image but publishes nothing.
                switch (description)
                {
                    case "PositiveImage":
                        PositiveImageLabel = Resources.AutoFunctionsSideViewViewModel_LabelPositiveImage_PositiveImage;
                        CalculateLevels(AutoLevelsOption.Default, renderer, histogram);
                        PositiveTiltImageSource = renderer.Image;
                        break;
                    // The negative image must arrive before the cross-correlation image. Otherwise
                    // the correlation data is built with a null negative image, or one left over
                    // from an earlier run.
                    case "NegativeImage":
                        //Hold the negative tilt image for later use to calculate the cross correlation.
                        negativeMicroscopeImage = microscopeImage;
                        NegativeImageLabel = Resources.AutoFunctionsSideViewViewModel_LabelNegativeImage_NegativeImage;
                        CalculateLevels(AutoLevelsOption.Default, renderer, histogram);
                        NegativeTiltImageSource = renderer.Image;
                        break;
                    case "CrossCorrelationImage":
                        // A fixed gamma is used instead of automatic levels, and the view ratios
                        // are published only for this image. For example, a 300-pixel view over a
                        // 600-pixel raw width gives a WidthRatio of 0.5.
                        renderer.Gamma = defaultGamma;
                        (WidthRatio, HeightRatio) = imageViewRatio;
                        CrossCorrelationImageSource = renderer.Image;
                        // The data model receives a new MicroscopeImage built from the incoming
                        // one. That same object is then passed to the helper together with the
                        // stored negative image and the image's custom data.
                        var positiveMicroscopeImage = new MicroscopeImage(microscopeImage);
                        CrossCorrelationImageDataModel.MicroscopeImage = positiveMicroscopeImage;
                        CrossCorrelationImageDataModel.ImageGraphicData = crossCorrelationHelper.GetCorrelationData(microscopeImage.CustomData,
                                                                                                                    negativeMicroscopeImage,
                                                                                                                    CrossCorrelationImageDataModel.MicroscopeImage);
                        break;
                }
            });
        }

        /// <summary>
        /// The stored negative image is dropped too, so a cross-correlation image that arrives
        /// after a reset is not paired with an image from a previous run.
        /// </summary>
        private void ResetAutoFocusTemImages()
        {
            NegativeTiltImageSource = null;
            PositiveTiltImageSource = null;
            CrossCorrelationImageSource = null;
            negativeMicroscopeImage = null;
            CrossCorrelationImageDataModel.Reset();
        }
        #endregion

        #region AutoEucentric

        /// <summary>
        /// Monitors the execution state for the AutoEucentric.
        /// </summary>
        public bool IsAutoEucentricRunning
        {
            get
            {
                return isAutoEucentricRunning;
            }
            set
            {
                if (isAutoEucentricRunning == value)
                {
                    return;
                }

                isAutoEucentricRunning = value;
                OnPropertyChanged(nameof(IsAutoEucentricRunning));
            }
        }

        #region Images for AutoEucentric tasks

        /// <summary>
        /// The microscope's positive tilt image.
        /// </summary>
        public ImageSource PositiveTiltImageSource
        {
            get => positiveTiltImageSource;
            set
            {
                positiveTiltImageSource = value;

                dispatcherService.Invoke(() =>
                {
                    OnPropertyChanged(nameof(PositiveTiltImageSource));
                });
            }
        }

        /// <summary>
        /// The microscope's negative tilt image.
        /// </summary>
        public ImageSource NegativeTiltImageSource
        {
            get => negativeTiltImageSource;
            set
            {
                negativeTiltImageSource = value;

                dispatcherService.Invoke(() =>
                {
                    OnPropertyChanged(nameof(NegativeTiltImageSource));
                });
            }
        }

        /// <summary>
        /// The microscope's cross correlation image of the positive and negative tilt images.
        /// </summary>
        public ImageSource CrossCorrelationImageSource
        {
            get => crossCorrelationImageSource;
            set
            {
                crossCorrelationImageSource = value;

                dispatcherService.Invoke(() =>
                {
                    OnPropertyChanged(nameof(CrossCorrelationImageSource));
                });
            }
        }

        /// <summary>
        /// The model for the cross-correlation image, including the associated graphics.
        /// </summary>
        public ICrossCorrelationImageDataModel CrossCorrelationImageDataModel
        {
            get => crossCorrelationImageDataModel;
            set
            {
                crossCorrelationImageDataModel = value;
                OnPropertyChanged(nameof(CrossCorrelationImageDataModel));
            }
        }

        /// <summary>
        /// Label for EucentricTemImage.
        /// </summary>
        public string PositiveImageLabel
        {
            get
            {
                return positiveImageLabel;
            }
            set
            {
                positiveImageLabel = value;
                OnPropertyChanged(nameof(PositiveImageLabel));
            }
        }

        /// <summary>
        /// Label for EucentricTemImage.
        /// </summary>
        public string NegativeImageLabel
        {
            get
            {
                return negativeImageLabel;
            }
            set
            {
                negativeImageLabel = value;
                OnPropertyChanged(nameof(NegativeImageLabel));
            }
        }

        #endregion

        private void Microscope_AutoEucentricExecutionStatusChanged(object sender, EventArgs<TaskExecutionStatus> e)
        {
            // Eucentric status events from STEM and from TEM/EFTEM both set this one flag, using
            // the same active-state rule as the autofocus flags.
            IsAutoEucentricRunning = e.Data == TaskExecutionStatus.Initializing ||
                                     e.Data == TaskExecutionStatus.Acquiring  ||
                                     e.Data == TaskExecutionStatus.Analyzing  ||
                                     e.Data == TaskExecutionStatus.Correcting;

            if (e.Data == TaskExecutionStatus.Aborted || e.Data == TaskExecutionStatus.Pending)
            {
                ResetAutoEucentricImages();
            }
        }

        private void Microscope_AutoEucentricImageAvailable(object sender, CommunicateImageEventArgs e)
        {
            if (e.Image != null)
            {
                var histogram = e.Image.Statistics.Histogram;
                ShowAutoEucentricImage(e.Image, e.Description, histogram);
            }
        }

        private void ShowAutoEucentricImage(MicroscopeImage microscopeImage, string description, int[] histogram)
        {
            dispatcherService.Invoke(() =>
            {
                var renderer = RenderImage(microscopeImage);
                // This is the stage A position converted to degrees and rounded to 2 decimals. It
                // is shown in both tilt image labels. For example, 14.9876 degrees becomes 14.99.
                var stageAngle = Math.Round(microscopeImage.MicroscopeData.Stage.Position.A.ToDegrees(), 2);

                //Calculate the chose image's view-width to height ratio.
                var imageViewRatio = CalculateImageViewRatio(ImageHeight, ImageWidth, microscopeImage.RawImage);
                // The cases follow the same scheme as the TEM autofocus path, except that the tilt
                // labels include the stage angle.
                switch (description)
                {
                    case "PositiveImage":
                        PositiveImageLabel = String.Format(Resources.AutoFunctionsSideViewViewModel_LabelPositiveImage_PositiveImageAtAngleValue, stageAngle);
                        CalculateLevels(AutoLevelsOption.Default, renderer, histogram);
                        PositiveTiltImageSource = renderer.Image;
                        break;
                    case "NegativeImage":
                        //Hold the negative tilt image for later use to calculate the cross correlation.
                        negativeMicroscopeImage = microscopeImage;
                        NegativeImageLabel = string.Format(Resources.AutoFunctionsSideViewViewModel_LabelNegativeImage_NegativeImageAtAngleValue, stageAngle);
                        CalculateLevels(AutoLevelsOption.Default, renderer, histogram);
                        NegativeTiltImageSource = renderer.Image;
                        break;
                    case "CrossCorrelationImage":
                        renderer.Gamma = defaultGamma;
                        (WidthRatio, HeightRatio) = imageViewRatio;
                        CrossCorrelationImageSource = renderer.Image;
                        var positiveMicroscopeImage = new MicroscopeImage(microscopeImage);
                        CrossCorrelationImageDataModel.MicroscopeImage = positiveMicroscopeImage;
                        CrossCorrelationImageDataModel.ImageGraphicData = crossCorrelationHelper.GetCorrelationData(microscopeImage.CustomData,
                                                                                                                    negativeMicroscopeImage,
                                                                                                                    CrossCorrelationImageDataModel.MicroscopeImage);
                        break;
                }
            });
        }

        /// <summary>
        /// This clears the same shared properties and negative image as the TEM autofocus reset.
        /// </summary>
        private void ResetAutoEucentricImages()
        {
            NegativeTiltImageSource = null;
            PositiveTiltImageSource = null;
            CrossCorrelationImageSource = null;
            negativeMicroscopeImage = null;
            CrossCorrelationImageDataModel.Reset();
        }

        #endregion

        private static RawImageRenderer RenderImage(MicroscopeImage microscopeImage)
        {
            // The renderer starts at 1 by 1 and is then resized to the microscope image's size
            // before the raw data is connected.
            var renderer = new RawImageRenderer(1, 1);
            var size = new Size(microscopeImage.Size.Width, microscopeImage.Size.Height);
            renderer.Resize(size);
            renderer.Connect(microscopeImage.RawImage);
            return renderer;
        }

        private (double widthRatio, double heightRatio) CalculateImageViewRatio(double height, double width, Rendario.Imaging.RawImage rawImage)
        {
            // With no raw image, or a view size that is not positive, both ratios are 0.
            if (rawImage != null && height > 0 && width > 0)
            {
                var widthRatio = width / (double)rawImage.Size.Width;
                var heightRatio = height / (double)rawImage.Size.Height;
                return (widthRatio, heightRatio);
            }
            else
            {
                return (0, 0);
            }
        }

        private void CalculateLevels(AutoLevelsOption autoLevelsOption, RawImageRenderer renderer, int[] histogram)
        {
            // The black and white outlier fractions come from the chosen levels option and go
            // straight to the levels calculator.
            var blackLevelOutlierFraction = autoLevelsOption.BlackLevelOutlierFraction;
            var whiteLevelOutlierFraction = autoLevelsOption.WhiteLevelOutlierFraction;

            // An empty or missing histogram leaves the renderer's existing levels and gamma
            // unchanged.
            if (histogram == null || histogram.Length == 0)
            {
                return;
            }

            var imageLevels = ImageLevelsCalculator.CalculateLevels(blackLevelOutlierFraction, whiteLevelOutlierFraction, histogram,
                                                                    renderer.Image.Width, renderer.Image.Height, 1);
            // Black level, white level and gamma are all taken from the calculated levels, so any
            // gamma set earlier is overwritten.
            renderer.BlackLevel = imageLevels.BlackLevel;
            renderer.WhiteLevel = imageLevels.WhiteLevel;
            renderer.Gamma = imageLevels.GammaLevel;
        }
    }
}
