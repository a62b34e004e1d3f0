using System;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using MessageDialog = Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Validation.Base;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	/// <summary>
	/// View model for specifying detailed autofunction parameters for the STEM view
	/// </summary>
	public class AutofunctionDetailedSettingViewModelStem : ValidationViewModelBase, IDialogViewModel, IClosing
	{
		private readonly ITileSetModelStem tileSetModelStem;
		private readonly IInstrumentConfigurationModel instrumentConfigurationModel;
		private readonly IDialogService dialogService;
		private Length autoFocusCoarseStep = new Length(0);
		private Length autoFocusFineStep = new Length(0);
		private int autoFocusNumberOfSteps;
		private Dwell autoFocusDwellTime = new Dwell(0, TimeUnit.Seconds);

		public AutofunctionDetailedSettingViewModelStem(string title, bool isModal, bool isSynchronous,
	ITileSetModelStem tileSetModelStem, IInstrumentConfigurationModel instrumentConfigurationModel,
	IViewModel viewModel, IDialogService dialogService)
		{
			Title = title;
			IsModal = isModal;
			IsSynchronous = isSynchronous;
			this.tileSetModelStem = tileSetModelStem;
			this.instrumentConfigurationModel = instrumentConfigurationModel;
			this.dialogService = dialogService;

			// Content must be a TileSetViewModelStem. The casts here, in
			// CanEditAcquisitionParameters and in SetClosed all throw otherwise.
			Content = viewModel;
			if (Content != null)
			{
				((TileSetViewModelStem)Content).PropertyChanged += OnPropertyChanged;
			}

			// Close, Cancel and the CloseCommand all close without writing anything. Edits live
			// only in this dialog's fields until they are applied.
			CloseCommand = Command.CreateCommand("CloseCommand", p => Close(), null);

			ApplyAutofocusParametersCommand = new RelayCommand(ApplyAutofocusParameters);
			CancelAutofocusParametersCommand = new RelayCommand(Close);

			// Values are loaded before the rules are registered. Fields whose model value is null
			// keep their zero defaults and start out invalid.
			GetAutoFocusValuesFromModel();

			CreateValidationRules();
		}

		/// <summary>
		/// Allows or restricts the dialog from being closed
		/// </summary>
		public bool AllowClosing { get; set; } = true;

		/// <summary>
		/// Command to close the dialog applying the current settings
		/// </summary>
		public RelayCommand ApplyAutofocusParametersCommand { get; }

		/// <summary>
		/// Command to close the dialog ignoring any changes to the settings
		/// </summary>
		public RelayCommand CancelAutofocusParametersCommand { get; }

		public ICommand CloseCommand { get; }

		/// <summary>
		/// Determines if all the acquisition parameters are allowed to edit
		/// </summary>
		public bool CanEditAcquisitionParameters => ((TileSetViewModelStem)Content).CanEditAcquisitionParameters;

		/// <summary>
		/// Title of the dialog
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Content of the dialog
		/// </summary>
		public IViewModel Content { get; set; }

		/// <summary>
		/// Determines whether the dialog is modal or not
		/// </summary>
		public bool IsModal { get; set; }

		/// <summary>
		/// Determines whether the dialog is opened synchrounusly or not
		/// </summary>
		public bool IsSynchronous { get; set; }

		public MessageDialog.Result Result { get; set; }

		public bool IsClosing { get; private set; }

		public bool IsClosed { get; set; }

		/// <summary>
		/// Autofocus coarse step size
		/// </summary>
		public Length AutoFocusCoarseStep
		{
			get { return autoFocusCoarseStep; }
			set
			{
				if (value == null)
				{
					return;
				}

				autoFocusCoarseStep = value;
				OnPropertyChanged("AutoFocusCoarseStep");
			}
		}

		/// <summary>
		/// Autofocus fine step size
		/// </summary>
		public Length AutoFocusFineStep
		{
			get { return autoFocusFineStep; }
			set
			{
				if (value == null)
				{
					return;
				}

				autoFocusFineStep = value;
				OnPropertyChanged("AutoFocusFineStep");
			}
		}

		/// <summary>
		/// The number of steps for each autofocus step size command
		/// </summary>
		public int? AutoFocusNumberOfSteps
		{
			get { return autoFocusNumberOfSteps; }
			set
			{
				if (!value.HasValue)
				{
					return;
				}
				autoFocusNumberOfSteps = value.Value;
				OnPropertyChanged(nameof(AutoFocusNumberOfSteps));
			}
		}

		/// <summary>
		/// Autofocus dwell time
		/// </summary>
		public Dwell AutoFocusDwellTime
		{
			get { return autoFocusDwellTime; }
			set
			{
				if (value == null)
				{
					return;
				}

				autoFocusDwellTime = value;
				OnPropertyChanged(nameof(AutoFocusDwellTime));
			}
		}

		/// <summary>
		/// Show the dialog
		/// </summary>
		/// <returns>The result of the dialog</returns>
		public MessageDialog.Result ShowDialog()
		{
			// Returns Result as it stands once ShowCustomDialog returns.
			dialogService.ShowCustomDialog(this);
			return Result;
		}

		public virtual void Hide()
		{
			OnHide();
		}

		public void Close()
		{
			// Set before Closing is raised so handlers see it. SetClosed clears it again.
			IsClosing = true;
			OnClose();
		}

		public void SetClosed()
		{
			// Detaches from Content so the tile set view model no longer references this dialog.
			IsClosed = true;
			IsClosing = false;
			if (Content != null)
			{
				((TileSetViewModelStem)Content).PropertyChanged -= OnPropertyChanged;
			}
			OnClosed();
		}

		#region IDataErrorInfo


		private void CreateValidationRules()
		{
			// Each rule requires a strictly positive value, so zero fails.
			Rules.Add("AutoFocusCoarseStep", () => "Autofocus Coarse Step value must be a positive number", ValidCoarseStep);
			Rules.Add("AutoFocusFineStep", () => "Autofocus Fine Step value must be a positive number", ValidFineStep);
			Rules.Add("AutoFocusNumberOfSteps", () => "Autofocus Number Of Steps value must be a positive number", ValidNumberOfSteps);
			Rules.Add("AutoFocusDwellTime", () =>
			{
				// The limits are read again each time the message is built, so the text matches
				// the range that ValidDwellTime checks.
				tileSetModelStem.GetDwellTimeMinMax(out var dwellMin, out var dwellMax);
				return $"Autofocus Dwell Time value must be between {new Dwell(dwellMin, TimeUnit.Seconds).ToString("0.####")} and {new Dwell(dwellMax, TimeUnit.Seconds).ToString("0.####")}";
			}, ValidDwellTime);
		}

		#endregion

		#region implementation  

		/// <summary>
		/// Gets the autofocus values from the tile set model
		/// </summary>
		private void GetAutoFocusValuesFromModel()
		{
			if (tileSetModelStem.AutoFocusCoarseStep != null)
			{
				// The cast is safe only because of the null check just above.
				AutoFocusCoarseStep = new Length((double)tileSetModelStem.AutoFocusCoarseStep);
			}

			if (tileSetModelStem.AutoFocusFineStep != null)
			{
				AutoFocusFineStep = new Length((double)tileSetModelStem.AutoFocusFineStep);
			}

			if (tileSetModelStem.AutoFocusNumberOfSteps != null)
			{
				// The int? is passed as is. The setter ignores null.
				AutoFocusNumberOfSteps = tileSetModelStem.AutoFocusNumberOfSteps;
			}

			if (tileSetModelStem.AutoFocusDwellTime != null)
			{
				AutoFocusDwellTime = new Dwell((double)tileSetModelStem.AutoFocusDwellTime, TimeUnit.Seconds);
			}
		}

		/// <summary>
		/// Applies the autofocus parameters to the tile set model and closes the dialog
		/// </summary>
		/// <param name="param">null parameter, not used</param>
		private void ApplyAutofocusParameters(object param)
		{
			// The dialog closes only if every field is valid. Otherwise it stays open and the
			// model is unchanged.
			if (ValidCoarseStep() && ValidFineStep() && ValidNumberOfSteps() && ValidDwellTime())
			{
				// AutoFocusFineSearchOnly is not written here. This dialog has no coarse-search
				// toggle.
				tileSetModelStem.AutoFocusCoarseStep = autoFocusCoarseStep.RawValue;
				tileSetModelStem.AutoFocusFineStep = autoFocusFineStep.RawValue;
				tileSetModelStem.AutoFocusNumberOfSteps = autoFocusNumberOfSteps;
				tileSetModelStem.AutoFocusDwellTime = autoFocusDwellTime.RawValue;

				Close(null);
			}
		}

		/// <summary>
		/// Determines if the autofocus coarse step is valid
		/// </summary>
		/// <returns>True if valid, false otherwise</returns>
		private bool ValidCoarseStep()
		{
			return autoFocusCoarseStep.RawValue > 0;
		}

		/// <summary>
		/// Determines if the autofocus fine step is valid
		/// </summary>
		/// <returns>True if valid, false otherwise</returns>
		private bool ValidFineStep()
		{
			return autoFocusFineStep.RawValue > 0;
		}

		/// <summary>
		/// Determines if the autofocus number of steps is valid
		/// </summary>
		/// <returns>True if valid, false otherwise</returns>
		private bool ValidNumberOfSteps()
		{
			return autoFocusNumberOfSteps > 0;
		}

		/// <summary>
		/// Determines if the autofocus dwell time is valid
		/// </summary>
		/// <returns>True if valid, false otherwise</returns>
		private bool ValidDwellTime()
		{
			// When STEM mode is not available, or there is no configuration model, any dwell time
			// passes.
			if (instrumentConfigurationModel?.IsStemModeAvailable != true)
			{
				return true;
			}

			tileSetModelStem.GetDwellTimeMinMax(out var dwellMin, out var dwellMax);
			Dwell autoFocusDwellTimeMin = new Dwell(dwellMin, TimeUnit.Seconds);
			Dwell autoFocusDwellTimeMax = new Dwell(dwellMax, TimeUnit.Seconds);

			// Both limits are inclusive.
			return autoFocusDwellTime >= autoFocusDwellTimeMin && autoFocusDwellTime <= autoFocusDwellTimeMax;
		}

		/// <summary>
		/// Closes the dialog with the parameters unchanged
		/// </summary>
		/// <param name="param">null parameter, not used</param>
		private void Close(object param)
		{
			Close();
		}

		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Re-raises the change so bindings to this wrapper property update.
			if (propertyChangedEventArgs.PropertyName == nameof(CanEditAcquisitionParameters))
			{
				OnPropertyChanged(nameof(CanEditAcquisitionParameters));
			}
		}

		private void OnClose()
		{
			// With no subscribers, this does nothing.
			Closing?.Invoke(this, EventArgs.Empty);
		}

		private void OnClosed()
		{
			Closed?.Invoke(this, EventArgs.Empty);
		}

		private void OnHide()
		{
			HideRequested?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		public event EventHandler Closing;
		public event EventHandler Closed;
		public event EventHandler HideRequested;
	}
}
