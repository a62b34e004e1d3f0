namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	public partial class TileSetViewModelStem
	{
		/// <summary>
		/// Writes the tile set's acquisition parameters to the microscope in the background, behind the please-wait dialog.
		/// </summary>
		private void WriteAcqParamsToMicroscopeStateSetValues()
		{
			ShowWriteToMessage();
			backgroundTask.RunBackgroundTask(tileSetModelStem.WriteToMicroscopeState, CloseWriteToMessage);
		}
	}
}
