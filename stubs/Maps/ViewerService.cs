// Stand-in for the Maps host's viewer: holds its rotation.
namespace Maps.Plugins.Interfaces.Services
{
    public interface IViewerService
    {
        void RotateViewer(float degrees);
    }

    public class ViewerService : IViewerService
    {
        /// <summary>Gets the viewer's rotation in degrees.</summary>
        public float Rotation { get; private set; }

        public void RotateViewer(float degrees) => Rotation = degrees;
    }
}
