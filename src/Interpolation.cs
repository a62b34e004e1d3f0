/*
 * Draws up to three focus-point markers on a viewer layer from interpolation data, each a small
 * white ellipse with a white label beside it. ShowFpInterpolation handles each point on its own.
 * If the point has a position, it creates the ellipse and label when needed and moves them. If the
 * position is missing, it destroys any objects it drew before. HideFpInterpolation destroys all
 * six objects. The fields keep the objects between calls, so repeated calls reuse them instead of
 * duplicating them.
 */
using System.Drawing;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    public class Interpolation
    {
        /// <summary>
        /// One serif font of size 10 is shared by the labels of every instance.
        /// </summary>
        private static readonly Font fpLabelFont = new Font(FontFamily.GenericSerif, 10);
        private readonly Pen fpMarkerPen = Pens.White;
        private readonly Brush fpLabelBrush = Brushes.White;
        
        /// <summary>
        /// Each field holds a viewer object while it is shown and null once it is destroyed. Show
        /// uses this to decide between creating and reusing an object, and Hide uses it to avoid
        /// destroying an object twice.
        /// </summary>
        private IEllipseViewerObject ellipseFp1;
        private IEllipseViewerObject ellipseFp2;
        private IEllipseViewerObject ellipseFp3;

        private ILabelViewerObject labelFp1;
        private ILabelViewerObject labelFp2;
        private ILabelViewerObject labelFp3;

        /// <summary>
        /// Used as both ScreenWidth and ScreenHeight, which gives a 10 by 10 ellipse.
        /// </summary>
        private const int FpMarkerSize = 10;

        public void ShowFpInterpolation(IViewerObjectsService viewerObjectsService,
                                        IWdInterpolationData focusInterpolationPositionData, ILayer parentLayer)
        {
            // A null data object counts as all three points missing, so every marker and label
            // drawn before is destroyed.
            if (focusInterpolationPositionData != null && focusInterpolationPositionData.Point1Position != null)
            {
                // The ellipse is created only on the first call where this point is present. Later
                // calls update the existing ellipse, so duplicates do not pile up on the layer.
                if (ellipseFp1 == null)
                    ellipseFp1 = viewerObjectsService.CreateEllipseOnTop(parentLayer);
                // Position, pen, size and visibility are set on every call, not only on creation,
                // so a moved point appears at its new place.
                ellipseFp1.Position = (PointF)focusInterpolationPositionData.Point1Position;
                ellipseFp1.Pen = fpMarkerPen;
                ellipseFp1.ScreenWidth = FpMarkerSize;
                ellipseFp1.ScreenHeight = FpMarkerSize;
                ellipseFp1.Visible = true;
                ellipseFp1.StickWithParent = false;

                if (labelFp1 == null)
                    labelFp1 = viewerObjectsService.CreateLabelOnTop(parentLayer);
                // The label is anchored at the ellipse's position and offset by (0, 5) in screen
                // units, so it stays next to its marker.
                labelFp1.Position = ellipseFp1.Position;
                labelFp1.ScreenDisplacement = new Point(0, 5);
                labelFp1.Font = fpLabelFont;
                labelFp1.Brush = fpLabelBrush;
                labelFp1.Text = "Focus Point 1";
                labelFp1.Visible = true;
                labelFp1.StickWithParent = false;
            }
            else
            {
                // Both objects are set to null after being destroyed, so a later call with this
                // point present creates fresh ones.
                if (ellipseFp1 != null)
                {
                    viewerObjectsService.DestroyEllipse(ellipseFp1);
                    ellipseFp1 = null;
                }
                if (labelFp1 != null)
                {
                    viewerObjectsService.DestroyLabel(labelFp1);
                    labelFp1 = null;
                }
            }

            // Point 2 goes through the same create, update or destroy steps as point 1,
            // independently of the other points. For example, data with only Point2Position set
            // shows the second marker and removes the first and third.
            if (focusInterpolationPositionData != null && focusInterpolationPositionData.Point2Position != null)
            {
                if (ellipseFp2 == null)
                    ellipseFp2 = viewerObjectsService.CreateEllipseOnTop(parentLayer);
                ellipseFp2.Position = (PointF) focusInterpolationPositionData.Point2Position;
                ellipseFp2.Pen = fpMarkerPen;
                ellipseFp2.ScreenWidth = FpMarkerSize;
                ellipseFp2.ScreenHeight = FpMarkerSize;
                ellipseFp2.Visible = true;
                ellipseFp2.StickWithParent = false;

                if (labelFp2 == null)
                    labelFp2 = viewerObjectsService.CreateLabelOnTop(parentLayer);
                labelFp2.Position = ellipseFp2.Position;
                labelFp2.ScreenDisplacement = new Point(0, 5);
                labelFp2.Font = fpLabelFont;
                labelFp2.Brush = fpLabelBrush;
                labelFp2.Text = "Focus Point 2";
                labelFp2.Visible = true;
                labelFp2.StickWithParent = false;
            }
            else
            {
                if (ellipseFp2 != null)
                {
                    viewerObjectsService.DestroyEllipse(ellipseFp2);
                    ellipseFp2 = null;
                }
                if (labelFp2 != null)
                {
                    viewerObjectsService.DestroyLabel(labelFp2);
                    labelFp2 = null;
                }
            }

            if (focusInterpolationPositionData != null && focusInterpolationPositionData.Point3Position != null)
            {
                if (ellipseFp3 == null)
                    ellipseFp3 = viewerObjectsService.CreateEllipseOnTop(parentLayer);
                ellipseFp3.Position = (PointF)focusInterpolationPositionData.Point3Position;
                ellipseFp3.Pen = fpMarkerPen;
                ellipseFp3.ScreenWidth = FpMarkerSize;
                ellipseFp3.ScreenHeight = FpMarkerSize;
                ellipseFp3.Visible = true;
                ellipseFp3.StickWithParent = false;

                if (labelFp3 == null)
                    labelFp3 = viewerObjectsService.CreateLabelOnTop(parentLayer);
                labelFp3.Position = ellipseFp3.Position;
                labelFp3.ScreenDisplacement = new Point(0, 5);
                labelFp3.Font = fpLabelFont;
                labelFp3.Brush = fpLabelBrush;
                labelFp3.Text = "Focus Point 3";
                labelFp3.Visible = true;
                labelFp3.StickWithParent = false;
            }
            else
            {
                if (ellipseFp3 != null)
                {
                    viewerObjectsService.DestroyEllipse(ellipseFp3);
                    ellipseFp3 = null;
                }
                if (labelFp3 != null)
                {
                    viewerObjectsService.DestroyLabel(labelFp3);
                    labelFp3 = null;
                }
            }
        }

        public void HideFpInterpolation(IViewerObjectsService viewerObjectsService)
        {
            // Each object is destroyed only if it is present, so a second call, or a call before
            // any Show, does nothing.
            if (ellipseFp1 != null)
            {
                viewerObjectsService.DestroyEllipse(ellipseFp1);
                ellipseFp1 = null;
            }
            if (labelFp1 != null)
            {
                viewerObjectsService.DestroyLabel(labelFp1);
                labelFp1 = null;
            }

            if (ellipseFp2 != null)
            {
                viewerObjectsService.DestroyEllipse(ellipseFp2);
                ellipseFp2 = null;
            }
            if (labelFp2 != null)
            {
                viewerObjectsService.DestroyLabel(labelFp2);
                labelFp2 = null;
            }

            if (ellipseFp3 != null)
            {
                viewerObjectsService.DestroyEllipse(ellipseFp3);
                ellipseFp3 = null;
            }
            if (labelFp3 != null)
            {
                viewerObjectsService.DestroyLabel(labelFp3);
                labelFp3 = null;
            }
        }
    }
}
