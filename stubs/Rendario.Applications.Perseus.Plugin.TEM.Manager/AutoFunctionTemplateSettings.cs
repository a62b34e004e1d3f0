// Stand-in for the plug-in back end's reference to an auto-function template.
using System;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    public class AutoFunctionTemplateSettings
    {
        private readonly string name;

        public AutoFunctionTemplateSettings(string name, Guid guid, InstrumentMode instrumentMode, IAcquisitionParameters acquisitionParameters)
        {
            this.name = name;
            Guid = guid;
            InstrumentMode = instrumentMode;
            AcquisitionParameters = acquisitionParameters;
        }

        public Guid Guid { get; }

        public InstrumentMode InstrumentMode { get; }

        /// <summary>Gets the acquisition parameters the template's auto function runs with.</summary>
        public IAcquisitionParameters AcquisitionParameters { get; }

        public override string ToString() => name;
    }
}
