/*
 * Shows a modal dialog that hosts a TileSetAutoFunctionsViewModel, with an apply button and a
 * cancel button, and records which one closed it in Result. The apply command can run only while
 * the content reports AutoFunctionsSettingsValid. The constructor subscribes to the content's
 * PropertyChanged so that the apply button is re-evaluated whenever that flag changes. Close
 * removes the subscription again. The title is the base title followed by the layer name in
 * parentheses, with the name shortened to fit a maximum length.
 */
using System;
using System.ComponentModel;

using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;
using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog;

using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.Properties;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    /// <inheritdoc />
    public class AutoFunctionsSettingDialogViewModel : MessageDialogViewModel<TileSetAutoFunctionsViewModel>
    {
        /// <summary>
        /// Gets OkCloseCommand used to close the dialog with 'OK' button.
        /// </summary>
        public IMapsCommand OkCloseCommand { get; private set; }

        /// <summary>
        /// Gets CancelCloseCommand used to close the dialog with 'Cancel' button.
        /// </summary>
        public IMapsCommand CancelCloseCommand { get; private set; }
        #region Overrides of DialogViewModelBase

        /// <summary>
        /// Completes a dialog when a command is executed.
        /// </summary>
        public override void Close()
        {
            // Prevent event listener leaks by deregistering in the event the view doesn't close.
            autoFunctionsViewModel.PropertyChanged -= AutoFunctionsViewModel_PropertyChanged;
            
            // Removing the handler first means a closed dialog no longer reacts to the content's
            // changes. A second Close call is harmless, because removing a handler that is no
            // longer attached does nothing.
            base.Close();
        }

        #endregion

        /// <summary>
        /// This holds the same object as Content, typed as the content view model, so the validity
        /// flag and PropertyChanged can be used without a cast.
        /// </summary>
        private readonly TileSetAutoFunctionsViewModel autoFunctionsViewModel;

        /// <summary>
        /// Constructor for the AutoFunctionsSettingDialogViewModel
        /// </summary>
        /// <param name="content">Main content of TileSetAutoFunctionsViewModel.</param>
        /// <param name="tileLayerName">Name of TileSetLayer</param>
        public AutoFunctionsSettingDialogViewModel(TileSetAutoFunctionsViewModel content, string tileLayerName)
        {
            autoFunctionsViewModel = content;
            Content = content;
            Title = GenerateWindowName(tileLayerName, 85);
            IsModal = true;

            // Set dialog buttons and commands.
            SetButtons();
            // This subscription comes after SetButtons because the handler uses OkCloseCommand,
            // which does not exist until SetButtons has run.
            autoFunctionsViewModel.PropertyChanged += AutoFunctionsViewModel_PropertyChanged;
        }

        private void SetButtons()
        {
            // The can-execute delegate reads AutoFunctionsSettingsValid on each query, so the
            // button enables or disables as the settings change. That only happens when
            // RaiseCanExecuteChanged prompts a new query.
            OkCloseCommand = new MapsCommand(_ => Close(Result.Ok), () => autoFunctionsViewModel.AutoFunctionsSettingsValid, nameof(OkCloseCommand), false);
            Buttons.Add(new ButtonViewModel(OkCloseCommand)
            {
                Text = Resources.AutoFunctionsSettingDialogViewModel_SetButtons_ButtonApplyChanges_Text,
                IsCancel = false,
                IsDefault = false,
                ToolTip = Resources.AutoFunctionsSettingDialogViewModel_SetButtons_ButtonApplyChanges_Tooltip,
                AutomationId = "MapsUIMapsUIIdentifiersDialogOkButton"
            });

            // Cancel can always run, and IsCancel makes it the button that responds to the cancel
            // key.
            CancelCloseCommand = new MapsCommand(_ => Close(Result.Cancel), () => true, nameof(CancelCloseCommand), false);
            Buttons.Add(new ButtonViewModel(CancelCloseCommand)
            {
                Text = Resources.AutoFunctionsSettingDialogViewModel_SetButtons_ButtonCancelChanges_Text,
                IsCancel = true,
                IsDefault = false,
                ToolTip = Resources.AutoFunctionsSettingDialogViewModel_SetButtons_ButtonCancelChanges_Tooltip,
                AutomationId = "MapsUIMapsUIIdentifiersDialogCancelButton"
            });
        }

        /// <summary>
        /// Result must be set before Close, so that whoever observes the closed dialog sees the
        /// chosen outcome.
        /// </summary>
        private void Close(Result result)
        {
            Result = result;
            Close();
        }

        private void AutoFunctionsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the validity flag matters here; changes to any other property of the content
            // are ignored.
            if (e.PropertyName == nameof(TileSetAutoFunctionsViewModel.AutoFunctionsSettingsValid))
            {
                OkCloseCommand.RaiseCanExecuteChanged();
            }
        }

        private string GenerateWindowName(string displayName, int maxLength)
        {
            var baseTitle = Resources.AutoFunctionsSettingDialogViewModel_GenerateWindowName_AdvancedAutoFunctionSettings_Title;
            displayName = displayName ?? String.Empty;
            // This is how many characters the layer name may use after the base title and the "
            // ()" wrapper. For example, a 30-character base title with maxLength 85 leaves 85 - 30
            // - 3 = 52.
            var maxDisplayNameLen = maxLength - baseTitle.Length - " ()".Length;
            // Names of 4 characters or fewer are kept whole, even when the budget is smaller.
            if (displayName.Length > maxDisplayNameLen && displayName.Length > 4)
            {
                // Inside this branch the name is longer than the budget, so it is cut and "..." is
                // appended. With a budget of 52 and a 60-character name, the first 49 characters
                // are kept and "..." is added, giving 52. Math.Max stops the substring length from
                // going negative when the budget is under 3.
                displayName = displayName.Length <= maxDisplayNameLen
                                  ? displayName
                                  : displayName.Substring(0, Math.Max(0, maxDisplayNameLen - "...".Length)) + "...";
            }

            // A null name was turned into an empty string above, so the result is then the base
            // title followed by " ()".
            return baseTitle + " (" + displayName + ")";
        }
    }
}
