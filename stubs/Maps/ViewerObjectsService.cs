// Stand-in for the Maps host's viewer-objects service: holds the shapes and labels drawn on top of layers.
using System.Collections.Generic;
using System.Drawing;

namespace Maps.Plugins.Interfaces
{
    /// <summary>Positions of the focus (working distance) points of a tile set; null where a point is not set.</summary>
    public interface IWdInterpolationData
    {
        PointF? Point1Position { get; }

        PointF? Point2Position { get; }

        PointF? Point3Position { get; }
    }

    public interface IViewerObject
    {
        PointF Position { get; set; }

        bool Visible { get; set; }

        bool StickWithParent { get; set; }
    }

    public interface IEllipseViewerObject : IViewerObject
    {
        Pen Pen { get; set; }

        float ScreenWidth { get; set; }

        float ScreenHeight { get; set; }
    }

    public interface ILabelViewerObject : IViewerObject
    {
        Point ScreenDisplacement { get; set; }

        Font Font { get; set; }

        Brush Brush { get; set; }

        string Text { get; set; }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface IViewerObjectsService
    {
        IEllipseViewerObject CreateEllipseOnTop(ILayer parentLayer);

        ILabelViewerObject CreateLabelOnTop(ILayer parentLayer);

        void DestroyEllipse(IEllipseViewerObject ellipse);

        void DestroyLabel(ILabelViewerObject label);
    }

    public class ViewerObjectsService : IViewerObjectsService
    {
        /// <summary>Gets the objects on the viewer with the layer each was put on.</summary>
        public Dictionary<IViewerObject, ILayer> Objects { get; } = new Dictionary<IViewerObject, ILayer>();

        public IEllipseViewerObject CreateEllipseOnTop(ILayer parentLayer) => Add(new EllipseViewerObject(), parentLayer);

        public ILabelViewerObject CreateLabelOnTop(ILayer parentLayer) => Add(new LabelViewerObject(), parentLayer);

        public void DestroyEllipse(IEllipseViewerObject ellipse) => Objects.Remove(ellipse);

        public void DestroyLabel(ILabelViewerObject label) => Objects.Remove(label);

        private T Add<T>(T viewerObject, ILayer parentLayer)
            where T : IViewerObject
        {
            Objects.Add(viewerObject, parentLayer);
            return viewerObject;
        }

        private class EllipseViewerObject : IEllipseViewerObject
        {
            public PointF Position { get; set; }

            public bool Visible { get; set; }

            public bool StickWithParent { get; set; }

            public Pen Pen { get; set; }

            public float ScreenWidth { get; set; }

            public float ScreenHeight { get; set; }
        }

        private class LabelViewerObject : ILabelViewerObject
        {
            public PointF Position { get; set; }

            public bool Visible { get; set; }

            public bool StickWithParent { get; set; }

            public Point ScreenDisplacement { get; set; }

            public Font Font { get; set; }

            public Brush Brush { get; set; }

            public string Text { get; set; }
        }
    }
}
