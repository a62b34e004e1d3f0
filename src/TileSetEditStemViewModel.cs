namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Rendario.Applications.Perseus.Base;
    using Rendario.Applications.Perseus.Base.Interfaces;
    using Rendario.Applications.Perseus.Base.Types;
    using Rendario.Applications.Perseus.Base.Types.Conversions;
    using Rendario.Applications.Perseus.Common.ViewModels;
    using Rendario.Applications.Perseus.Plugin.Interfaces;
    using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;
    using Rendario.Types;
    using SizeLength = Rendario.Types.SizeLength;
    using Length = Rendario.Types.Length;

    #endregion

    /// <summary>
    /// The view model that represents the Perseus stem tile set editor.
    /// </summary>
    public class TileSetEditStemViewModel : Common.ViewModels.TileSetEditViewModel
    {
        #region Fields

        /// <summary>
        /// Fixed detector list. GetDetectorFromTileset falls back to its first entry when the
        /// parameters have no detector.
        /// </summary>
        private readonly List<string> availableDetectors = new List<string> 
        {
            "HAADF",
            "BF",
            "DF2",
            "DF4"
        };

        /// <summary>
        /// These values are restored when the matching Enabled flag is switched on. They differ
        /// from the start values in acqParams (camera length 52, contrast 24.97, brightness 54), so
        /// disabling and re-enabling replaces the current value with these.
        /// </summary>
        private readonly double? cameraLength = 110;
        private double? contrast = 24.99;
        private readonly double? brightness = 50;
        /// <summary>
        /// The first entry, "LM", is the fallback when no mode is set.
        /// </summary>
        private readonly List<string> availableModes = new List<string> 
        {
            "LM",
            "Microprobe",
            "Nanoprobe"
        };

        /// <summary>
        /// Parameters used for acquisition of tile set.
        /// </summary>
        private readonly StemAcquisitionParameters acqParams;

        /// <summary>
        /// Tile Layer Manager singleton.
        /// </summary>
        private readonly ITemTileLayerManager tileLayerManager;

        /// <summary>
        /// The service factory.
        /// </summary>
        private readonly IServiceFactory serviceFactory;

        /// <summary>
        /// Microscope manager.
        /// </summary>
        private readonly ITemMicroscopeManager microscopeManager;

        /// <summary>
        /// The system lock service.
        /// </summary>
        private readonly ISystemLockService systemLockService;

        /// <summary>
        /// Number of tiles expected to be acquired.
        /// </summary>
        private readonly int totalTiles;

        /// <summary>
        /// Number of tiles acquired so far.
        /// </summary>
        private readonly int nrTilesAcquired;

        /// <summary>
        /// Reference to job director.
        /// </summary>
        private readonly Base.Interfaces.IJobDirector jobDirector;

        /// <summary>
        /// Reference to the message service.
        /// </summary>
        private readonly IMessageService messageService;

        /// <summary>
        /// Command to be executed when the Acquire Tiles button has been pressed
        /// </summary>
        private RelayCommand acquireCommand;

        private bool acquireEnabled;
        private string acquireButtonToolTip;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TileSetEditStemViewModel"/> class.
        /// </summary>
        /// <param name="temMicroscopeManager">Reference to the TEMMicroscopeManager singleton.</param>
        /// <param name="tileLayerManager">Reference to the TileLayerManager singleton.</param>
        /// <param name="serviceFactory">Simple dependency injection factory</param>
        /// <param name="tileLayer">The associated tile layer</param>
        /// <param name="tileLayerLimits">The tile layer limits</param>
        /// <param name="pluginDescriptor">the plugin descriptor.</param>
        public TileSetEditStemViewModel(
            ITemMicroscopeManager temMicroscopeManager,
            ITemTileLayerManager tileLayerManager,
            IServiceFactory serviceFactory,
            ITileLayer tileLayer,
            ITileLayerLimits tileLayerLimits,
            IPluginDescriptor pluginDescriptor)
                : base(serviceFactory, temMicroscopeManager, tileLayerManager, tileLayer, tileLayerLimits)
        {
            this.serviceFactory = serviceFactory;
            this.tileLayerManager = tileLayerManager;
            microscopeManager = temMicroscopeManager;

            systemLockService = serviceFactory.GetService<ISystemLockService>();
            jobDirector = serviceFactory.GetService<Base.Interfaces.IJobDirector>();
            // These handlers are removed in OnDispose; keep both lists in step.
            this.jobDirector.CurrentJobChanged += jobDirector_CurrentJobChanged;
            this.jobDirector.QueuedJobsChanged += jobDirector_QueuedJobsChanged;
            this.jobDirector.StateChanged += jobDirector_StateChanged;

            messageService = serviceFactory.GetService<IMessageService>();

            // -1 means no progress. TileAcquisitionProgressInfo stays empty while the count is
            // negative.
            totalTiles = -1;
            nrTilesAcquired = -1;

            // Defaults for a new tile set. Defocus and StageZ are held in meters here, while their
            // properties expose micrometres.
            this.acqParams = new StemAcquisitionParameters
            {
                ModeName = "LM",
                FieldOfView = 50,
                Resolution = new ScanResolution(4096, 4096),
                DwellTime = 5.0,
                DetectorName = "BF",
                FrameTime = 3.0,
                SpotSize = 6,
                CameraLength = 52,
                Contrast = 24.97,
                Brightness = 54,
                Focus = 0.0,
                Defocus = 0.0,
                StageZ = 0.0,
            };

            // InitCommands must run before UpdateState, which sets the can-execute state of
            // acquireCommand.
            InitCommands();
            UpdateState();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets a command that can be bound to control's command property.
        /// </summary>
        public ICommand AcquireCommand
        {
            get
            {
                return this.acquireCommand;
            }
        }

        /// <summary>
        /// Gets the tile acquisition progress info.
        /// </summary>
        public string TileAcquisitionProgressInfo
        {
            get
            {
                string s = "";
                if (nrTilesAcquired >= 0)
                {
                    s = string.Format("{0} of {1} tiles acquired;", nrTilesAcquired, totalTiles);
                }
                return s;
            }
        }

        /// <summary>
        /// Gets the tile acquisition disk space needed info.
        /// </summary>
        public string TileAcquisitionDiskSpaceNeededInfo
        {
            get
            {
                var s = "";
                var job = this.FindJob();
                if (job != null)
                {
                    long diskSpaceNeeded = job.DataSpaceNeeded;
                    // Bytes become MB by integer division, so fractions are dropped: 5,000,000
                    // bytes shows as "4 MB".
                    diskSpaceNeeded /= (1024 * 1024);
                    s = string.Format("{0} MB", diskSpaceNeeded);
                }
                return s;
            }
        }

        /// <summary>
        /// Gets the total area that will be acquired by this layer
        /// </summary>
        public SizeLength TotalArea
        {
            get
            {
                // Row heights are stacked with the overlap removed between neighbours. The overlap
                // multiplies the tile height, so it acts as a fraction: 3 rows of 10 µm with
                // overlap 0.1 give 30 − 0.1 × 2 × 10 = 28 µm. The width comes from TotalHfw.
                Length height = this.CurrentTileLayer.TileVfw.ToRendarioType() * this.Rows;
                height -= this.CurrentTileLayer.VerticalOverlap * (this.Rows - 1) * this.CurrentTileLayer.TileVfw.ToRendarioType();
                return new SizeLength(this.TotalHfw, height);
            }
        }

        /// <summary>
        /// Gets the list of detectors that can be used to acquire stem image
        /// </summary>
        public IEnumerable<string> AvailableDetectors
        {
            get
            {
                return this.availableDetectors;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected detector.
        /// </summary>
        public string SelectedDetector
        {
            get
            {
                return acqParams.DetectorName;
            }

            set
            {
                acqParams.DetectorName = value;
                this.OnPropertyChanged("SelectedDetector");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether CameraLength is enabled.
        /// </summary>
        public bool CameraLengthEnabled
        {
            get
            {
                // Enabled simply means the parameter is non-null; there is no separate flag.
                return CameraLength.HasValue;
            }

            set
            {
                // Enabling restores the fixed default, not the value held before disabling.
                if (value)
                {
                    acqParams.CameraLength = cameraLength;
                }
                else
                {
                    acqParams.CameraLength = null;
                }

                this.OnPropertyChanged("CameraLengthEnabled");
                this.OnPropertyChanged("CameraLength");
            }
        }

        /// <summary>
        /// Gets or sets the CameraLength.
        /// </summary>
        public double? CameraLength
        {
            get
            {
                return acqParams.CameraLength;
            }

            set
            {
                acqParams.CameraLength = value;
                this.OnPropertyChanged("CameraLength");
            }
        }

        /// <summary>
        /// Gets or sets the dwell time
        /// </summary>
        public double DwellTime
        {
            get
            {
                return acqParams.DwellTime;
            }

            set
            {
                acqParams.DwellTime = value;
                this.OnPropertyChanged("DwellTime");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Contrast is enabled.
        /// </summary>
        public bool ContrastEnabled
        {
            get
            {
                return Contrast.HasValue;
            }

            set
            {
                if (value)
                {
                    acqParams.Contrast = contrast;
                }
                else
                {
                    acqParams.Contrast = null;
                }

                this.OnPropertyChanged("ContrastEnabled");
                this.OnPropertyChanged("Contrast");
            }
        }

        /// <summary>
        /// Gets or sets the Contrast.
        /// </summary>
        public double? Contrast
        {
            get
            {
                return acqParams.Contrast;
            }

            set
            {
                acqParams.Contrast = value;
                this.OnPropertyChanged("Contrast");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Brightness is enabled.
        /// </summary>
        public bool BrightnessEnabled
        {
            get
            {
                return Brightness.HasValue;
            }

            set
            {
                if (value)
                {
                    acqParams.Brightness = brightness;
                }
                else
                {
                    acqParams.Brightness = null;
                }

                this.OnPropertyChanged("BrightnessEnabled");
                this.OnPropertyChanged("Brightness");
            }
        }

        /// <summary>
        /// Gets or sets the Brightness.
        /// </summary>
        public double? Brightness
        {
            get
            {
                return acqParams.Brightness;
            }

            set
            {
                acqParams.Brightness = value;
                this.OnPropertyChanged("Brightness");
            }
        }

        /// <summary>
        /// Gets or sets the field of view of each stem tile
        /// </summary>
        public double FieldOfView
        {
            get
            {
                return acqParams.FieldOfView;
            }

            set
            {
                acqParams.FieldOfView = value;
                this.OnPropertyChanged("FieldOfView");
            }
        }

        /// <summary>
        /// Gets the list of stem modes that can be used for the acquisition
        /// </summary>
        public IEnumerable<string> AvailableModes
        {
            get
            {
                return this.availableModes;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected mode.
        /// </summary>
        public string SelectedMode
        {
            get
            {
                var name = acqParams.ModeName;
                if (string.IsNullOrEmpty(name))
                {
                    // The getter fills an empty mode with the first available one and writes it
                    // back without raising PropertyChanged.
                    name = availableModes.ElementAt(0);
                    acqParams.ModeName = name;
                }

                return name;
            }

            set
            {
                acqParams.ModeName = value;
                this.OnPropertyChanged("SelectedMode");
            }
        }

        /// <summary>
        /// Gets or sets the frame time in seconds
        /// </summary>
        public double FrameTime
        {
            get
            {
                return acqParams.FrameTime;
            }

            set
            {
                // Raises no change notification, unlike the other setters.
                acqParams.FrameTime = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether SpotSize is enabled.
        /// </summary>
        public bool SpotSizeEnabled
        {
            get
            {
                return SelectedSpotSize.HasValue;
            }

            set
            {
                if (value)
                {
                    // Enabling copies the microscope's spot size at that moment.
                    acqParams.SpotSize = microscopeManager.SpotSize;
                }
                else
                {
                    acqParams.SpotSize = null;
                }

                this.OnPropertyChanged("SpotSizeEnabled");
                this.OnPropertyChanged("SelectedSpotSize");
            }
        }

        /// <summary>
        /// Gets or sets the SelectedSpotSize.
        /// </summary>
        public uint? SelectedSpotSize
        {
            get
            {
                return acqParams.SpotSize;
            }

            set
            {
                acqParams.SpotSize = value;
                this.OnPropertyChanged("SelectedSpotSize");
            }
        }

        /// <summary>
        /// Gets the AvailableSpotSizes.
        /// </summary>
        public IEnumerable<uint> AvailableSpotSizes
        {
            get
            {
                return microscopeManager.AvailableSpotSizes;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Defocus is enabled.
        /// </summary>
        public bool DefocusEnabled
        {
            get
            {
                return Defocus.HasValue;
            }

            set
            {
                if (value)
                {
                    // Enabling captures the current focus and defocus from the microscope, and
                    // disabling clears both. Only Defocus decides the enabled state.
                    acqParams.Focus = microscopeManager.Focus;
                    acqParams.Defocus = microscopeManager.Defocus;
                }
                else
                {
                    acqParams.Defocus = null;
                    acqParams.Focus = null;
                }

                this.OnPropertyChanged("DefocusEnabled");
                this.OnPropertyChanged("Defocus");
            }
        }

        /// <summary>
        /// Gets or sets the Defocus.
        /// </summary>
        public double? Defocus
        {
            get
            {
                if (acqParams.Defocus.HasValue)
                {
                    // Stored in meters, shown in micrometres: 2e-6 m reads as 2.
                    return Base.Types.Length.FromMeters(acqParams.Defocus.Value).Micrometers;
                }
                return null;
            }

            set
            {
                // A null value leaves the stored defocus unchanged; clearing goes through
                // DefocusEnabled.
                if (value.HasValue)
                {
                    acqParams.Defocus = Base.Types.Length.FromMicrometers(value.Value).Meters;
                }

                this.OnPropertyChanged("Defocus");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether StageZ is enabled.
        /// </summary>
        public bool StageZEnabled
        {
            get
            {
                return StageZ.HasValue;
            }

            set
            {
                if (value)
                {
                    // Enabling captures the microscope's stage Z at that moment.
                    acqParams.StageZ = microscopeManager.StageZ;
                }
                else
                {
                    acqParams.StageZ = null;
                }

                this.OnPropertyChanged("StageZEnabled");
                this.OnPropertyChanged("StageZ");
            }
        }

        /// <summary>
        /// Gets or sets the StageZ.
        /// </summary>
        public double? StageZ
        {
            get
            {
                if (acqParams.StageZ.HasValue)
                {
                    return Base.Types.Length.FromMeters(acqParams.StageZ.Value).Micrometers;
                }
                return null;
            }

            set
            {
                // As with Defocus, null leaves the stored value in place. Other values are
                // converted from micrometres to meters.
                if (value.HasValue)
                {
                    acqParams.StageZ = Base.Types.Length.FromMicrometers(value.Value).Meters;
                }

                this.OnPropertyChanged("StageZ");
            }
        }

        /// <summary>
        /// Gets the pixel space covered by a stem tile
        /// </summary>
        public Length TilePixelSize
        {
            get
            {
                ScanResolution res = this.acqParams.Resolution;
                // Field width per pixel column: 40 µm over 4096 pixels is about 9.77 nm.
                return this.TileHfw / res.Width;
            }
        }

        /// <summary>
        /// Gets a value indicating whether AcquireEnabled is enabled.
        /// </summary>
        public bool AcquireEnabled
        {
            get
            {
                return this.acquireEnabled;
            }

            private set
            {
                // Notifies on every set, even when the value is unchanged.
                this.acquireEnabled = value;
                this.OnPropertyChanged("AcquireEnabled");
            }
        }
        /// <summary>
        /// Gets or sets the AcquireButtonToolTip.
        /// </summary>
        public string AcquireButtonToolTip
        {
            get
            {
                return this.acquireButtonToolTip;
            }

            set
            {
                if (this.acquireButtonToolTip != value)
                {
                    this.acquireButtonToolTip = value;
                    this.OnPropertyChanged("AcquireButtonToolTip");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current Resolution.
        /// </summary>
        public ScanResolutionDisplay Resolution
        {
            get
            {
                return new ScanResolutionDisplay(acqParams.Resolution);
            }

            set
            {
                // Also pushes the pixel dimensions onto the tile layer. TilePixelSize is notified
                // because it divides by the width.
                acqParams.Resolution = value.Resolution;
                this.CurrentTileLayer.TilePixelWidth = value.Resolution.Width;
                this.CurrentTileLayer.TilePixelHeight = value.Resolution.Height;

                this.OnPropertyChanged("Resolution");
                this.OnPropertyChanged("TilePixelSize");
            }
        }

        /// <summary>
        /// Gets the AvailableResolutions.
        /// </summary>
        public IEnumerable<ScanResolutionDisplay> AvailableResolutions
        {
            get
            {
                // Built anew on every read, so each call returns new display objects.
                var resolutions = new List<ScanResolution>
                {
                    new ScanResolution(1024, 1024),
                    new ScanResolution(4096, 4096)
                };

                return resolutions.Select(r => new ScanResolutionDisplay(r));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Acquire tiles
        /// </summary>
        public void AcquireTiles()
        {
            // Reuses the job already queued for this layer, so a repeated acquire updates that job
            // instead of adding another. Its name and disk space are refreshed either way.
            TemTileSetAcquistionJob job = this.FindJob() ?? new TemTileSetAcquistionJob();
            job.TileLayerGuid = CurrentTileLayer.Guid;
            job.DisplayName = string.Format("Acquire {0}", CurrentTileLayer.DisplayName);
            job.DataSpaceNeeded = DiskSpaceNeeded.SpaceNeeded;

            /* Here we handle the different options of clearing the queue and adding the job */
            bool aboutToStartJob = jobDirector.QueuedJobs.Count == 0;
            // With an empty queue, the job is queued and started below. With a non-empty queue, it
            // starts only if the user chooses to clear the queue.
            if (jobDirector.QueuedJobs.Count != 0)
            {
                // With a stopped director and queued jobs, Yes clears the queue and starts this
                // job, No only queues it, and Cancel does nothing.
                if (jobDirector.State == JobState.Stopped)
                {
                    /* If we have queued jobs and the job director is stopped then 
                     * we give the choice to clear the queue otherwise */
                    var result = messageService.ShowMessage(
                        "There are currently jobs in the queue, would you like to clear the queue and begin acquiring?\n" +
                            "\tSelect \"No\" to simply queue the job.\n\tSelect \"Cancel\" to take no action.",
                        "Acquire Tiles",
                        ShowMessageButtons.YesNoCancel,
                        ShowMessageImage.Warning);

                    if (result == ShowMessageResult.Yes)
                    {
                        jobDirector.ClearQueue();
                        // If the job is refused, the method ends without starting anything.
                        if (!jobDirector.QueueJob(job))
                        {
                            return;
                        }

                        aboutToStartJob = true;
                    }
                    else if (result == ShowMessageResult.No)
                    {
                        // Queued only once; an existing job for this layer was already updated in
                        // place.
                        if (FindJob() == null)
                        {
                            if (!jobDirector.QueueJob(job))
                            {
                                return;
                            }
                        }
                    }
                    else if (result == ShowMessageResult.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    // if job has not yet been queued, ask whether to queue it
                    if (FindJob() == null)
                    {
                        // While jobs run, the user may only add the job to the queue; nothing is
                        // started here.
                        var result = messageService.ShowMessage(
                            "There are currently jobs running, would you like to add this acquisition to the queue?",
                            "Acquire Tiles",
                            ShowMessageButtons.YesNo,
                            ShowMessageImage.Warning);

                        if (result == ShowMessageResult.Yes && !jobDirector.QueueJob(job))
                        {
                            return;
                        }
                    }
                }
            }

            if (aboutToStartJob)
            {
                if (FindJob() == null)
                {
                    if (!jobDirector.QueueJob(job))
                    {
                        return;
                    }
                }

                // The button is disabled only when the director actually starts.
                if (jobDirector.TryStart())
                {
                    this.OnPropertyChanged("TileAcquisitionDiskSpaceNeededInfo");
                    this.AcquireEnabled = false;
                }
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Called when [current tile layer property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected override void OnCurrentTileLayerPropertyChanged(string propertyName)
        {
            base.OnCurrentTileLayerPropertyChanged(propertyName);

            // TotalArea depends on the layer's rows, overlap and tile size, so it is refreshed on
            // any layer change.
            this.OnPropertyChanged("TotalArea");
            this.OnPropertyChanged("ExposureTime");
        }

        protected override void OnDispose(bool disposing)
        {
            // Removed regardless of the disposing flag, pairing the subscriptions made in the
            // constructor.
            this.jobDirector.CurrentJobChanged -= jobDirector_CurrentJobChanged;
            this.jobDirector.QueuedJobsChanged -= jobDirector_QueuedJobsChanged;
            this.jobDirector.StateChanged -= jobDirector_StateChanged;
            base.OnDispose(disposing);
        }

        #endregion

        #region Private methods

        private void jobDirector_StateChanged(object sender, System.EventArgs e)
        {
            Debounce();
        }

        private void jobDirector_QueuedJobsChanged(object sender, System.EventArgs e)
        {
            Debounce();
        }

        private void jobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            Debounce();
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            bool layerCommandsAllowed;
            if (this.CurrentTileLayer != null)
            {
                var reason = string.Empty;

                // Acquisition also needs a connected microscope, no system lock and no acquisition
                // job already running, beyond the layer manager's own check.
                bool connectedButNotJobRunning = microscopeManager.IsConnected
                    && !systemLockService.IsLocked
                    && !TemBackgroundTask.IsAcquistionJobRunning(this.jobDirector);

                this.AcquireEnabled = tileLayerManager.CanBeAcquired(this.CurrentTileLayer, out reason) && connectedButNotJobRunning;
                this.AcquireButtonToolTip = string.Empty;
                // The tooltip carries the layer manager's reason only while acquisition is
                // disabled.
                if (!this.AcquireEnabled)
                {
                    this.AcquireButtonToolTip = reason;
                }

                var layerLockService = this.serviceFactory.GetService<ILayerLockService>();
                // The command follows the layer lock, separately from AcquireEnabled, so the two
                // can differ.
                layerCommandsAllowed = !layerLockService[this.CurrentTileLayer.Guid].IsLocked;
            }
            else
            {
                this.AcquireEnabled = false;
                this.AcquireButtonToolTip = string.Empty;
                // Without a layer, acquisition and the command are both disabled.
                layerCommandsAllowed = false;
            }

            this.UpdateCommandStates(layerCommandsAllowed);
        }

        /// <summary>
        /// Created the relay commands.
        /// </summary>
        private void InitCommands()
        {
            this.acquireCommand = new RelayCommand(commandParams => this.AcquireTiles());
        }

        /// <summary>
        /// Gets the detector name from the tileset acquisition parameters
        /// </summary>
        private string GetDetectorFromTileset()
        {
            string name = string.Empty;
            if (this.acqParams != null)
            {
                name = acqParams.DetectorName;
                if (string.IsNullOrEmpty(name))
                {
                    // Same fallback as SelectedMode: the first detector is written back into the
                    // parameters.
                    name = AvailableDetectors.ElementAt(0);
                    acqParams.DetectorName = name;
                }
            }


            return name;
        }

        /// <summary>
        /// Changes the enable state of the commands on this view model
        /// </summary>
        /// <param name="layerCommandsAllowed">true to enable the commands</param>
        private void UpdateCommandStates(bool layerCommandsAllowed)
        {
            this.acquireCommand.SetCanExecute(layerCommandsAllowed);
        }

        /// <summary>
        /// returns TemTileSetAcquistionJob referring to this tile layer.
        /// </summary>
        private TemTileSetAcquistionJob FindJob()
        {
            // Matches on the layer guid, and the first match is used.
            return jobDirector.QueuedJobs.OfType<TemTileSetAcquistionJob>().FirstOrDefault(
                j => j.TileLayerGuid == CurrentTileLayer.Guid);
        }
        #endregion
    }
}
