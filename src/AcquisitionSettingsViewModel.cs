using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.ObjectModel;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <summary>
    /// ViewModel for the Snapshot Settings view.
    /// </summary>
    public class AcquisitionSettingsViewModel : ViewModelBase, ISettings
    {
        private readonly TemAppSettings temAppSettings;
        private readonly IMicroscope microscope;
        private readonly IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel;
        private AutoFunctionTemplateSettings selectedAutoEucentricTemplateTem;
        private AutoFunctionTemplateSettings selectedAutoFocusTemplateTem;
        private AutoFunctionTemplateSettings selectedAutoEucentricTemplateEftem;
        private AutoFunctionTemplateSettings selectedAutoFocusTemplateEftem;
        private AutoFunctionTemplateSettings selectedAutoEucentricTemplateStem;
        private AutoFunctionTemplateSettings selectedAutoFocusTemplateStem;
        private bool isDirty;
        private Dwell exposureTime;
        private Dwell exposureTimeEftem;
        private string selectedStemDetector;
        private Dwell dwellTime;
        private ScanResolutionDisplay selectedScanResolutionStem;
        /// <summary>
        /// Validity flags start true, so IsValid holds until a getter or setter below reports a
        /// missing or null value. IsSTEMValid is shared by DwellTime and
        /// SelectedScanResolutionStem, so either one can set or clear it for both.
        /// </summary>
        private bool isTEMValid = true;
        private bool isEFTEMValid = true;
        private bool isSTEMValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionSettingsViewModel"/> class.
        /// </summary>
        /// <param name="temAppSettings">The application settings.</param>
        /// <param name="microscope">The microscope.</param>
        /// <param name="autoFunctionsDefaultTemplatesModel">The auto functions default templates model.</param>
        public AcquisitionSettingsViewModel(TemAppSettings temAppSettings, IMicroscope microscope,
            IAutoFunctionsDefaultTemplatesModel autoFunctionsDefaultTemplatesModel)
        {
            this.temAppSettings = temAppSettings;
            this.microscope = microscope;
            this.autoFunctionsDefaultTemplatesModel = autoFunctionsDefaultTemplatesModel;

            // The lists are created once and are only cleared and refilled in place, because the
            // properties are get-only. They stay empty until ImportSettings runs or the model
            // raises AvailableAutoFunctionTemplatesChanged.
            TemTemplates = new ObservableCollection<AutoFunctionTemplateSettings>();
            EftemTemplates = new ObservableCollection<AutoFunctionTemplateSettings>();
            StemTemplates = new ObservableCollection<AutoFunctionTemplateSettings>();

            // Every template change in the model rebuilds the lists and restores the selections.
            // That goes through the Selected* setters, so it also marks the view model dirty.
            this.autoFunctionsDefaultTemplatesModel.AvailableAutoFunctionTemplatesChanged +=
                OnAvailableAutoFunctionTemplatesChanged;

            // The detector fix-up writes straight into temAppSettings during construction, without
            // Apply or IsDirty. It only runs when STEM is supported.
            if (microscope.IsModeSupported(InstrumentMode.STEM))
            {
                EnsureDefaultStemDetectorIsSet(temAppSettings, microscope);
            }
        }

        /// <summary>
        /// Replaces a stored default detector that the microscope no longer lists with the first
        /// listed name. With no detectors listed, the default becomes null. Nothing changes when
        /// AcquisitionStem is null.
        /// </summary>
        private void EnsureDefaultStemDetectorIsSet(TemAppSettings temAppSettings, IMicroscope microscope)
        {
            if (microscope.AcquisitionStem != null &&
                !microscope.AcquisitionStem.CurrentAvailableStemDetectorNames.Contains(
                    temAppSettings.SnapshotStemAcquisitionParameters.DefaultStemDetectorName))
            {
                // Default Stem Detector not available => check if we have some available
                temAppSettings.SnapshotStemAcquisitionParameters.DefaultStemDetectorName =
                    microscope.AcquisitionStem.CurrentAvailableStemDetectorNames.FirstOrDefault();
            }
        }

        private void OnAvailableAutoFunctionTemplatesChanged(object s, System.EventArgs e)
        {
            UpdateAutoFunctionTemplates();
        }

        /// <summary>
        /// Rebuilds the three template lists with a placeholder first, then restores each selection
        /// from the model. A null selection in the model maps to the placeholder of that mode, and
        /// FilterOutNoneTemplate maps it back to null on save.
        /// </summary>
        private void UpdateAutoFunctionTemplates()
        {
            // Placeholders are marked by Guid.Empty. New ones are made on each rebuild. The same
            // instance is both listed and used as the fallback, so a fallback selection is always
            // an item of the list.
            AutoFunctionTemplateSettings noneTemplateTem = new AutoFunctionTemplateSettings(
                "None (TEM)",
                Guid.Empty,
                InstrumentMode.TEM,
                null);
            AutoFunctionTemplateSettings noneTemplateEftem = new AutoFunctionTemplateSettings(
                "None (EFTEM)",
                Guid.Empty,
                InstrumentMode.EFTEM,
                null);
            AutoFunctionTemplateSettings noneTemplateStem = new AutoFunctionTemplateSettings(
                "None (STEM)",
                Guid.Empty,
                InstrumentMode.STEM,
                null);

            TemTemplates.Clear();
            EftemTemplates.Clear();
            StemTemplates.Clear();


            foreach (
                AutoFunctionTemplateSettings template in
                autoFunctionsDefaultTemplatesModel.TemTemplates.Prepend(noneTemplateTem))
            {
                TemTemplates.Add(template);
            }

            foreach (AutoFunctionTemplateSettings template in
                     autoFunctionsDefaultTemplatesModel.EftemTemplates.Prepend(noneTemplateEftem))
            {
                EftemTemplates.Add(template);
            }

            foreach (AutoFunctionTemplateSettings template in
                     autoFunctionsDefaultTemplatesModel.StemTemplates.Prepend(noneTemplateStem))
            {
                StemTemplates.Add(template);
            }

            // Each assignment goes through a setter that sets IsDirty to true. A caller that needs
            // a clean state must reset IsDirty afterwards, as ImportSettings does.
            SelectedAutoFocusTemplateTem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesTem.AutoFocusTemplateSettings,
                    noneTemplateTem);
            SelectedAutoEucentricTemplateTem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesTem.AutoEucentricTemplateSettings,
                    noneTemplateTem);

            SelectedAutoFocusTemplateEftem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesEftem.AutoFocusTemplateSettings,
                    noneTemplateEftem);
            SelectedAutoEucentricTemplateEftem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesEftem.AutoEucentricTemplateSettings,
                    noneTemplateEftem);

            SelectedAutoFocusTemplateStem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoFocusTemplateSettings,
                    noneTemplateStem);
            SelectedAutoEucentricTemplateStem =
                AssignTemplateWithFallback(autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoEucentricTemplateSettings,
                    noneTemplateStem);
        }

        /// <summary>
        /// Get the tab which should be selected in the UI when the Settings window is opened for this ViewModel
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                // The indices follow the tab order of the view: EFTEM 0, STEM 1, TEM 2. Unknown
                // and any other mode open the TEM tab.
                switch (microscope.InstrumentMode)
                {
                    case InstrumentMode.EFTEM:
                        return 0;
                    case InstrumentMode.STEM:
                        return 1;
                    case InstrumentMode.TEM:
                        return 2;
                    case InstrumentMode.Unknown:
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether all user inputs are valid.
        /// </summary>
        [SettingsValidationRule(SettingsValidationMessage =
            nameof(Resources.SnapshotSettingsViewModel_InputCorrrectionMessage))]
        public bool IsValid => IsTEMValid && IsEFTEMValid && IsSTEMValid;

        /// <summary>
        /// Applies the changes to the settings
        /// </summary>
        /// <returns></returns>
        public ApplySettingsResult Apply()
        {
            // Dwell values are stored as plain seconds and rebuilt into Dwell objects by
            // ImportSettings. Each getter read here throws InvalidOperationException when its
            // stored setting has no value, which stops Apply at that line.
            temAppSettings.SnapshotStemAcquisitionParameters.DwellTime =
                DwellTime.GetValue(TimeUnit.Seconds);
            temAppSettings.SnapshotAcquisitionParameters.ExposureTime =
                ExposureTime.GetValue(TimeUnit.Seconds);
            temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime =
                ExposureTimeEftem.GetValue(TimeUnit.Seconds);
            temAppSettings.SnapshotStemAcquisitionParameters.Resolution = SelectedScanResolutionStem.Resolution;
            temAppSettings.SnapshotStemAcquisitionParameters.DefaultStemDetectorName = SelectedStemDetector;

            // The settings receive new instances built from the edited objects, not the same
            // references. The subscriptions made in ImportSettings therefore stay on the view
            // model's objects only.
            temAppSettings.DefaultAutoEucentricParametersTem = new AutoEucentricParameters(AutoEucentricParametersTem);
            temAppSettings.DefaultAutoEucentricParametersEftem = new AutoEucentricParameters(AutoEucentricParametersEftem);
            temAppSettings.DefaultAutoEucentricParametersStem = new AutoEucentricParameters(AutoEucentricParametersStem);
            temAppSettings.DefaultAutoFocusParametersTem = new AutoFocusParameters(AutoFocusParametersTem);
            temAppSettings.DefaultAutoFocusParametersEftem = new AutoFocusParameters(AutoFocusParametersEftem);
            temAppSettings.DefaultAutoFocusParametersStem = new AutoFocusParametersStem(AutoFocusParametersStem);
            IsDirty = false;

            SaveChanges();

            // Success is returned on every path that returns; failures surface only as exceptions.
            return ApplySettingsResult.Success;
        }

        /// <summary>
        /// Writes the six selections back to the model and persists them. Placeholders become null,
        /// so this method never stores a Guid.Empty template in the model.
        /// </summary>
        private void SaveChanges()
        {
            autoFunctionsDefaultTemplatesModel.SelectedTemplatesTem.AutoFocusTemplateSettings =
                FilterOutNoneTemplate(SelectedAutoFocusTemplateTem);
            autoFunctionsDefaultTemplatesModel.SelectedTemplatesTem.AutoEucentricTemplateSettings =
                FilterOutNoneTemplate(SelectedAutoEucentricTemplateTem);

            autoFunctionsDefaultTemplatesModel.SelectedTemplatesEftem.AutoFocusTemplateSettings =
                FilterOutNoneTemplate(SelectedAutoFocusTemplateEftem);
            autoFunctionsDefaultTemplatesModel.SelectedTemplatesEftem.AutoEucentricTemplateSettings =
                FilterOutNoneTemplate(selectedAutoEucentricTemplateEftem);

            autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoFocusTemplateSettings =
                FilterOutNoneTemplate(SelectedAutoFocusTemplateStem);
            autoFunctionsDefaultTemplatesModel.SelectedTemplatesStem.AutoEucentricTemplateSettings =
                FilterOutNoneTemplate(selectedAutoEucentricTemplateStem);

            autoFunctionsDefaultTemplatesModel.Save();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this viewModel is AcquisitionSettingsViewModelDirty or not
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return isDirty;
            }
            private set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                }

                // Force OnAreSettingsChanged was invoked even when (isDirty == value) since IsValid may have changed
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        /// Fires when the settings changed
        /// </summary>
        public event System.EventHandler AreSettingsChanged;

        private void OnAreSettingsChanged()
        {
            AreSettingsChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Import the settings from the TEM aplication settings.
        /// </summary>
        public void ImportSettings()
        {
            // GetValueOrDefault turns a missing stored value into 0 seconds (or the default
            // resolution). The matching getter still throws, because it checks the stored setting
            // and not this field.
            dwellTime = new Dwell(
                temAppSettings.SnapshotStemAcquisitionParameters.DwellTime.GetValueOrDefault(), TimeUnit.Seconds);
            exposureTime = new Dwell(
                temAppSettings.SnapshotAcquisitionParameters.ExposureTime.GetValueOrDefault(), TimeUnit.Seconds);
            exposureTimeEftem = new Dwell(
                temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime.GetValueOrDefault(), TimeUnit.Seconds);
            selectedStemDetector = temAppSettings.SnapshotStemAcquisitionParameters.DefaultStemDetectorName;
            selectedScanResolutionStem = new ScanResolutionDisplay(
                temAppSettings.SnapshotStemAcquisitionParameters.Resolution.GetValueOrDefault());

            // Edits made in the dialog go to these new instances, not to the objects held by
            // temAppSettings, until Apply hands them back.
            AutoEucentricParametersTem = new AutoEucentricParameters(
                temAppSettings.DefaultAutoEucentricParametersTem);
            AutoEucentricParametersEftem = new AutoEucentricParameters(
                temAppSettings.DefaultAutoEucentricParametersEftem);
            AutoEucentricParametersStem = new AutoEucentricParameters(
                temAppSettings.DefaultAutoEucentricParametersStem);
            AutoFocusParametersTem = new AutoFocusParameters(
                temAppSettings.DefaultAutoFocusParametersTem);
            AutoFocusParametersEftem = new AutoFocusParameters(
                temAppSettings.DefaultAutoFocusParametersEftem);
            AutoFocusParametersStem = new AutoFocusParametersStem(
                temAppSettings.DefaultAutoFocusParametersStem);
            // The flags are written through their fields, so no AreSettingsChanged fires for each
            // one. They are reset before the notifications below because re-reading DwellTime,
            // ExposureTime or the resolution sets them false again when the stored value is
            // missing.
            isSTEMValid = true;
            isTEMValid = true;
            isEFTEMValid = true;

            // The fields above bypass the setters, and the parameter properties raise nothing
            // themselves, so every bound property is announced here.
            OnPropertyChanged(nameof(DwellTime)); // For DataBinding Error
            OnPropertyChanged(nameof(ExposureTime));
            OnPropertyChanged(nameof(ExposureTimeEftem));
            OnPropertyChanged(nameof(SelectedStemDetector));
            OnPropertyChanged(nameof(SelectedScanResolutionStem));
            OnPropertyChanged(nameof(AutoEucentricParametersTem));
            OnPropertyChanged(nameof(AutoEucentricParametersEftem));
            OnPropertyChanged(nameof(AutoEucentricParametersStem));
            OnPropertyChanged(nameof(AutoFocusParametersTem));
            OnPropertyChanged(nameof(AutoFocusParametersEftem));
            OnPropertyChanged(nameof(AutoFocusParametersStem));
            OnPropertyChanged(nameof(IsSTEMValid));
            OnPropertyChanged(nameof(IsTEMValid));
            OnPropertyChanged(nameof(IsEFTEMValid));

            // Rebuilding the lists marks the view model dirty through the selection setters. It
            // must therefore run before IsDirty is reset on the next line.
            UpdateAutoFunctionTemplates();
            IsDirty = false; // set isDirty to false when opening the settings window
            // Subscribed after the reset, so only later edits to these instances set IsDirty.
            SubscribeDefaultAutoFunctionPropertyChanged();
        }

        private void SubscribeDefaultAutoFunctionPropertyChanged()
        {
            AutoEucentricParametersTem.PropertyChanged += OnDefaultValueChanged;
            AutoEucentricParametersEftem.PropertyChanged += OnDefaultValueChanged;
            AutoEucentricParametersStem.PropertyChanged += OnDefaultValueChanged;
            AutoFocusParametersTem.PropertyChanged += OnDefaultValueChanged;
            AutoFocusParametersEftem.PropertyChanged += OnDefaultValueChanged;
            AutoFocusParametersStem.PropertyChanged += OnDefaultValueChanged;
        }

        /// <summary>
        /// Any property change on any of the six parameter objects marks the view model dirty; the
        /// property name is not checked.
        /// </summary>
        private void OnDefaultValueChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private static AutoFunctionTemplateSettings AssignTemplateWithFallback(
            AutoFunctionTemplateSettings originTemplate,
            AutoFunctionTemplateSettings fallbackValue)
        {
            return originTemplate != null ? originTemplate : fallbackValue;
        }

        /// <summary>
        /// originTemplate must not be null, because its Guid is read without a check. A template
        /// with Guid.Empty counts as the placeholder and becomes null.
        /// </summary>
        private static AutoFunctionTemplateSettings FilterOutNoneTemplate(
            AutoFunctionTemplateSettings originTemplate)
        {
            return originTemplate.Guid != Guid.Empty ? originTemplate : null;
        }

        #region TEM

        /// <summary>
        /// Gets the available AF templates.
        /// </summary>
        public ObservableCollection<AutoFunctionTemplateSettings> TemTemplates { get; }

        /// <summary>
        /// Get or set the currently selected auto eucentric template
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoEucentricTemplateTem
        {
            get => selectedAutoEucentricTemplateTem;
            set
            {
                // The selection setters mark dirty on every assignment, even with an unchanged
                // value or when called from UpdateAutoFunctionTemplates.
                selectedAutoEucentricTemplateTem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoEucentricTemplateTem));
            }
        }

        /// <summary>
        /// Gets or sets the selected AF template.
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoFocusTemplateTem
        {
            get => selectedAutoFocusTemplateTem;
            set
            {
                selectedAutoFocusTemplateTem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoFocusTemplateTem));
            }
        }

        /// <summary>
        /// Indicates whether TEM is supported or not.
        /// </summary>
        public bool IsTemSupported => microscope.IsModeSupported(InstrumentMode.TEM);

        /// <summary>
        /// Get or set the exposure time
        /// </summary>
        public Dwell ExposureTime
        {
            get
            {
                // The check is on the stored setting, not on exposureTime. While the stored
                // setting has no value, every read sets TEM invalid, fires AreSettingsChanged and
                // throws. This lasts until the stored setting gets a value.
                if (!temAppSettings.SnapshotAcquisitionParameters.ExposureTime.HasValue)
                {
                    IsTEMValid = false;
                    throw new InvalidOperationException(Resources
                        .SnapshotSettingsViewModel_ExposureTime_ExposureTimeRequired);
                }

                return exposureTime;
            }
            set
            {
                // A null input keeps the previous exposureTime, marks TEM invalid and clears
                // IsDirty before throwing ValidationException.
                if (value == null)
                {
                    IsTEMValid = false;
                    IsDirty = false;
                    throw new ValidationException(Resources.SnapshotSettingsViewModel_InputNotValid);
                }

                exposureTime = value;
                IsTEMValid = true;
                IsDirty = true;
                OnPropertyChanged(nameof(ExposureTime));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user value for the snapshot parameters are valid.
        /// </summary>
        public bool IsTEMValid
        {
            get
            {
                return isTEMValid;
            }
            set
            {
                if (isTEMValid != value)
                {
                    isTEMValid = value;

                    // Keep this property before invoking OnAreSettingsChanged not to invoke AreSettingsChanged twice
                    OnPropertyChanged(nameof(IsTEMValid));
                }

                // Force OnAreSettingsChanged was invoked even when (isDirty == value) since IsValid may have changed
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        /// Gets or sets the auto eucentric parameters TEM.
        /// </summary>
        public AutoEucentricParameters AutoEucentricParametersTem { get; set; }

        /// <summary>
        /// Gets or sets the auto focus parameters TEM.
        /// </summary>
        public AutoFocusParameters AutoFocusParametersTem { get; set; }

        #endregion

        #region EFTEM

        /// <summary>
        /// Gets the available AF EFTEM templates.
        /// </summary>
        public ObservableCollection<AutoFunctionTemplateSettings> EftemTemplates { get; }

        /// <summary>
        /// Get or set the currently selected auto eucentric template
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoEucentricTemplateEftem
        {
            get => selectedAutoEucentricTemplateEftem;
            set
            {
                selectedAutoEucentricTemplateEftem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoEucentricTemplateEftem));
            }
        }

        /// <summary>
        /// Gets or sets the selected AF template.
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoFocusTemplateEftem
        {
            get => selectedAutoFocusTemplateEftem;
            set
            {
                selectedAutoFocusTemplateEftem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoFocusTemplateEftem));
            }
        }

        /// <summary>
        /// Indicates whether EFTEM is supported or not.
        /// </summary>
        public bool IsEftemSupported => microscope.IsModeSupported(InstrumentMode.EFTEM);

        /// <summary>
        /// Get or set the exposure time
        /// </summary>
        public Dwell ExposureTimeEftem
        {
            get
            {
                // Same rules as ExposureTime, using the EFTEM stored setting and IsEFTEMValid.
                if (!temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime.HasValue)
                {
                    IsEFTEMValid = false;
                    throw new InvalidOperationException(Resources
                        .SnapshotSettingsViewModel_ExposureTime_ExposureTimeRequired);
                }

                return exposureTimeEftem;
            }
            set
            {
                // A null input keeps the previous value, marks EFTEM invalid and clears IsDirty
                // before throwing.
                if (value == null)
                {
                    IsEFTEMValid = false;
                    IsDirty = false;
                    throw new ValidationException(Resources.SnapshotSettingsViewModel_InputNotValid);
                }

                exposureTimeEftem = value;
                IsEFTEMValid = true;
                IsDirty = true;
                OnPropertyChanged(nameof(ExposureTimeEftem));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user value for the snapshot parameters are valid.
        /// </summary>
        public bool IsEFTEMValid
        {
            get
            {
                return isEFTEMValid;
            }
            set
            {
                if (isEFTEMValid != value)
                {
                    isEFTEMValid = value;

                    // Keep this property before invoking OnAreSettingsChanged not to invoke AreSettingsChanged twice
                    OnPropertyChanged(nameof(IsEFTEMValid));
                }

                // Force OnAreSettingsChanged was invoked even when (isDirty == value) since IsValid may have changed
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        /// Gets or sets the auto eucentric parameters EFTEM.
        /// </summary>
        public AutoEucentricParameters AutoEucentricParametersEftem { get; set; }

        /// <summary>
        /// Gets or sets the auto focus parameters EFTEM.
        /// </summary>
        public AutoFocusParameters AutoFocusParametersEftem { get; set; }

        #endregion

        #region STEM

        /// <summary>
        /// Gets the available AF Stem templates.
        /// </summary>
        public ObservableCollection<AutoFunctionTemplateSettings> StemTemplates { get; }

        /// <summary>
        /// Get or set the currently selected auto eucentric template
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoEucentricTemplateStem
        {
            get => selectedAutoEucentricTemplateStem;
            set
            {
                selectedAutoEucentricTemplateStem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoEucentricTemplateStem));
            }
        }

        /// <summary>
        /// Gets or sets the selected AF template.
        /// </summary>
        public AutoFunctionTemplateSettings SelectedAutoFocusTemplateStem
        {
            get => selectedAutoFocusTemplateStem;
            set
            {
                selectedAutoFocusTemplateStem = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedAutoFocusTemplateStem));
            }
        }

        /// <summary>
        /// Indicates whether STEM is supported or not.
        /// </summary>
        public bool IsStemSupported => microscope.IsModeSupported(InstrumentMode.STEM);

        /// <summary>
        /// Gets the Stem detectors supported by the microscope.
        /// </summary>
        public IEnumerable<string> AvailableStemDetectorNames
        {
            get
            {
                // Returns an empty list, never null, when the microscope is missing, lacks STEM,
                // or has no STEM acquisition.
                if (microscope != null && microscope.IsModeSupported(InstrumentMode.STEM) && microscope.AcquisitionStem != null)
                {
                    return microscope.AcquisitionStem.CurrentAvailableStemDetectorNames;
                }

                return new List<string>();
            }
        }

        /// <summary>
        /// The selected stem detector.
        /// </summary>
        public string SelectedStemDetector
        {
            get => selectedStemDetector;
            set
            {
                // The name is not checked against AvailableStemDetectorNames; Apply stores
                // whatever is selected.
                selectedStemDetector = value;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedStemDetector));
            }
        }

        /// <summary>
        /// Get or set the primary scan dwell time
        /// </summary>
        public Dwell DwellTime
        {
            get
            {
                // Same stored-setting check as ExposureTime. It sets IsSTEMValid, which
                // SelectedScanResolutionStem also uses.
                if (!temAppSettings.SnapshotStemAcquisitionParameters.DwellTime.HasValue)
                {
                    IsSTEMValid = false;
                    throw new InvalidOperationException(Resources
                        .SnapshotSettingsViewModel_DwellTime_DwellTimeRequired);
                }

                return dwellTime;
            }
            set
            {
                if (value == null)
                {
                    IsSTEMValid = false;
                    IsDirty = false;
                    throw new ValidationException(Resources.SnapshotSettingsViewModel_InputNotValid);
                }

                dwellTime = value;
                IsSTEMValid = true;
                IsDirty = true;
                OnPropertyChanged(nameof(DwellTime));
            }
        }

        /// <summary>
        /// Gets the flag to show or hide OptiStem related settings.
        /// </summary>
        public bool IsOptiStemEnabled => TemConfiguration.Current.EnableOptiStem;

        /// <summary>
        /// Get or set the scan resolution
        /// </summary>
        public ScanResolutionDisplay SelectedScanResolutionStem
        {
            get
            {
                // A missing stored resolution sets IsSTEMValid false, the same flag that DwellTime
                // uses.
                if (!temAppSettings.SnapshotStemAcquisitionParameters.Resolution.HasValue)
                {
                    IsSTEMValid = false;
                    throw new InvalidOperationException(Resources
                        .SnapshotSettingsViewModel_SelectedScanResolutionStem_ResolutionRequired);
                }

                return selectedScanResolutionStem;
            }
            set
            {
                // Every assignment sets IsSTEMValid true, which also clears an invalid state set
                // by DwellTime.
                selectedScanResolutionStem = value;
                IsSTEMValid = true;
                IsDirty = true;
                OnPropertyChanged(nameof(SelectedScanResolutionStem));
            }
        }

        /// <summary>
        /// Gets the list of available scan resolutions.
        /// </summary>
        public IEnumerable<ScanResolutionDisplay> AvailableScanResolutions
        {
            get
            {
                // A new ScanResolutionDisplay is created for each entry on every enumeration. The
                // items are therefore not the same instances as SelectedScanResolutionStem.
                return TemAppSettings.AvailableScanResolutionsForSnapshot.Select(
                    scanResolution => new ScanResolutionDisplay(scanResolution));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user value for the snapshot parameters are valid.
        /// </summary>
        public bool IsSTEMValid
        {
            get
            {
                return isSTEMValid;
            }
            set
            {
                if (isSTEMValid != value)
                {
                    isSTEMValid = value;

                    // Keep this property before invoking OnAreSettingsChanged not to invoke AreSettingsChanged twice
                    OnPropertyChanged(nameof(IsSTEMValid));
                }

                // Force OnAreSettingsChanged was invoked even when (isDirty == value) since IsValid may have changed
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        /// Gets or sets the auto eucentric parameters STEM.
        /// </summary>
        public AutoEucentricParameters AutoEucentricParametersStem { get; set; }

        /// <summary>
        /// Gets or sets the auto focus parameters STEM.
        /// </summary>
        public AutoFocusParametersStem AutoFocusParametersStem { get; set; }

        /// <summary>
        /// Gets the list of focus methods available in STEM.
        /// </summary>
        /// <value>
        /// Collection of focus methods.
        /// </value>
        [SuppressMessage("ReSharper", "IteratorNeverReturns")]
        public IEnumerable<FocusAdjustmentMethod> AvailableAutoFocusFocusMethods
        {
            get
            {
                // A fixed list in this order, independent of the microscope.
                yield return FocusAdjustmentMethod.AxialProjection;
                yield return FocusAdjustmentMethod.SigmaBased;
            }
        }

        #endregion
        public void RefreshSettings() { }
    }
}
