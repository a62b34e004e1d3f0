/*
 * Shows the write message, then passes tileSetModel.WriteToMicroscopeState as the task and
 * CloseWriteToMessage as the second action to backgroundTask.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public abstract partial class TileSetViewModelTemEftemBase
    {
        private void WriteAcqParamsToMicroscopeState()
        {
            ShowWriteToMessage();
            backgroundTask.RunBackgroundTask(tileSetModel.WriteToMicroscopeState, CloseWriteToMessage);
        }
    }
}
