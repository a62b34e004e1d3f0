// Stand-in for the Maps host's culture scope: switches the thread to the invariant culture until disposed.
using System;
using System.Globalization;
using System.Threading;

namespace Maps.Common.Utils
{
    public sealed class CultureBlock : IDisposable
    {
        private readonly CultureInfo previous = Thread.CurrentThread.CurrentCulture;

        private CultureBlock(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        public static CultureBlock UseInvariantCulture() => new CultureBlock(CultureInfo.InvariantCulture);

        public void Dispose() => Thread.CurrentThread.CurrentCulture = previous;
    }
}
