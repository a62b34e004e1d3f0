// Stand-in for the plug-in back end's camera models: hold each camera's settings and raise CameraChanged when one changes.
using System;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public interface ICameraModel
    {
        event EventHandler CameraChanged;

        string CameraName { get; }

        bool IsSelected { get; }
    }

    public interface ICetaCameraModel : ICameraModel
    {
        bool NoiseReduction { get; set; }

        int FramesSummed { get; set; }
    }

    public interface IFalconEcCameraModel : ICameraModel
    {
        bool ElectronCounting { get; set; }

        bool AlignIntegratedImage { get; set; }

        bool IsAlignIntegratedImageSupported { get; }
    }

    public interface IBioQuantumCameraModel : ICameraModel
    {
        bool ElectronCounting { get; set; }
    }

    public class CameraModel : ICameraModel
    {
        private readonly string cameraName;
        private bool isSelected;

        public CameraModel(string cameraName)
        {
            this.cameraName = cameraName;
        }

        public event EventHandler CameraChanged;

        public string CameraName => cameraName;

        public bool IsSelected
        {
            get => isSelected;
            set => Set(ref isSelected, value);
        }

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            CameraChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class CetaCameraModel : CameraModel, ICetaCameraModel
    {
        private bool noiseReduction;
        private int framesSummed = 1;

        public CetaCameraModel(string cameraName)
            : base(cameraName)
        {
        }

        public bool NoiseReduction
        {
            get => noiseReduction;
            set => Set(ref noiseReduction, value);
        }

        public int FramesSummed
        {
            get => framesSummed;
            set => Set(ref framesSummed, value);
        }
    }

    public class FalconEcCameraModel : CameraModel, IFalconEcCameraModel
    {
        private bool electronCounting;
        private bool alignIntegratedImage;

        public FalconEcCameraModel(string cameraName, bool isAlignIntegratedImageSupported)
            : base(cameraName)
        {
            IsAlignIntegratedImageSupported = isAlignIntegratedImageSupported;
        }

        public bool ElectronCounting
        {
            get => electronCounting;
            set => Set(ref electronCounting, value);
        }

        public bool AlignIntegratedImage
        {
            get => alignIntegratedImage;
            set => Set(ref alignIntegratedImage, value);
        }

        public bool IsAlignIntegratedImageSupported { get; }
    }

    public class BioQuantumCameraModel : CameraModel, IBioQuantumCameraModel
    {
        private bool electronCounting;

        public BioQuantumCameraModel(string cameraName)
            : base(cameraName)
        {
        }

        public bool ElectronCounting
        {
            get => electronCounting;
            set => Set(ref electronCounting, value);
        }
    }
}
