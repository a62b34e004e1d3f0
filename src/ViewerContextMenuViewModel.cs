using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.SharedObjects;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;

using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using Type = System.Type;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
	/// <summary>
	/// Implements the ViewModel of the Viewer Context Menu
	/// </summary>
	public class ViewerContextMenuViewModel : ViewModelBase
	{
		private readonly IMicroscopeManager microscopeManager;
		private readonly IMicroscope microscope;
		private readonly ISelectionService selectionService;
		private readonly IDispatcherService dispatcherService;
		private readonly ISystemLockService systemLockService;
		private readonly IViewerService viewerService;
		private readonly IAcquisitionJobDirector jobDirector;
		private readonly ITemTileLayerManager tileLayerManager;
		private readonly ITemTileSetTemplateManager tileSetTemplateManager;
		private readonly TemAppSettings temAppSettings;
		private readonly ILayersManagerService layersManagerService;
		private readonly ILayerDataCache<AcquisitionParametersStem> stemTileLayerDataCache;
		private readonly SnapshotAcquisitionEngine snapshotEngine;

		private bool rotateToTilesetVisible;

		private bool takeSnapshotVisible;

		private bool subTileEnabled;

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewerContextMenuViewModel"/> class.
		/// </summary>
		public ViewerContextMenuViewModel(IMicroscopeManager microscopeManager,
						  IMicroscope microscope,
						  ITemTileLayerManager tileLayerManager,
						  ITemTileSetTemplateManager tileSetTemplateManager,
						  TemAppSettings temAppSettings,
						  ISelectionService selectionService,
						  IDispatcherService dispatcherService,
						  ISystemLockService systemLockService,
						  IViewerService viewerService,
						  IAcquisitionJobDirector jobDirector,
						  SnapshotAcquisitionEngine snapshotEngine,
						  ILayersManagerService layersManagerService ,
						  ILayerDataCache<AcquisitionParametersStem> stemTileLayerDataCache
		)
		{
			this.temAppSettings = temAppSettings;
			this.microscopeManager = microscopeManager;
			this.microscope = microscope;
			this.tileLayerManager = tileLayerManager;
			this.tileSetTemplateManager = tileSetTemplateManager;
			this.selectionService = selectionService;
			this.dispatcherService = dispatcherService;
			this.systemLockService = systemLockService;
			this.viewerService = viewerService;
			this.jobDirector = jobDirector;
			this.snapshotEngine = snapshotEngine;
			this.layersManagerService = layersManagerService;
			this.stemTileLayerDataCache = stemTileLayerDataCache;

			// Each event that can change what the menu offers re-runs UpdateState.
			selectionService.CurrentLayerChanged += EventHandlerUpdateState;
			selectionService.SelectedTilesChanged += EventHandlerUpdateState;
			systemLockService.IsLockedChanged += EventHandlerUpdateState;
			microscope.IsConnectedChanged += EventHandlerUpdateState;
			jobDirector.StateChanged += EventHandlerUpdateState;
			microscope.InstrumentModeChanged += EventHandlerUpdateState;

			// InstrumentModeChanged is handled twice on purpose: once above to refresh the command
			// states, and here to announce IsStemMode.
			microscope.InstrumentModeChanged += Microscope_InstrumentModeChanged;

			// This command has no can-execute check, so it can run whenever the menu offers it.
			RotateViewerToFovCommand = new MapsCommand( _ => { RotateViewerToFov(); }, nameof(RotateViewerToFovCommand));
			TakeSnapshotCommand = new MapsCommand(_ => { snapshotEngine.TakeSnapshotWithoutStageMove(); }, CanTakeSnapshot, nameof(TakeSnapshotCommand));
			// The command parameter must be a string holding an unsigned integer, such as "2". A
			// non-string parameter throws InvalidCastException, and text like "-1" or "abc" makes
			// uint.Parse throw.
			SubTileCommand = new MapsCommand(param => { SubTile(uint.Parse((string)param)); }, () => SubTileEnabled, nameof(SubTileCommand));
			RotateViewerToTileSetCommand = new MapsCommand(_ => { RotateViewerToTileSet(); }, nameof(RotateViewerToTileSetCommand));
		}

		private void Microscope_InstrumentModeChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(IsStemMode));
		}

		/// <summary>
		/// Updates the View Model's state when selection change,
		/// lock state changed or connection state changed
		/// </summary>
		private void EventHandlerUpdateState(object sender, EventArgs e)
		{
			// The update goes through the dispatcher, so UpdateState and its property
			// notifications run there, whatever thread raised the event.
			dispatcherService.BeginInvoke(UpdateState);
		}

		/// <summary>
		/// Updates the View Model's state.
		/// Takes visibility and activation state of buttons
		/// depending on current state
		/// </summary>
		private void UpdateState()
		{
			// Failures are logged and swallowed, so they never reach the event raiser. Any state
			// not yet updated keeps its old value.
			try
			{
				UpdateGeneralCommandStates();
				UpdateLayerSpecificCommandStates();

				var isTileLayer = (selectionService.CurrentLayer as ITileLayer) != null;
				var oneTileSelected = selectionService.SelectedTiles.Count == 1;
				var tileLayer = selectionService.CurrentLayer as ITileLayer;
				// Every condition must hold: a tile layer, exactly one selected tile, a layer the
				// manager serves that is a STEM tile layer, and an active STEM template. The null
				// check short-circuits before the manager is called.
				SubTileEnabled = isTileLayer &&
								 oneTileSelected &&
								 tileLayerManager != null &&
					   tileLayerManager.CanServe(tileLayer) &&
					   tileLayerManager.IsStemTileLayer(tileLayer) &&
					   tileSetTemplateManager.IsActiveTemplateMode(InstrumentMode.Stem);
				// Raised after SubTileEnabled is set, because the command's can-execute reads that
				// property.
				SubTileCommand.RaiseCanExecuteChanged();
			}
			catch (Exception ex)
			{
				Log.Error(this, Properties.Resources.ViewerContextMenuViewModel_UpdateState_ExceptionCaught, ex);
			}
		}

		/// <summary>
		/// All operations which don't depend on the currently selected layer.
		/// </summary>
		private void UpdateGeneralCommandStates()
		{
			TakeSnapshotCommand.RaiseCanExecuteChanged();
			// The snapshot entry is always visible; only its enablement varies, through
			// CanTakeSnapshot.
			TakeSnapshotVisible = true;
		}

		/// <summary>
		/// All operations which depend on the current layer.
		/// </summary>
		private void UpdateLayerSpecificCommandStates()
		{
			var isTileLayer = (selectionService.CurrentLayer as ITileLayer) != null;
			var tileLayer = selectionService.CurrentLayer as ITileLayer;

			var canServe = isTileLayer && tileLayerManager.CanServe(tileLayer);
			// Shown only when the current layer is a tile layer that the tile layer manager
			// serves.
			RotateViewerToTileSetVisible = canServe;
		}

		/// <summary>
		/// Command for rotating the Viewer to the current FOV rotation
		/// </summary>
		public IMapsCommand RotateViewerToFovCommand { get; }

		/// <summary>
		/// Rotates the viewer to the current FOV given by microcsope manager
		/// </summary>
		public void RotateViewerToFov()
		{
			var rotationAngle = microscopeManager.CurrentFov.RotationAngle.ToBaseType();
			// The angle is rounded to one decimal before narrowing to float; for example, 37.46
			// degrees becomes 37.5.
			viewerService.RotateViewer((float) Math.Round(rotationAngle.Degrees, 1));
		}

		/// <summary>
		/// Command for rotating the Viewer to the current TileSet FovRotation
		/// </summary>
		public IMapsCommand RotateViewerToTileSetCommand { get; }

		/// <summary>
		/// Rotates the viewer to the current 
		/// TileSet FOV by retrieving the ScanRotation.
		/// </summary>
		public void RotateViewerToTileSet()
		{
			var tileLayer = selectionService.CurrentLayer as ITileLayer;
			// Does nothing when the current layer is not a tile layer.
			if (tileLayer != null)
			{
				var rotationAngle = tileLayer.ScanRotation.ToBaseType();
				viewerService.RotateViewer((float)Math.Round(rotationAngle.Degrees, 1));
			}
		}

		/// <summary>
		/// Gets a value indicating whether the RotateViewer Command is visible
		/// </summary>
		public bool RotateViewerToTileSetVisible
		{
			get => rotateToTilesetVisible;
			set
			{
				// Unlike the other setters, this one raises PropertyChanged on every set, even
				// when the value is unchanged.
				rotateToTilesetVisible = value;
				OnPropertyChanged();
			}
		}

		private bool CanTakeSnapshot()
		{
			// Disabled while the current layer sits inside a hidden group layer, even if the
			// engine could take a snapshot.
			return snapshotEngine.CanTakeSnapshot() &&
				!layersManagerService.IsLayerInHiddenGroupLayer(selectionService.CurrentLayer);
		}

		/// <summary>
		/// Command for taking a snapshot at the current FOV position
		/// </summary>
		public IMapsCommand TakeSnapshotCommand { get; }

		/// <summary>
		/// Gets a value indicating whether the Take Snapshot is visible for selection
		/// </summary>
		public bool TakeSnapshotVisible
		{
			get => takeSnapshotVisible;
			set
			{
				if (takeSnapshotVisible != value)
				{
					takeSnapshotVisible = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Computed on each read; changes are announced by Microscope_InstrumentModeChanged.
		/// </summary>
		public bool IsStemMode => microscope.InstrumentMode == InstrumentMode.Stem;

		/// <summary>
		/// Gets a value indicating whether SubTileCommand is enabled
		/// </summary>
		public bool SubTileEnabled
		{
			get => subTileEnabled;
			set
			{
				if (subTileEnabled != value)
				{
					subTileEnabled = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Simple MapsCommand that is connected to the method SubTile
		/// </summary>
		public IMapsCommand SubTileCommand { get; }

		/// <summary>
		/// Creates subtiles of selected tile.
		/// </summary>
		/// <param name="count">Number of tiles per event</param>
		public void SubTile(uint count)
		{
			var tileLayer = selectionService.CurrentLayer as ITileLayer;
			// Returns silently when there is no tile layer or it has no parent group. Only a
			// selection that is not exactly one tile is logged.
			if (tileLayer != null
				)
			{
				var tileLayerGroup = layersManagerService.FindParent(tileLayer.Guid);
				if (tileLayerGroup != null)
				{
					var tiles = selectionService.SelectedTiles;
					if (tiles.Count == 1)
					{
						var tile = tiles.First();
						var layer = layersManagerService.CreateSubTiles(tileLayer, tile, count, tileLayerGroup,
							tileLayerManager
						);

						var originalParameter = stemTileLayerDataCache.GetParameters(tileLayer);
						var parameter = stemTileLayerDataCache.GetOrCreateParameters(layer);

						// The copy must come first; ScanFieldOfView is then overwritten with the
						// new layer's tile HFW in meters, so each sub-tile is scanned over its
						// own, smaller field.
						parameter.CopyFrom(originalParameter);
						parameter.ScanFieldOfView = layer.TileHfw.Meters;
						for (var row = 0; row < layer.Rows; row++)
						{
							for (var column = 0; column < layer.Columns; column++)
							{
								// Every tile of the new layer is queued. Note that Tiles is
								// indexed [column, row].
								layer.Tiles[column, row].Queued = true;
							}
						}

						// Selecting the new layer raises CurrentLayerChanged, which refreshes the
						// menu state.
						selectionService.SelectLayer(layer);
					}
					else
					{
						Log.Warning(this,
							string.Format(Properties.Resources.ViewerContextMenuViewModel_SubTile_CallToMethodWasDiscarded,
								nameof(ViewerContextMenuViewModel),
								nameof(SubTile)));
					}
				}
			}
		}
	}
}
