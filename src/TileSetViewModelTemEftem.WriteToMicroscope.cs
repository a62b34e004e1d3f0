/*
 * Shows the write message, then hands the tile set model's WriteToMicroscopeState and
 * CloseWriteToMessage to the background task runner.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public partial class TileSetViewModelTemEftem
    {
        private void WriteAcqParamsToMicroscopeState()
        {
            ShowWriteToMessage();
            backgroundTask.RunBackgroundTask(tileSetModel.WriteToMicroscopeState, CloseWriteToMessage);
        }
    }
}
