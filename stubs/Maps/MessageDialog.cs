// Stand-in for the Maps host's message-dialog enums (buttons, icons, results); names that the files spell in several ways are aliases.
namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public enum Result
    {
        Cancel,
        Ok,
        OK = Ok,
        Positive = Ok,
        Yes,
        YES = Yes,
        No,
        NO = No,
    }

    public enum ButtonPreset
    {
        Ok,
        Ok_Cancel,
        OK_Cancel = Ok_Cancel,
        YesNo,
        YES_NO = YesNo,
    }

    public enum DialogIcon
    {
        None,
        Info,
        Warning,
        Error,
        Question,
    }
}
