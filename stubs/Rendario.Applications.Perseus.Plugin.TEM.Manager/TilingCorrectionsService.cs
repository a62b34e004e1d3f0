// Stand-in for the plug-in back end's tiling corrections: held in memory, read from and written to XML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public enum ProbeModeTem
    {
        Microprobe,
        Nanoprobe,
    }

    public enum MagnificationRange
    {
        Low,
        High,
    }

    public class TilingCorrectionKey
    {
        public TilingCorrectionKey(InstrumentMode instrumentMode, string cameraName, int magnificationValue, ProbeModeTem probeMode, MagnificationRange magnificationRange)
        {
            InstrumentMode = instrumentMode;
            CameraName = cameraName;
            MagnificationValue = magnificationValue;
            ProbeMode = probeMode;
            MagnificationRange = magnificationRange;
        }

        public InstrumentMode InstrumentMode { get; }

        public string CameraName { get; }

        public int MagnificationValue { get; }

        public ProbeModeTem ProbeMode { get; }

        public MagnificationRange MagnificationRange { get; }

        public override bool Equals(object obj) => obj is TilingCorrectionKey other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => $"{InstrumentMode} {CameraName} {MagnificationValue}x {ProbeMode} {MagnificationRange}";
    }

    public class TilingCorrection
    {
        public TilingCorrection(TilingCorrectionKey correctionKey, double scale, Angle angle)
        {
            CorrectionKey = correctionKey;
            Scale = scale;
            Angle = angle;
        }

        public TilingCorrectionKey CorrectionKey { get; }

        public double Scale { get; }

        public Angle Angle { get; }

        public override string ToString() => $"{CorrectionKey}: scale {Scale:0.####}, angle {Angle}";
    }

    public class FileAccessResult
    {
        private FileAccessResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public bool Failure => ErrorMessage != null;

        public string ErrorMessage { get; }

        public static FileAccessResult Success() => new FileAccessResult(null);

        public static FileAccessResult Failed(string errorMessage) => new FileAccessResult(errorMessage);
    }

    public interface ITilingCorrectionsService
    {
        IEnumerable<TilingCorrection> GetCorrections();

        TilingCorrection GetCorrection(TilingCorrectionKey key);

        /// <summary>Adds the correction, replacing the one of the same key.</summary>
        void AddCorrection(TilingCorrectionKey key, double scale, Angle angle, RegistrationQuality quality);

        void SaveCorrections(List<TilingCorrection> corrections);

        (FileAccessResult, List<TilingCorrection>) ReadCorrectionsFromFile(string fileName);

        FileAccessResult WriteCorrectionsToFile(string fileName, List<TilingCorrection> corrections);
    }

    public class TilingCorrectionsService : ITilingCorrectionsService
    {
        private List<TilingCorrection> corrections = new List<TilingCorrection>();

        public IEnumerable<TilingCorrection> GetCorrections() => corrections.ToList();

        public TilingCorrection GetCorrection(TilingCorrectionKey key) => corrections.FirstOrDefault(c => c.CorrectionKey.Equals(key));

        public void AddCorrection(TilingCorrectionKey key, double scale, Angle angle, RegistrationQuality quality)
        {
            corrections.RemoveAll(c => c.CorrectionKey.Equals(key));
            corrections.Add(new TilingCorrection(key, scale, angle));
        }

        public void SaveCorrections(List<TilingCorrection> newCorrections) => corrections = newCorrections.ToList();

        public (FileAccessResult, List<TilingCorrection>) ReadCorrectionsFromFile(string fileName)
        {
            try
            {
                var read = XDocument.Load(fileName).Root.Elements("Correction").Select(c => new TilingCorrection(
                    new TilingCorrectionKey(
                        (InstrumentMode)Enum.Parse(typeof(InstrumentMode), (string)c.Attribute("Mode")),
                        (string)c.Attribute("Camera"),
                        int.Parse((string)c.Attribute("Magnification"), CultureInfo.InvariantCulture),
                        (ProbeModeTem)Enum.Parse(typeof(ProbeModeTem), (string)c.Attribute("ProbeMode")),
                        (MagnificationRange)Enum.Parse(typeof(MagnificationRange), (string)c.Attribute("Range"))),
                    (double)c.Attribute("Scale"),
                    Angle.FromRadians((double)c.Attribute("Angle")))).ToList();
                return (FileAccessResult.Success(), read);
            }
            catch (Exception ex)
            {
                return (FileAccessResult.Failed($"Tiling corrections could not be read from {fileName}: {ex.Message}"), new List<TilingCorrection>());
            }
        }

        public FileAccessResult WriteCorrectionsToFile(string fileName, List<TilingCorrection> toWrite)
        {
            try
            {
                new XDocument(new XElement("TilingCorrections", toWrite.Select(c => new XElement(
                    "Correction",
                    new XAttribute("Mode", c.CorrectionKey.InstrumentMode),
                    new XAttribute("Camera", c.CorrectionKey.CameraName),
                    new XAttribute("Magnification", c.CorrectionKey.MagnificationValue),
                    new XAttribute("ProbeMode", c.CorrectionKey.ProbeMode),
                    new XAttribute("Range", c.CorrectionKey.MagnificationRange),
                    new XAttribute("Scale", c.Scale),
                    new XAttribute("Angle", c.Angle.Radians))))).Save(fileName);
                return FileAccessResult.Success();
            }
            catch (Exception ex)
            {
                return FileAccessResult.Failed($"Tiling corrections could not be written to {fileName}: {ex.Message}");
            }
        }
    }
}
