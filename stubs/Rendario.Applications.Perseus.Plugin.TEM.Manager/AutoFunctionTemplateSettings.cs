// Stand-in for the plug-in back end's reference to an auto-function template.
using System;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    public class AutoFunctionTemplateSettings
    {
        private readonly string name;

        public AutoFunctionTemplateSettings(string name, Guid guid, InstrumentMode instrumentMode, object acquisitionParameters)
        {
            this.name = name;
            Guid = guid;
        }

        public Guid Guid { get; }

        public override string ToString() => name;
    }
}
