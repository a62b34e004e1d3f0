/*
 * Edits the acquisition settings of the current tile layer for a transmission microscope and
 * queues or starts the job that acquires its tiles. Almost every setting property reads and writes
 * the per-layer TemAcquisitionParameters from tileLayerManager.TileLayerDataCache, so the cache
 * entry for CurrentTileLayer is the shared state behind the form. Changing camera, magnification
 * or resolution also rewrites the tile layer's HFW, scan rotation and pixel dimensions through the
 * microscope manager. Job director events feed Debounce, and UpdateState recomputes whether
 * acquiring is allowed, the tooltip that says why not, and whether the acquire command can run.
 * The constructor subscribes to the job director and OnDispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Types;
using Rendario.Applications.Perseus.Base.Types.Conversions;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// Extends the common tile set editor with transmission-specific settings; the base constructor
    /// receives the same managers, layer and limits as this one.
    /// </summary>
    public class TileSetEditViewModel : Common.ViewModels.TileSetEditViewModel
    {
        /// <summary>
        /// IntensityLabelTextUI picks one of these two labels, depending on whether the condenser
        /// is in three-lens mode.
        /// </summary>
        private const string ILLUMINATED_AREA_UI_LABEL_TEXT = "Ill. Area (μm)";
        private const string INTENSITY_UI_LABEL_TEXT = "Intensity";

        private readonly ITemTileLayerManager tileLayerManager;
        private readonly IServiceFactory serviceFactory;
        private readonly ITemMicroscopeManager microscopeManager;
        private readonly ISystemLockService systemLockService;

        /// <summary>
        /// Both counters are set to -1 in the constructor, which TileAcquisitionProgressInfo reads
        /// as "no progress known".
        /// </summary>
        private readonly int totalTiles;
        private readonly int nrTilesAcquired;
        private readonly IJobDirector jobDirector;
        private readonly IMessageService messageService;

        /// <summary>
        /// Created by InitCommands; UpdateCommandStates toggles whether it can execute, based on
        /// the layer lock.
        /// </summary>
        private RelayCommand acquireCommand;

        private bool acquireEnabled;
        private string acquireButtonToolTip;

        /// <summary>
        /// Pulls the lock service, job director and message service from the service factory and
        /// takes the microscope and tile layer managers directly. The tile layer data cache and
        /// plugin descriptor parameters are not stored.
        /// </summary>
        public TileSetEditViewModel(
            ITemMicroscopeManager temMicroscopeManager,
            ITemTileLayerManager tileLayerManager,
            IServiceFactory serviceFactory,
            ITileLayer tileLayer,
            ITileLayerLimits tileLayerLimits,
            ILayerDataCache<TemAcquisitionParameters> tileLayerDataCache,
            IPluginDescriptor pluginDescriptor)
            : base(serviceFactory,
                temMicroscopeManager,
                tileLayerManager,
                tileLayer,
                tileLayerLimits)
        {
            this.serviceFactory = serviceFactory;
            this.tileLayerManager = tileLayerManager;
            this.microscopeManager = temMicroscopeManager;
            this.systemLockService = serviceFactory.GetService<ISystemLockService>();
            this.jobDirector = serviceFactory.GetService<IJobDirector>();
            // These three handlers keep this instance reachable from the job director until
            // OnDispose removes them.
            jobDirector.CurrentJobChanged += new EventHandler<CurrentJobChangedEventArgs>(jobDirector_CurrentJobChanged);
            jobDirector.QueuedJobsChanged += new EventHandler(jobDirector_QueuedJobsChanged);
            jobDirector.StateChanged += new EventHandler(jobDirector_StateChanged);
            this.messageService = serviceFactory.GetService<IMessageService>();

            totalTiles = -1;
            nrTilesAcquired = -1;

            // InitCommands has to run before UpdateState, because UpdateState ends in
            // UpdateCommandStates, which dereferences acquireCommand.
            InitCommands();
            UpdateState();
        }

        public ICommand AcquireCommand { get { return acquireCommand; } }

        /// <summary>
        /// Gets a human-readable string that describes how many of the total tiles are acquired.
        /// </summary>
        public string TileAcquisitionProgressInfo
        {
            get
            {
                string acquisitionInfo = "";
                // A negative count yields an empty string; for example, 3 acquired of 10 gives "3
                // of 10 tiles acquired;".
                if (nrTilesAcquired >= 0)
                {
                    acquisitionInfo = string.Format("{0} of {1} tiles acquired;", nrTilesAcquired, totalTiles);
                }

                return acquisitionInfo;
            }
        }

        /// <summary>
        /// Gets a human-readable string describing the total space needed for acquisition.
        /// </summary>
        public string TileAcquisitionDiskSpaceNeededInfo
        {
            get 
            {
                string spaceNeededInfo = "";
                // Only a job already queued for this layer counts, so the text stays empty until
                // AcquireTiles has queued one.
                TemTileSetAcquistionJob job = FindJob();
                if(job != null)
                {
                    long spaceNeededMB = job.DataSpaceNeeded;
                    // Integer division truncates toward zero; for example, 5,000,000 bytes gives 4
                    // MB, not 4.77.
                    spaceNeededMB = spaceNeededMB / 1048576; // 1024 bytes per kilobyte, 1024 kilobytes per megabyte
                    spaceNeededInfo = string.Format("{0} MB",spaceNeededMB);
                }
                return spaceNeededInfo; 
            }
        }

        /// <summary>
        /// Width comes from the base TotalHfw; height is rows times the tile VFW, minus one overlap
        /// per inner seam. For example, 3 rows of 10 µm with overlap 0.1 give 30 − 0.1 × 2 × 10 =
        /// 28 µm.
        /// </summary>
        public SizeLength TotalArea
        {
            get
            {
                // Vertical height of the entire tileset
                Rendario.Types.Length totalVfw = (double)this.Rows * CurrentTileLayer.TileVfw.ToRendarioType() -
                    (CurrentTileLayer.VerticalOverlap * (this.Rows - 1) * CurrentTileLayer.TileVfw.ToRendarioType());

                return new SizeLength(this.TotalHfw, totalVfw);
            }
        }

        public string SelectedCameraName
        {
            get
            {
                return this.GetCameraFromTileset();
            }

            set
            {
                string camera = value;
                
                // The camera name is written into the cached parameters before the lookups below,
                // which read it back through SelectedCameraName.
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(CurrentTileLayer);
                acqParams.CameraName = camera;

                // Magnification and resolution are snapped to values the new camera supports
                // before the HFW and rotation are recomputed, because those lookups use
                // acqParams.Magnification and would otherwise query a magnification that camera
                // lacks.
                this.SelectMatchingMagnification(acqParams, camera);
                this.SelectMatchingResolution(acqParams, camera);

                // update tile size and tile field-of-view
                CurrentTileLayer.TileHfw = microscopeManager.GetHfwAtMagnification(
                                                        camera,
                                                        acqParams.Magnification,
                                                        acqParams.MagnificationMode);
                CurrentTileLayer.ScanRotation = microscopeManager.GetFovOrientationAtMagnification(
                                                        camera,
                                                        acqParams.Magnification,
                                                        acqParams.MagnificationMode);

                // Both the tile geometry and the choice lists depend on the camera, so all of them
                // are refreshed for the bound view.
                OnPropertyChanged("Magnification");
                OnPropertyChanged("TilePixelSize");
                OnPropertyChanged("TileHfw");
                OnPropertyChanged("TotalArea");
                OnPropertyChanged("AvailableResolutions");
                OnPropertyChanged("AvailableMagnifications");
                
            }
        }

        /// <summary>
        /// Keeps the stored magnification if the camera lists a matching mode and value; otherwise
        /// it falls back to the camera's first listed magnification.
        /// </summary>
        private void SelectMatchingMagnification(TemAcquisitionParameters tileLayerData, string cameraName)
        {
            IEnumerable<TemMagnification> mags = microscopeManager.GetMagnificationsForCamera(cameraName);
            if (!mags.Any(temMag => temMag.Equals(tileLayerData.MagnificationMode, tileLayerData.Magnification)))
            {
                // First throws InvalidOperationException if the camera reports no magnifications.
                TemMagnification firstMag = mags.First();
                tileLayerData.Magnification = firstMag.MagnificationValue;
                tileLayerData.MagnificationMode = firstMag.MagnificationMode;
            }            
        }

        /// <summary>
        /// Keeps the stored resolution if the camera supports it; otherwise it assigns the first
        /// supported one.
        /// </summary>
        private void SelectMatchingResolution(TemAcquisitionParameters acqParams, string cameraName)
        {
            IEnumerable<ScanResolution> resolutions = microscopeManager.Microscope.Acquisition.GetSupportedResolutions(cameraName);
            if(resolutions.All(resolution => resolution != acqParams.Resolution))
            {
                // Goes through the Resolution property rather than the cache, so the tile layer's
                // pixel width and height and the notifications follow as well. First throws if the
                // list is empty.
                this.Resolution = new ScanResolutionDisplay(resolutions.First());
            }            
        }

        public IEnumerable<string> AvailableCameraNames
        {
            get
            {
                return this.microscopeManager.AvailableCameras;
            }
        }

        /// <summary>
        /// Gets/sets whether or not the spot size is enabled for the tileset.
        /// Tiles will only have a spot size if "Enabled" is true.
        /// </summary>
        /// <remarks>
        /// Present to serve the XAML.
        /// </remarks>
        public bool SpotSizeEnabled
        {
            // Enabled means the cached spot size is non-null, so SpotSize and this flag can never
            // disagree.
            get { return this.SpotSize.HasValue; }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Enabling captures the microscope's current spot size as the layer's value;
                // disabling stores null.
                if (value)
                {
                    // enable spot size
                    acqParams.SpotSize = microscopeManager.SpotSize;
                }
                else
                {
                    // disable spot size
                    acqParams.SpotSize = null;
                }

                this.OnPropertyChanged("SpotSizeEnabled");
                this.OnPropertyChanged("SpotSize");
            }
        }
        
        /// <summary>
        /// A null value written here also turns SpotSizeEnabled off, though only SpotSize is
        /// announced.
        /// </summary>
        public uint? SpotSize
        {
            get 
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                return acqParams.SpotSize;
            }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                acqParams.SpotSize = value;
                this.OnPropertyChanged("SpotSize");
            }        
        }
        
        public IEnumerable<uint> AvailableSpotSizes
        {
            get
            {
                return this.microscopeManager.AvailableSpotSizes;
            }
        }

        public TemMagnification Magnification
        {
            get
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Looks for the stored mode and value in the current camera's list, so the bound
                // selector finds an entry that is equal to one of its items.
                TemMagnification tempMag = this.AvailableMagnifications.FirstOrDefault(temMag => temMag.Equals(acqParams.MagnificationMode, acqParams.Magnification));
                if (tempMag == null)
                {
                    // When the stored pair is not in the list, a stand-alone object built from the
                    // stored value and mode, with -1 as its first argument, is returned instead of
                    // null.
                    tempMag = new TemMagnification(-1, acqParams.Magnification, acqParams.MagnificationMode);
                }

                return tempMag;
            }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                // The value and mode are stored first, then TileHfw and ScanRotation are
                // recomputed for the same camera, magnification and mode.
                acqParams.Magnification = value.MagnificationValue;
                acqParams.MagnificationMode = value.MagnificationMode;

                // update tile size and tile field-of-view
                CurrentTileLayer.TileHfw = microscopeManager.GetHfwAtMagnification(
                                                            this.SelectedCameraName,
                                                            value.MagnificationValue,
                                                            value.MagnificationMode);
                CurrentTileLayer.ScanRotation = microscopeManager.GetFovOrientationAtMagnification(
                                                            this.SelectedCameraName,
                                                            value.MagnificationValue,
                                                            value.MagnificationMode);

                OnPropertyChanged("Magnification");
                OnPropertyChanged("TilePixelSize");
            }
        }

        public IEnumerable<TemMagnification> AvailableMagnifications
        {
            get 
            {
                return microscopeManager.GetMagnificationsForCamera(this.SelectedCameraName);
            }
        }
        
        /// <summary>
        /// Derived, not stored: the tile HFW divided by the horizontal pixel count of the stored
        /// resolution.
        /// </summary>
        public Rendario.Types.Length TilePixelSize
        {
            get
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);                
                ScanResolution resolution = acqParams.Resolution;
                // For example, a 40 µm HFW at 4096 pixels wide gives about 9.77 nm per pixel.
                return TileHfw / (double)resolution.Width;
            }            
        }

        public bool IntensityEnabled
        {
            // True when either an illuminated area or an intensity is stored.
            get { return this.IllAreaOrIntensity.HasValue; }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                if (!value)
                {
                    acqParams.IlluminatedArea = null;
                    acqParams.Intensity = null;
                }
                else
                {
                    // In three-lens condenser mode the illuminated area is captured from the
                    // microscope; otherwise the intensity is. The other value is cleared, so at
                    // most one of them is set after this setter runs.
                    if (microscopeManager.IsThreeLensCondensorMode)
                    {
                        acqParams.IlluminatedArea = microscopeManager.IlluminatedArea;
                        acqParams.Intensity = null;
                    }
                    else
                    {
                        acqParams.Intensity = microscopeManager.Intensity;
                        acqParams.IlluminatedArea = null;
                    }
                }

                this.OnPropertyChanged("IntensityEnabled");
                this.OnPropertyChanged("IllAreaOrIntensity");
            }
        }

        public double? IllAreaOrIntensity
        {
            get
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Illuminated area takes precedence over intensity. It is stored in meters and
                // shown in micrometers, so 2e-6 m reads as 2.
                if (acqParams.IlluminatedArea != null)
                {
                    // return illuminated area in units of micrometers
                    return Rendario.Applications.Perseus.Base.Types.Length.FromMeters(acqParams.IlluminatedArea.Value).Micrometers;
                }

                if (acqParams.Intensity != null)
                {
                    // return intensity
                    return acqParams.Intensity;
                }

                return null;
            }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // The current condenser mode decides which field receives the value, and the other
                // field is not cleared. An illuminated area entered as 2 µm is stored as 2e-6 m.
                if (microscopeManager.IsThreeLensCondensorMode)
                {
                    acqParams.IlluminatedArea = value == null ? (double?)null : Rendario.Applications.Perseus.Base.Types.Length.FromMicrometers(value.Value).Meters;
                }
                else
                {
                    acqParams.Intensity = value;
                }

                this.OnPropertyChanged("IllAreaOrIntensity");
            }
        }

        public string IntensityLabelTextUI
        {
            get
            {
                // Evaluated on each read; no change notification is raised for it here.
                if (microscopeManager.IsThreeLensCondensorMode)
                {
                    return ILLUMINATED_AREA_UI_LABEL_TEXT;
                }

                return INTENSITY_UI_LABEL_TEXT;
            }
        }

        public double ExposureTime
        {
            get
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                return acqParams.ExposureTime;
            }
            // No notification is raised on set; OnCurrentTileLayerPropertyChanged announces
            // ExposureTime when the layer changes.
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                acqParams.ExposureTime = value;
            }
        }

        public ScanResolutionDisplay Resolution
        {
            get
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams =
                        tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                // A new display wrapper is created on every read.
                return new ScanResolutionDisplay(acqParams.Resolution);
            }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams =
                        tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);
                acqParams.Resolution = value.Resolution;
                // The tile layer's pixel dimensions mirror the chosen resolution, and
                // TilePixelSize depends on that width.
                CurrentTileLayer.TilePixelWidth = value.Resolution.Width;
                CurrentTileLayer.TilePixelHeight = value.Resolution.Height;

                OnPropertyChanged("Resolution");
                OnPropertyChanged("TilePixelSize");
            }
        }

        /// <summary>
        /// The list is rebuilt from the microscope for the current camera on each read, so changing
        /// the camera changes these options.
        /// </summary>
        public IEnumerable<ScanResolutionDisplay> AvailableResolutions
        {
            get
            {
                IEnumerable<ScanResolution> resolutions = microscopeManager.Microscope.Acquisition.GetSupportedResolutions(
                    this.SelectedCameraName);
                return resolutions.Select(r => new ScanResolutionDisplay(r));
            }
        }

        public bool AcquireEnabled
        {
            get
            {
                return this.acquireEnabled;
            }

            // Notification is raised on every assignment, even when the value does not change.
            private set
            {
                this.acquireEnabled = value;
                OnPropertyChanged("AcquireEnabled");
            }
        }

        public string AcquireButtonToolTip
        {
            get
            {
                return acquireButtonToolTip;
            }

            // Notification is raised only when the text actually changes.
            set
            {
                if (acquireButtonToolTip != value)
                {
                    acquireButtonToolTip = value;
                    OnPropertyChanged("AcquireButtonToolTip");
                }
            }
        }

        /// <summary>
        /// Gets/sets whether or not focus/defocus is enabled for the tileset.
        /// Tiles will only have a defocus if "Enabled" is true.
        /// </summary>
        /// <remarks>
        /// Present to serve the XAML.
        /// </remarks>
        public bool DefocusEnabled
        {
            // True only when a defocus is stored; the stored focus is not consulted.
            get { return this.Defocus.HasValue; }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Focus and defocus are cleared and captured together, both taken from the
                // microscope's current state when enabling.
                if (!value)
                {
                    // disable defocus
                    acqParams.Defocus = null;
                    acqParams.Focus = null;
                }
                else
                {
                    // enable defocus
                    acqParams.Focus = microscopeManager.Focus;
                    acqParams.Defocus = microscopeManager.Defocus;
                }

                this.OnPropertyChanged("DefocusEnabled");
                this.OnPropertyChanged("Defocus");
            }
        }

        public double? Defocus
        {
            get
            {

                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Stored in meters and returned in micrometers.
                if (acqParams.Defocus != null)
                {
                    // return defocus in units of micrometers
                    return Rendario.Applications.Perseus.Base.Types.Length.FromMeters(acqParams.Defocus.Value).Micrometers;
                }

                return null;
            }
            // A non-null value in micrometers is converted to meters; for example, 1.5 becomes
            // 1.5e-6. A null value leaves the stored defocus as it was, so only DefocusEnabled
            // clears it.
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);


                // convert from micrometers into meters
                if (value != null)
                {
                    acqParams.Defocus = Rendario.Applications.Perseus.Base.Types.Length.FromMicrometers(value.Value).Meters;
                }

                this.OnPropertyChanged("Defocus");
            }
        }

        public bool StageZEnabled
        {
            // Enabled exactly when a stage Z value is stored.
            get { return this.StageZ.HasValue; }
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                // Enabling copies the microscope's current stage Z; disabling stores null.
                if (!value)
                {
                    // disable stageZ
                    acqParams.StageZ = null;
                }
                else
                {
                    // enable stageZ
                    acqParams.StageZ = microscopeManager.StageZ;
                }

                this.OnPropertyChanged("StageZEnabled");
                this.OnPropertyChanged("StageZ");
            }
        }

        public double? StageZ
        {
            get
            {

                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);

                if (acqParams.StageZ != null)
                {
                    // return stageZ in units of micrometers
                    return Rendario.Applications.Perseus.Base.Types.Length.FromMeters(acqParams.StageZ.Value).Micrometers;
                }

                return null;
            }
            // Same convention as Defocus: micrometers in, meters stored. Null leaves the stored
            // value untouched, and clearing goes through StageZEnabled.
            set
            {
                ITileLayer currentTileLayer = this.CurrentTileLayer;
                TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(currentTileLayer);


                // convert from micrometers
                if (value != null)
                {
                    acqParams.StageZ = Rendario.Applications.Perseus.Base.Types.Length.FromMicrometers(value.Value).Meters;
                }

                this.OnPropertyChanged("StageZ");
            }
        }

        /// <summary>
        /// Reuses a job already queued for this layer, or builds a new one, and refreshes its
        /// target, name and space estimate. With an empty queue it queues the job and tries to
        /// start it at once. With a non-empty queue it asks the user first, and the question
        /// depends on whether the director is idle.
        /// </summary>
        public void AcquireTiles()
        {
            // Reusing the queued job keeps at most one job per layer, so repeated clicks update
            // that job instead of adding another.
            TemTileSetAcquistionJob job = FindJob() ?? new TemTileSetAcquistionJob();

            job.TileLayerGuid = CurrentTileLayer.Guid;
            job.DisplayName = string.Format("Acquire {0}", CurrentTileLayer.DisplayName);
            job.DataSpaceNeeded = this.DiskSpaceNeeded.SpaceNeeded;

            // Immediately start this job if the current queue is empty.
            bool immediate = jobDirector.QueuedJobs.Count == 0;
            // The queue's count is checked here, after immediate was set, so immediate stays false
            // on every path through this block unless the user chooses Yes.
            if (jobDirector.QueuedJobs.Count > 0)
            {
                // Ask the user how to proceed with the queued jobs.
                if (jobDirector.State == JobState.Idle)
                {
                    // Idle with a waiting queue: Yes clears the queue and starts this job, No
                    // leaves it queued behind the others, and Cancel does nothing.
                    ShowMessageResult result = messageService.ShowMessage(
                        "There are currently jobs in the queue, would you like to clear the queue and begin acquiring?\n" +
                        "\tSelect \"No\" to simply queue the job.\n" +
                        "\tSelect \"Cancel\" to take no action.",
                        "Acquire Tiles", ShowMessageButtons.YesNoCancel, ShowMessageImage.Question);

                    if(result == ShowMessageResult.Yes)
                    {
                        // The queue is cleared first, so this job is queued alone. A failed
                        // QueueJob aborts the whole method.
                        jobDirector.ClearQueue();                        
                        if (!jobDirector.QueueJob(job))
                        {
                            return;
                        }

                        // Leads to TryStart below; FindJob will now find the job, so it is not
                        // queued a second time.
                        immediate = true;
                    }
                    else if(result == ShowMessageResult.No)
                    {
                        // Queue this job if it's not already queued.
                        if (FindJob() == null && !jobDirector.QueueJob(job))
                        {
                            return;
                        }
                    }
                    else if (result == ShowMessageResult.Cancel)
                    {
                        // cancel, take no action
                        return;
                    }
                }
                else if (FindJob() == null)
                {
                    // The director is not idle and this layer has no queued job, so OK appends the
                    // job and it is not started here. If the job is already queued, none of these
                    // branches runs and only its fields are refreshed.
                    ShowMessageResult result = messageService.ShowMessage(
                        "There are currently jobs running, would you like to add this acquisition to the queue?",
                        "Acquire Tiles", ShowMessageButtons.OkCancel, ShowMessageImage.Question);
                    if (result == ShowMessageResult.Ok && !jobDirector.QueueJob(job))
                    {
                        return;
                    }
                }
            }

            // Reached with an empty queue, or after the user chose Yes.
            if (immediate)
            {
                // Queue the job and try start it if there's no queue.
                if (FindJob() == null && !jobDirector.QueueJob(job))
                {
                    return;
                }

                // The acquire button is disabled only when the director reports a successful
                // start. A failed start leaves the job queued and the button unchanged.
                if(jobDirector.TryStart())
                {
                    this.OnPropertyChanged("TileAcquisitionDiskSpaceNeededInfo");
                    // The disk space text reads the queued job, so it is refreshed here; it is
                    // empty until the job is queued.
                    AcquireEnabled = false;
                }
            }
        }

        #region MicroscopyViewModel overrides

        /// <summary>
        /// These properties depend on the tile layer's fields and are not otherwise announced, so
        /// they are re-raised after every layer property change.
        /// </summary>
        protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            base.OnCurrentTileLayerPropertyChanged(propertyName);
            OnPropertyChanged("AvailableResolutions");
            OnPropertyChanged("TotalArea");
            OnPropertyChanged("ExposureTime");
        }

        /// <summary>
        /// Detaches the three job director handlers attached in the constructor before base
        /// disposal runs.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            jobDirector.CurrentJobChanged -= jobDirector_CurrentJobChanged;
            jobDirector.QueuedJobsChanged -= jobDirector_QueuedJobsChanged;
            jobDirector.StateChanged -= jobDirector_StateChanged;
            base.OnDispose(disposing);
        }

        #endregion

        #region IJobDirector support

        /// <summary>
        /// All three job director events go through Debounce rather than updating state directly.
        /// </summary>
        private void jobDirector_StateChanged(object sender, EventArgs e)
        {
            Debounce();
        }

        private void jobDirector_QueuedJobsChanged(object sender, EventArgs e)
        {
            Debounce();
        }

        private void jobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            Debounce();
        }

        #endregion // IJobDirector support

        #region Debounced methods

        /// <summary>
        /// Acquiring needs four conditions: the manager accepts the layer, the microscope is
        /// connected, the system is not locked, and no acquisition job is running. Command
        /// availability is decided separately, by the layer lock.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();

            bool layerLocked;
            // Without a current layer, acquiring is off, the tooltip is empty and the command
            // stays executable.
            if (CurrentTileLayer != null)
            {
                // Don't allow acquiring if we can't acquire tiles.
                string reason = string.Empty;
                // CanBeAcquired is evaluated first, so reason is always filled. The tooltip can
                // still be empty when one of the other conditions is what disables acquiring.
                this.AcquireEnabled = this.tileLayerManager.CanBeAcquired(this.CurrentTileLayer, out reason)
                                      && microscopeManager.IsConnected
                                      && !this.systemLockService.IsLocked
                                      && !TemBackgroundTask.IsAcquistionJobRunning(jobDirector);

                // only display tooltip if disabled and a reason is provided.
                this.AcquireButtonToolTip = string.Empty;
                // The tooltip is cleared above and set only when disabled, so an enabled button
                // never shows a stale reason.
                if (!this.AcquireEnabled)
                {
                    this.AcquireButtonToolTip = reason;
                }

                // Disallow modification when something else has a lock on this tileset.
                ILayerLockService layerLockService = serviceFactory.GetService<ILayerLockService>();

                // The lock service is queried by the layer's Guid; a lock held elsewhere makes the
                // acquire command non-executable.
                layerLocked = layerLockService[this.CurrentTileLayer.Guid].IsLocked;
            }
            else
            {
                this.AcquireEnabled = false;
                this.AcquireButtonToolTip = string.Empty;
                layerLocked = false;
            }

            // Passing the inverse of the lock means a locked layer blocks the command even when
            // AcquireEnabled is true.
            UpdateCommandStates(!layerLocked);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The command ignores its parameter and always runs AcquireTiles.
        /// </summary>
        private void InitCommands()
        {
            acquireCommand =
                new RelayCommand(
                    (commandParams) =>
                    {
                        AcquireTiles();
                        return;
                    });
        }

        /// <summary>
        /// Has a side effect: when the cached parameters carry no camera name, the first available
        /// camera is written into them and returned. It returns an empty string when the layer has
        /// no cached parameters.
        /// </summary>
        private string GetCameraFromTileset()
        {
            // Set the camera name to the first one available
            string camera = "";
            TemAcquisitionParameters acqParams = tileLayerManager.TileLayerDataCache.GetParameters(CurrentTileLayer);
            if (acqParams != null)
            {
                camera = acqParams.CameraName;
                if (string.IsNullOrEmpty(camera))
                {
                    // ElementAt(0) throws ArgumentOutOfRangeException when the microscope lists no
                    // cameras.
                    camera = this.AvailableCameraNames.ElementAt(0);
                    acqParams.CameraName = camera;
                }
            }
            return camera;
        }

        /// <summary>
        /// Only the acquire command's executability is set here; AcquireEnabled is a separate
        /// binding.
        /// </summary>
        private void UpdateCommandStates(bool layerCommandsAllowed)
        {
            acquireCommand.SetCanExecute(layerCommandsAllowed);
        }

        /// <summary>
        /// Returns the first queued acquisition job targeting the current layer's Guid, or null if
        /// none. Jobs of other types are skipped.
        /// </summary>
        private TemTileSetAcquistionJob FindJob()
        {
            return jobDirector.QueuedJobs.
                OfType<TemTileSetAcquistionJob>().FirstOrDefault(j => j.TileLayerGuid == CurrentTileLayer.Guid);
        }

        #endregion // Private methods
    }
}
