// Stand-in for the Maps host's image data service: adds a snapshot image to the project as a layer.
using System.Collections.Generic;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Plugins.Interfaces
{
    public class StagePosition
    {
        public StagePosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Gets the position in meters.</summary>
        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }

    /// <summary>A field of view: its center, size (meters) and rotation.</summary>
    public class Fov
    {
        public Fov(double x, double y, double width, double height, Rendario.Types.Angle rotationAngle)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            RotationAngle = rotationAngle;
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }

        public double Left => X - (Width / 2);

        public double Right => X + (Width / 2);

        public double Top => Y + (Height / 2);

        public double Bottom => Y - (Height / 2);

        public Rendario.Types.Angle RotationAngle { get; }

        /// <summary>Gets the rotation in degrees.</summary>
        public double Angle => RotationAngle.GetValue(Rendario.Types.AngleUnit.Degrees);
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public interface IImageDataService
    {
        Fov AddSnapshotToProject(string sourceImagePath, string name, StagePosition position, double hfw, Angle rotation);
    }

    public class ImageDataService : IImageDataService
    {
        private readonly LayersManagerService layers;

        public ImageDataService(LayersManagerService layers)
        {
            this.layers = layers;
        }

        /// <summary>Gets the image files added, by the layer that shows each.</summary>
        public Dictionary<ILayer, string> Images { get; } = new Dictionary<ILayer, string>();

        public Fov AddSnapshotToProject(string sourceImagePath, string name, StagePosition position, double hfw, Angle rotation)
        {
            var layer = new Layer { DisplayName = $"{name} Snapshot {Images.Count + 1}" };
            Images.Add(layer, sourceImagePath);
            layers.Add(layer);
            return new Fov(position.X, position.Y, hfw, hfw, new Rendario.Types.Angle(rotation.Radians, Rendario.Types.AngleUnit.Radians));
        }
    }
}
