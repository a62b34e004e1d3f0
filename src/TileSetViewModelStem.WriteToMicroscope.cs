/*
 * Shows the write message, then hands tileSetModelStem.WriteToMicroscopeState and
 * CloseWriteToMessage to the background task runner.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	public partial class TileSetViewModelStem
	{
		private void WriteAcqParamsToMicroscopeStateSetValues()
		{
			ShowWriteToMessage();
			backgroundTask.RunBackgroundTask(tileSetModelStem.WriteToMicroscopeState, CloseWriteToMessage);
		}
	}
}
