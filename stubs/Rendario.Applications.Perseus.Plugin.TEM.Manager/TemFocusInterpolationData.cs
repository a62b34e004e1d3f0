// Stand-in for the plug-in back end's positions of a TEM tile set's focus points.
using System.Drawing;
using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public class TemFocusInterpolationData : IWdInterpolationData
    {
        public PointF? Point1Position { get; set; }

        public PointF? Point2Position { get; set; }

        public PointF? Point3Position { get; set; }
    }
}
