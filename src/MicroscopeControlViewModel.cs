/*
 * Keeps the microscope manager, TEM application settings and plugin descriptor given to its
 * constructor in private read-only fields; the class declares no other members beyond what it
 * inherits from ViewModelBase.
 */
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	public class MicroscopeControlViewModel : ViewModelBase
	{
		private readonly IPluginDescriptor pluginDescriptor;
		private readonly Maps.Plugins.Interfaces.IMicroscopeManager microscopeManager;
		private readonly TemAppSettings temAppSettings;

		public MicroscopeControlViewModel(Maps.Plugins.Interfaces.IMicroscopeManager microscopeManager, TemAppSettings temAppSettings, IPluginDescriptor pluginDescriptor)
		{
			this.microscopeManager = microscopeManager;
			this.pluginDescriptor = pluginDescriptor;
			this.temAppSettings = temAppSettings;
		}
	}
}
