// Stand-in for the microscope (a device): holds its state, raises its events when that state changes, and runs its auto-function routines.
using System;
using System.Collections.Generic;
using System.Threading;
using Rendario.Applications.AutoFunctions.BusinessLogic.Tasks;
using Rendario.Applications.Common.Tasks;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction
{
    public interface IMicroscope
    {
        event EventHandler InstrumentModeChanged;

        event EventHandler IsConnectedChanged;

        event EventHandler<EventArgs<TaskExecutionStatus>> AutoEucentricTemEftemExecutionStatusChanged;

        event EventHandler<EventArgs<TaskExecutionStatus>> AutoEucentricStemExecutionStatusChanged;

        event EventHandler<EventArgs<TaskExecutionStatus>> AutoFocusTemEftemExecutionStatusChanged;

        event EventHandler<EventArgs<TaskExecutionStatus>> AutoFocusStemExecutionStatusChanged;

        event EventHandler<CommunicateImageEventArgs> AutoEucentricTemEftemImageAvailable;

        event EventHandler<CommunicateImageEventArgs> AutoEucentricStemImageAvailable;

        event EventHandler<CommunicateImageEventArgs> AutoFocusTemEftemImageAvailable;

        event EventHandler<CommunicateImageEventArgs> AutoFocusStemImageAvailable;

        event EventHandler<EventArgs<List<DefocusPoint>>> StemMeasurementUpdated;

        InstrumentMode InstrumentMode { get; }

        bool IsConnected { get; }

        IColumn Column { get; }

        IAcquisitionTem AcquisitionTem { get; }

        IAcquisitionTem AcquisitionEftem { get; }

        /// <summary>Gets the TEM acquisition part under its older name.</summary>
        IAcquisitionTem Acquisition { get; }

        IAcquisitionStem AcquisitionStem { get; }

        bool IsTemModeAvailable { get; }

        bool IsEftemModeAvailable { get; }

        bool IsStemModeAvailable { get; }

        bool IsModeSupported(InstrumentMode mode);

        void OpenColumnValves();

        /// <summary>Runs the auto-eucentric routine of the mode at the current position, reporting its status as it goes.</summary>
        IAutoFunctionTaskResult RunAutoEucentric(InstrumentMode mode, CancellationToken cancellationToken);
    }

    public class Microscope : IMicroscope
    {
        private InstrumentMode instrumentMode;
        private bool isConnected = true;

        public event EventHandler InstrumentModeChanged;

        public event EventHandler IsConnectedChanged;

        public event EventHandler<EventArgs<TaskExecutionStatus>> AutoEucentricTemEftemExecutionStatusChanged;

        public event EventHandler<EventArgs<TaskExecutionStatus>> AutoEucentricStemExecutionStatusChanged;

        public event EventHandler<EventArgs<TaskExecutionStatus>> AutoFocusTemEftemExecutionStatusChanged;

        public event EventHandler<EventArgs<TaskExecutionStatus>> AutoFocusStemExecutionStatusChanged;

        public event EventHandler<CommunicateImageEventArgs> AutoEucentricTemEftemImageAvailable;

        public event EventHandler<CommunicateImageEventArgs> AutoEucentricStemImageAvailable;

        public event EventHandler<CommunicateImageEventArgs> AutoFocusTemEftemImageAvailable;

        public event EventHandler<CommunicateImageEventArgs> AutoFocusStemImageAvailable;

        public event EventHandler<EventArgs<List<DefocusPoint>>> StemMeasurementUpdated;

        public HashSet<InstrumentMode> SupportedModes { get; } = new HashSet<InstrumentMode> { InstrumentMode.Tem, InstrumentMode.Eftem, InstrumentMode.Stem };

        public InstrumentMode InstrumentMode
        {
            get => instrumentMode;
            set
            {
                instrumentMode = value;
                InstrumentModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = value;
                IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IColumn Column { get; } = new Column();

        public IAcquisitionTem AcquisitionTem { get; } = new AcquisitionTem();

        public IAcquisitionTem AcquisitionEftem { get; } = new AcquisitionTem();

        public IAcquisitionTem Acquisition => AcquisitionTem;

        public IAcquisitionStem AcquisitionStem { get; } = new AcquisitionStem();

        public bool IsTemModeAvailable => IsModeSupported(InstrumentMode.Tem);

        public bool IsEftemModeAvailable => IsModeSupported(InstrumentMode.Eftem);

        public bool IsStemModeAvailable => IsModeSupported(InstrumentMode.Stem);

        /// <summary>Gets or sets why the next auto-eucentric routine fails; null lets it complete.</summary>
        public string AutoEucentricFailure { get; set; }

        public bool IsModeSupported(InstrumentMode mode) => SupportedModes.Contains(mode);

        public void OpenColumnValves() => Column.OpenColumnValves();

        public IAutoFunctionTaskResult RunAutoEucentric(InstrumentMode mode, CancellationToken cancellationToken)
        {
            var statusChanged = mode == InstrumentMode.Stem ? AutoEucentricStemExecutionStatusChanged : AutoEucentricTemEftemExecutionStatusChanged;
            void Report(TaskExecutionStatus status) => statusChanged?.Invoke(this, new EventArgs<TaskExecutionStatus>(status));

            Report(TaskExecutionStatus.Running);
            if (cancellationToken.IsCancellationRequested)
            {
                Report(TaskExecutionStatus.Pausing);
                Report(TaskExecutionStatus.Aborted);
                return new AutoFunctionTaskResult(TaskState.Canceled, "Auto eucentric was stopped.");
            }

            Report(TaskExecutionStatus.Completed);
            return AutoEucentricFailure == null
                ? new AutoFunctionTaskResult(TaskState.Completed, "Auto eucentric completed.")
                : new AutoFunctionTaskResult(TaskState.Failed, AutoEucentricFailure);
        }
    }
}
