namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public partial class TileSetViewModelTemEftem
    {
        /// <summary>
        /// Writes the tile set's acquisition parameters to the microscope in the background, behind the please-wait dialog.
        /// </summary>
        private void WriteAcqParamsToMicroscopeState()
        {
            ShowWriteToMessage();
            backgroundTask.RunBackgroundTask(tileSetModel.WriteToMicroscopeState, CloseWriteToMessage);
        }
    }
}
