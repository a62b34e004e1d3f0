/*
 * Wraps a ScanResolution so wrappers compare by resolution alone and display as "width x height",
 * e.g. 1024 and 768 give "1024 x 768".
 */
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public struct ScanResolutionDisplay
    {
        public ScanResolutionDisplay(ScanResolution resolution)
        {
            Resolution = resolution;
        }

        public override bool Equals(object obj)
        {
            // Any other object type, including null, is unequal.
            if (obj is ScanResolutionDisplay)
            {
                var compareTo = (ScanResolutionDisplay)obj;
                return Resolution == compareTo.Resolution;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the resolution, matching Equals.
            return Resolution.GetHashCode();
        }

        public ScanResolution Resolution { get;  }

        public string DisplayValue
        {
            get
            {
                return string.Format("{0} x {1}", Resolution.Width, Resolution.Height);
            }
        }
    }
}
