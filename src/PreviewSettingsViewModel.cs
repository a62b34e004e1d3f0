namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    #region Using Directives

    using Rendario.Applications.Perseus.Common.ViewModels;
    using Rendario.Applications.Perseus.Plugin.Interfaces;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;

    #endregion

    /// <summary>
    /// The view model that represents the tem preview settings.
    /// </summary>
    public class PreviewSettingsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The service factory.
        /// </summary>
        private IServiceFactory serviceFactory;

        /// <summary>
        /// The plugin descriptor.
        /// </summary>
        private IPluginDescriptor pluginDescriptor;

        /// <summary>
        /// Microscope application settings.
        /// </summary>
        private readonly TemAppSettings temAppSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewSettingsViewModel"/> class.
        /// </summary>
        /// <param name="temMicroscopeManager">Reference to the TEMMicroscopeManager singleton.</param>
        /// <param name="serviceFactory">Simple dependency injection factory</param>
        /// <param name="temAppSettings">Reference to the TEM application settings</param>
        /// <param name="pluginDescriptor">The plugin descriptor.</param>
        public PreviewSettingsViewModel(
            ITemMicroscopeManager temMicroscopeManager,
            IServiceFactory serviceFactory,
            TemAppSettings temAppSettings,
            IPluginDescriptor pluginDescriptor)
        {
            this.serviceFactory = serviceFactory;
            this.pluginDescriptor = pluginDescriptor;
            // The properties below have no fields of their own and read and write through these
            // settings, so temAppSettings must not be null.
            this.temAppSettings = temAppSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the exposure time.
        /// </summary>
        public double ExposureTime
        {
            get
            {
                return this.temAppSettings.PreviewAcquisitionParameters.ExposureTime;
            }

            set
            {
                // The value is written straight into the shared preview parameters, so every
                // holder of the same settings instance sees the change at once.
                this.temAppSettings.PreviewAcquisitionParameters.ExposureTime = value;
                // The event is raised on every set, even when the value is unchanged, and the name
                // string must match the property name for bindings to refresh.
                this.OnPropertyChanged("ExposureTime");
            }
        }

        /// <summary>
        /// Gets the available scan resolutions.
        /// </summary>
        public System.Collections.Generic.IList<Perseus.Base.Types.ScanResolution> AvailableScanResolutions
        {
            get
            {
                // This reads a static member of TemAppSettings, not the injected instance, so the
                // list is the same for every view model.
                return TemAppSettings.AvailableScanResolutionsForPreview;
            }
        }

        /// <summary>
        /// Gets or sets the selected scan resolution.
        /// </summary>
        public Perseus.Base.Types.ScanResolution SelectedScanResolution
        {
            get
            {
                return this.temAppSettings.PreviewAcquisitionParameters.Resolution;
            }

            set
            {
                this.temAppSettings.PreviewAcquisitionParameters.Resolution = value;
                // As with ExposureTime, the name string must match the property name exactly.
                this.OnPropertyChanged("SelectedScanResolution");
            }
        }

        #endregion
    }
}
