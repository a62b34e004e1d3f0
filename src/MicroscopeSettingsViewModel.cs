/*
 * Edits TEM microscope settings for a settings page: every property reads from and writes to a
 * working object taken from TemConfiguration.Current.MicroscopeSettings.Clone(), not to that
 * shared configuration directly. The two angle properties are exchanged as two-decimal strings and
 * the blanker time as a Dwell. Their setters validate the input, record a per-field validity flag
 * that IsValid combines, and throw ValidationException on bad input. Each accepted change sets
 * IsDirty, whose setter raises AreSettingsChanged. Apply writes the working object, reloads the
 * shared configuration and refreshes the stage, while ImportSettings discards edits by reloading
 * the working object and re-announcing every property.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;
using Rendario.Types;
using Maps.Common.Utils;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using System;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class MicroscopeSettingsViewModel : ViewModelBase, ISettings
    {
        #region Fields and Properties

        /// <summary>
        /// Working object that all properties bind to; Save persists it and ImportSettings reloads
        /// it.
        /// </summary>
        private readonly ITemMicroscopeSettings microscopeSettings;
        /// <summary>
        /// Stage that is refreshed after each save.
        /// </summary>
        private readonly IStage stage;
        private bool isDirty;

        /// <summary>
        /// Each flag covers one validated property; all start true because nothing has been
        /// rejected yet, and ImportSettings sets them back to true.
        /// </summary>
        private bool isStemScanOrientationCorrectionValid = true;
        private bool isStageAxisAngleCorrectionValid = true;
        private bool isBeamBlankUnblankSettingTimeValid = true;

        public MicroscopeSettingsViewModel(IStage stage)
        {
            this.stage = stage;
            microscopeSettings = TemConfiguration.Current.MicroscopeSettings.Clone();
        }

        public bool UseBacklashCorrection
        {
            get => microscopeSettings.UseStageBacklashCorrection;
            set
            {
                microscopeSettings.UseStageBacklashCorrection = value;
                // Any write, even of the same value, marks the page dirty and raises
                // AreSettingsChanged.
                IsDirty = true;
                OnPropertyChanged(nameof(UseBacklashCorrection));
            }
        }

        public bool IgnoreAutoFunctionErrors
        {
            get => microscopeSettings.IgnoreAutoFunctionErrors;
            set
            {
                microscopeSettings.IgnoreAutoFunctionErrors = value;
                IsDirty = true;
                OnPropertyChanged(nameof(IgnoreAutoFunctionErrors));
            }
        }

        public int AutoFunctionErrorDialogTimeout
        {
            get => microscopeSettings.AutoFunctionErrorDialogTimeout;
            set
            {
                // No range check is done here, so this value never affects IsValid.
                microscopeSettings.AutoFunctionErrorDialogTimeout = value;
                IsDirty = true;
                OnPropertyChanged(nameof(AutoFunctionErrorDialogTimeout));
            }
        }

        // StemScanOrientationCorrection
        public string StemScanOrientationCorrection
        {
            get
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    // Shown with two decimals, so an angle of 1.5 degrees reads as "1.50".
                    return microscopeSettings.StemScanOrientationCorrection.Degrees.ToString("F2");
                }
            }

            set
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // A rejected value marks the field invalid, raises IsValid, clears IsDirty
                        // and leaves the stored angle unchanged before throwing.
                        isStemScanOrientationCorrectionValid = false;
                        OnPropertyChanged("IsValid");
                        IsDirty = false;
                        throw new ValidationException(Resources.MicroscopeSettingsViewModel_StemScanOrientationCorrection_ScanOrientationRequired);
                    }

                    if (!double.TryParse(value, out double result))
                    {
                        isStemScanOrientationCorrectionValid = false;
                        OnPropertyChanged("IsValid");
                        IsDirty = false;
                        throw new ValidationException(Resources.MicroscopeSettingsViewModel_InvalidInput);
                    }

                    isStemScanOrientationCorrectionValid = true;
                    // No range limit applies to this angle, unlike StageAxisAngleCorrection.
                    microscopeSettings.StemScanOrientationCorrection = Angle.FromDegrees(double.Parse(value));
                    OnPropertyChanged("IsValid");

                    IsDirty = true;
                    OnPropertyChanged(nameof(StemScanOrientationCorrection));
                }
            }
        }

        // StageAxisAngleCorrection
        public string StageAxisAngleCorrection
        {
            get
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    return microscopeSettings.StageAxisAngleCorrection.Degrees.ToString("F2");
                }
            }

            set
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        isStageAxisAngleCorrectionValid = false;
                        OnPropertyChanged("IsValid");
                        IsDirty = false;
                        throw new ValidationException(Resources.MicroscopeSettingsViewModel_StageAxisAngleCorrection_StageAxisAngleRequired);
                    }

                    if (!double.TryParse(value, out double result))
                    {
                        isStageAxisAngleCorrectionValid = false;
                        OnPropertyChanged("IsValid");
                        IsDirty = false;
                        throw new ValidationException(Resources.MicroscopeSettingsViewModel_InvalidInput);
                    }

                    // The bounds are inclusive degrees: "5" and "-5" are accepted, while "5.01" or
                    // "-6" are rejected.
                    if (result > 5 || result < -5)
                    {
                        isStageAxisAngleCorrectionValid = false;
                        OnPropertyChanged("IsValid");
                        IsDirty = false;
                        throw new ValidationException(Resources.MicroscopeSettingsViewModel_StageAxisAngleCorrection_InputNotInValidRange);
                    }

                    isStageAxisAngleCorrectionValid = true;
                    microscopeSettings.StageAxisAngleCorrection = Angle.FromDegrees(result);
                    OnPropertyChanged("IsValid");

                    IsDirty = true;
                    OnPropertyChanged(nameof(StageAxisAngleCorrection));
                }
            }
        }

        public Dwell BeamBlankerUnblankSettingTime
        {
            // A new Dwell is built from the stored seconds on every read.
            get => new Dwell(microscopeSettings.BeamBlankerUnblankSettingTime, TimeUnit.Seconds);
            set
            {
                var secondsValue = value.GetValue(TimeUnit.Seconds);
                // The valid range is 0.1 to 30 seconds inclusive; a Dwell of 50 ms converts to
                // 0.05 s and is rejected.
                if (secondsValue < 0.1 || secondsValue > 30)
                {
                    isBeamBlankUnblankSettingTimeValid = false;
                    OnPropertyChanged("IsValid");
                    IsDirty = false;
                    throw new ValidationException(Resources.MicroscopeSettingsViewModel_BeamBlankerUnblankSettingTime_ValueNotInValidRange);
                }

                isBeamBlankUnblankSettingTimeValid = true;
                // Stored as plain seconds, the unit the getter converts back from.
                microscopeSettings.BeamBlankerUnblankSettingTime = secondsValue;
                OnPropertyChanged("IsValid");

                IsDirty = true;
                OnPropertyChanged(nameof(BeamBlankerUnblankSettingTime));
            }
        }

        /// <inheritdoc />
        public event EventHandler AreSettingsChanged;

        private void OnAreSettingsChanged()
        {
            // The null-conditional invoke makes raising the event with no subscribers a no-op.
            AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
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

                // Raised on every assignment, including ones that leave the flag unchanged.
                OnAreSettingsChanged();
            }
        }

        /// <inheritdoc />
        public bool IsValid
        {
            get
            {
                // True only when none of the three validated properties holds a rejected input;
                // the unvalidated properties do not take part.
                return isStemScanOrientationCorrectionValid
                       && isStageAxisAngleCorrectionValid
                       && isBeamBlankUnblankSettingTimeValid;
            }
        }
        #endregion

        private void Save()
        {
            // The working object is written first, then the shared configuration reloads so it
            // reflects the save, and the stage is refreshed last.
            microscopeSettings.Save();
            TemConfiguration.Current.MicroscopeSettings.Reload();
            stage.Refresh();
        }
        #region ISettings Member

        /// <inheritdoc />
        public ApplySettingsResult Apply()
        {
            // If Save throws, the exception propagates and IsDirty stays set.
            Save();
            IsDirty = false;

            return ApplySettingsResult.Applied;
        }

        /// <inheritdoc />
        public void ImportSettings()
        {
            // Discards unsaved edits by reloading the working object, then resets every validity
            // flag because earlier rejected inputs no longer apply.
            microscopeSettings.Reload();
            isStemScanOrientationCorrectionValid = true;
            isStageAxisAngleCorrectionValid = true;
            isBeamBlankUnblankSettingTimeValid = true;
            OnPropertyChanged("IsValid");
            // Re-announces each of the six bound properties so bindings reread the reloaded
            // values.
            OnPropertyChanged(nameof(UseBacklashCorrection));
            OnPropertyChanged(nameof(StemScanOrientationCorrection));
            OnPropertyChanged(nameof(StageAxisAngleCorrection));
            OnPropertyChanged(nameof(BeamBlankerUnblankSettingTime));
            OnPropertyChanged(nameof(AutoFunctionErrorDialogTimeout));
            OnPropertyChanged(nameof(IgnoreAutoFunctionErrors));
            // Cleared after the reload and notifications, raising AreSettingsChanged with no
            // pending edits.
            IsDirty = false;
        }

        /// <inheritdoc />
        public void RefreshSettings()
        {
        }
        #endregion
    }
}
