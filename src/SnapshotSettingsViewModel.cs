/*
 * Edits the snapshot acquisition parameters for TEM, EFTEM and STEM modes, loading them from
 * TemAppSettings in ImportSettings and writing them back in Apply. Each mode keeps its own
 * validity flag, which setters and getters update and IsValid combines. Setters mark the view
 * model dirty, and every assignment to IsDirty or a validity flag raises AreSettingsChanged so the
 * host can re-query state. ImportSettings needs to run before values are read, because the fields
 * start null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	public class SnapshotSettingsViewModel : ViewModelBase, ISettings
	{
		private readonly TemAppSettings temAppSettings;
		private readonly IMicroscope microscope;

		/// <summary>
		/// Set by the value setters after an edit and cleared by Apply and ImportSettings.
		/// </summary>
		private bool isDirty;

		private Dwell exposureTime;
		private Dwell exposureTimeEftem;
		private string selectedStemDetector;
		private Dwell dwellTime;
		private ScanResolutionDisplay selectedScanResolutionStem;

		/// <summary>
		/// Flags start true, so a new instance reports IsValid until a getter or setter marks a
		/// mode invalid.
		/// </summary>
		private bool isTEMValid = true;
		private bool isEFTEMValid = true;
		private bool isSTEMValid = true;

		public SnapshotSettingsViewModel(TemAppSettings temAppSettings, IMicroscope microscope)
		{
			this.temAppSettings = temAppSettings;
			this.microscope = microscope;
		}

		/// <summary>
		/// Maps the current instrument mode to a tab position: TEM gives 0, EFTEM 1, STEM 2, and
		/// NONE or any other mode also falls back to 2.
		/// </summary>
		public int SelectedTabIndex
		{
			get
			{
				switch (microscope.InstrumentMode)
				{
					case InstrumentMode.TEM:
						return 0;
					case InstrumentMode.EFTEM:
						return 1;
					case InstrumentMode.STEM:
						return 2;
					case InstrumentMode.NONE:
						return 2;
					default:
						return 2;
				}
			}
		}

		public bool IsValid
		{
			get { return IsTEMValid && IsEFTEMValid && IsSTEMValid; }
		}

		/// <summary>
		/// Values are read through the property getters, so a null stored setting throws
		/// InvalidOperationException here; for example, if ExposureTime throws, the STEM dwell time
		/// has already been written and the later assignments are not.
		/// </summary>
		public ApplySettingsResult Apply()
		{
			temAppSettings.SnapshotStemAcquisitionParameters.DwellTime = DwellTime.GetValue(TimeUnit.Seconds);
			temAppSettings.SnapshotAcquisitionParameters.ExposureTime = ExposureTime.GetValue(TimeUnit.Seconds);
			temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime = ExposureTimeEftem.GetValue(TimeUnit.Seconds);
			temAppSettings.SnapshotStemAcquisitionParameters.Resolution = SelectedScanResolutionStem.Resolution;
			temAppSettings.SnapshotStemAcquisitionParameters.StemDetectorName = SelectedStemDetector;

			// Clearing IsDirty also raises AreSettingsChanged.
			IsDirty = false;

			return ApplySettingsResult.Applied;
		}

		public bool IsDirty
		{
			get { return isDirty; }
			private set
			{
				// AreSettingsChanged is raised even when the value does not change.
				if (isDirty != value)
				{
					isDirty = value;
				}

				OnAreSettingsChanged();
			}
		}

		private void OnAreSettingsChanged()
		{
			AreSettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler AreSettingsChanged;

		public void ImportSettings()
		{
			// GetValueOrDefault turns a missing stored value into 0, e.g. a null dwell time
			// becomes a 0 s Dwell, although the getters still throw because they test the stored
			// setting.
			dwellTime = new Dwell(temAppSettings.SnapshotStemAcquisitionParameters.DwellTime.GetValueOrDefault(), TimeUnit.Seconds);
			exposureTime = new Dwell(temAppSettings.SnapshotAcquisitionParameters.ExposureTime.GetValueOrDefault(), TimeUnit.Seconds);
			exposureTimeEftem = new Dwell(temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime.GetValueOrDefault(), TimeUnit.Seconds);
			selectedStemDetector = temAppSettings.SnapshotStemAcquisitionParameters.StemDetectorName;
			selectedScanResolutionStem = new ScanResolutionDisplay(temAppSettings.SnapshotStemAcquisitionParameters.Resolution.GetValueOrDefault());

			// Backing fields are assigned directly so the setters neither mark the view model
			// dirty nor fire per-field events; the notifications below then make bindings re-read
			// everything.
			isSTEMValid = true;
			isTEMValid = true;
			isEFTEMValid = true;

			OnPropertyChanged(nameof(DwellTime));
			OnPropertyChanged(nameof(ExposureTime));
			OnPropertyChanged(nameof(ExposureTimeEftem));
			OnPropertyChanged(nameof(SelectedStemDetector));
			OnPropertyChanged(nameof(SelectedScanResolutionStem));
			OnPropertyChanged(nameof(IsSTEMValid));
			OnPropertyChanged(nameof(IsTEMValid));
			OnPropertyChanged(nameof(IsEFTEMValid));

			IsDirty = false;
		}

		#region TEM related

		public bool IsTemAvailable => microscope.IsTemModeAvailable;

		public Dwell ExposureTime
		{
			get
			{
				// Checks the stored setting rather than the field, marking TEM invalid before
				// throwing.
				if (temAppSettings.SnapshotAcquisitionParameters.ExposureTime == null)
				{
					IsTEMValid = false;
					throw new InvalidOperationException("ExposureTime is required.");
				}

				return exposureTime;
			}
			set
			{
				// Null input marks TEM invalid, clears the dirty flag and throws
				// ValidationException instead of storing anything.
				if (value == null)
				{
					IsTEMValid = false;
					IsDirty = false;
					throw new ValidationException("Input was not valid.");
				}

				exposureTime = value;

				IsTEMValid = true;
				IsDirty = true;
				OnPropertyChanged(nameof(ExposureTime));
			}
		}

		/// <summary>
		/// Indicates if the Tem related fields contain valid data that it so be applied.
		/// </summary>
		public bool IsTEMValid
		{
			get { return isTEMValid; }
			set
			{
				// PropertyChanged fires only on an actual change, but AreSettingsChanged fires on
				// every assignment so IsValid is re-evaluated.
				if (isTEMValid != value)
				{
					isTEMValid = value;
					OnPropertyChanged("IsTEMValid");
				}

				OnAreSettingsChanged();
			}
		}
		#endregion

		#region EFTEM related

		public bool IsEftemAvailable => microscope.IsEftemModeAvailable;

		public Dwell ExposureTimeEftem
		{
			get
			{
				// Tests the stored EFTEM exposure time, not the field, and marks EFTEM invalid
				// before throwing.
				if (temAppSettings.SnapshotEftemAcquisitionParameters.ExposureTime == null)
				{
					IsEFTEMValid = false;
					throw new InvalidOperationException("ExposureTime is required.");
				}

				return exposureTimeEftem;
			}
			set
			{
				// Same null handling as the TEM exposure time, applied to the EFTEM flag.
				if (value == null)
				{
					IsEFTEMValid = false;
					IsDirty = false;
					throw new ValidationException("Input was not valid.");
				}

				exposureTimeEftem = value;

				IsEFTEMValid = true;
				IsDirty = true;
				OnPropertyChanged(nameof(ExposureTimeEftem));
			}
		}

		/// <summary>
		/// Indicates if the EFTem related fields contain valid data that it so be applied.
		/// </summary>
		public bool IsEFTEMValid
		{
			get { return isEFTEMValid; }
			set
			{
				if (isEFTEMValid != value)
				{
					isEFTEMValid = value;
					OnPropertyChanged("IsEFTEMValid");
				}

				OnAreSettingsChanged();
			}
		}
        #endregion

        #region STEM related

        public bool IsStemAvailable => microscope.IsStemModeAvailable;

		public IEnumerable<string> AvailableStemDetectorNames
		{
			get
			{
				// Returns an empty list when there is no microscope, STEM mode is unavailable or
				// there is no STEM acquisition object.
				if (microscope != null && microscope.IsStemModeAvailable && microscope.AcquisitionStem != null)
				{
					return microscope.AcquisitionStem.CurrentAvailableStemDetectorNames;
				}

				return new List<string>();
			}
		}

		public string SelectedStemDetector
		{
			get { return selectedStemDetector; }
			// Accepts any value, including null, and always marks the settings dirty.
			set
			{
				selectedStemDetector = value;
				IsDirty = true;
				OnPropertyChanged(nameof(SelectedStemDetector));
			}
		}

		public Dwell DwellTime
		{
			get
			{
				// Tests the stored STEM dwell time rather than the field; a null there marks STEM
				// invalid and throws.
				if (temAppSettings.SnapshotStemAcquisitionParameters.DwellTime == null)
				{
					IsSTEMValid = false;
					throw new InvalidOperationException("Dwell time is required.");
				}

				return dwellTime;
			}
			set
			{
				if (value == null)
				{
					IsSTEMValid = false;
					IsDirty = false;
					throw new ValidationException("Input was not valid.");
				}

				dwellTime = value;

				IsSTEMValid = true;
				IsDirty = true;
				OnPropertyChanged(nameof(DwellTime));
			}
		}

		public ScanResolutionDisplay SelectedScanResolutionStem
		{
			get
			{
				// A null stored resolution marks STEM invalid and throws, as with the dwell time.
				if (temAppSettings.SnapshotStemAcquisitionParameters.Resolution == null)
				{
					IsSTEMValid = false;
					throw new InvalidOperationException("Resolution is required.");
				}

				return selectedScanResolutionStem;
			}
			set
			{
				// No null check; any assignment marks STEM valid and dirty.
				selectedScanResolutionStem = value;

				IsSTEMValid = true;
				IsDirty = true;
				OnPropertyChanged(nameof(SelectedScanResolutionStem));
			}
		}

		/// <summary>
		/// Creates a fresh ScanResolutionDisplay for each resolution in the static snapshot list on
		/// every enumeration.
		/// </summary>
		public IEnumerable<ScanResolutionDisplay> AvailableScanResolutions
			=> from scanResolution in TemAppSettings.AvailableScanResolutionsForSnapshot
				select new ScanResolutionDisplay(scanResolution);

		/// <summary>
		/// Indicates if the STEM related fields contain valid data that it so be applied.
		/// </summary>
		public bool IsSTEMValid
		{
			get { return isSTEMValid; }
			// Raises PropertyChanged only on change and AreSettingsChanged on every assignment,
			// matching the TEM and EFTEM flags.
			set
			{
				if (isSTEMValid != value)
				{
					isSTEMValid = value;
					OnPropertyChanged("IsSTEMValid");
				}

				OnAreSettingsChanged();
			}
		}
		#endregion

		public void RefreshSettings()
		{
		}
	}
}
