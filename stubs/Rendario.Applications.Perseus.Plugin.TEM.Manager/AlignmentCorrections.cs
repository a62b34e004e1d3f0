// Stand-in for the plug-in back end's alignment corrections: three lookup tables with a saved state, XML import and export.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager
{
    public enum MagnificationModeTem
    {
        LM,
        Mi,
        SA,
    }

    public class AlignmentCorrection
    {
        public AlignmentCorrection(double shiftX, double shiftY, double rotation)
        {
            ShiftX = shiftX;
            ShiftY = shiftY;
            Rotation = rotation;
        }

        /// <summary>Gets the shift along X in meters.</summary>
        public double ShiftX { get; }

        /// <summary>Gets the shift along Y in meters.</summary>
        public double ShiftY { get; }

        /// <summary>Gets the rotation in radians.</summary>
        public double Rotation { get; }
    }

    public interface IAlignmentCorrectionKey
    {
    }

    public abstract class MagnificationKey : IAlignmentCorrectionKey
    {
        protected MagnificationKey(string mode, int magnificationValue)
        {
            Mode = mode;
            MagnificationValue = magnificationValue;
        }

        public string Mode { get; }

        public int MagnificationValue { get; }

        public override bool Equals(object obj) => obj is MagnificationKey other && other.GetType() == GetType() && other.Mode == Mode && other.MagnificationValue == MagnificationValue;

        public override int GetHashCode() => (Mode, MagnificationValue).GetHashCode();

        public override string ToString() => $"{Mode} {MagnificationValue}x";
    }

    public class MagnificationKeyTem : MagnificationKey
    {
        public MagnificationKeyTem(MagnificationModeTem magnificationMode, int magnificationValue)
            : base(magnificationMode.ToString(), magnificationValue)
        {
            MagnificationMode = magnificationMode;
        }

        public MagnificationModeTem MagnificationMode { get; }
    }

    public class MagnificationKeyEftem : MagnificationKey
    {
        public MagnificationKeyEftem(MagnificationModeTem magnificationMode, int magnificationValue)
            : base(magnificationMode.ToString(), magnificationValue)
        {
        }
    }

    public class MagnificationKeyStem : MagnificationKey
    {
        public MagnificationKeyStem(int magnificationValue)
            : base("STEM", magnificationValue)
        {
        }
    }

    public interface IAlignmentCorrectionsLookupTable<TKey>
        where TKey : IAlignmentCorrectionKey
    {
        IAlignmentCorrectionsLookupTable<TKey> Clone();

        IEnumerable<KeyValuePair<TKey, AlignmentCorrection>> GetAll();

        void Update(TKey key, AlignmentCorrection correction);

        void Remove(TKey key);

        /// <summary>Stores the table's entries as the saved corrections.</summary>
        void Save();

        /// <summary>Replaces the table's entries with the saved corrections.</summary>
        void Load();
    }

    public class AlignmentCorrectionsLookupTable<TKey> : IAlignmentCorrectionsLookupTable<TKey>
        where TKey : MagnificationKey
    {
        private readonly Dictionary<TKey, AlignmentCorrection> saved;
        private readonly Func<string, int, TKey> createKey;
        private Dictionary<TKey, AlignmentCorrection> entries;

        internal AlignmentCorrectionsLookupTable(Dictionary<TKey, AlignmentCorrection> saved, Func<string, int, TKey> createKey, bool empty)
        {
            this.saved = saved;
            this.createKey = createKey;
            entries = empty ? new Dictionary<TKey, AlignmentCorrection>() : new Dictionary<TKey, AlignmentCorrection>(saved);
        }

        public IAlignmentCorrectionsLookupTable<TKey> Clone()
        {
            return new AlignmentCorrectionsLookupTable<TKey>(saved, createKey, true) { entries = new Dictionary<TKey, AlignmentCorrection>(entries) };
        }

        public IEnumerable<KeyValuePair<TKey, AlignmentCorrection>> GetAll() => entries.OrderBy(e => e.Key.Mode).ThenBy(e => e.Key.MagnificationValue).ToList();

        public void Update(TKey key, AlignmentCorrection correction) => entries[key] = correction;

        public void Remove(TKey key) => entries.Remove(key);

        public void Save()
        {
            saved.Clear();
            foreach (var entry in entries)
            {
                saved.Add(entry.Key, entry.Value);
            }
        }

        public void Load() => entries = new Dictionary<TKey, AlignmentCorrection>(saved);

        internal XElement ToXml(string name)
        {
            return new XElement(name, GetAll().Select(e => new XElement(
                "Correction",
                new XAttribute("Mode", e.Key.Mode),
                new XAttribute("Magnification", e.Key.MagnificationValue),
                new XAttribute("ShiftX", e.Value.ShiftX),
                new XAttribute("ShiftY", e.Value.ShiftY),
                new XAttribute("Rotation", e.Value.Rotation))));
        }

        internal void ReadXml(XElement table)
        {
            entries = table.Elements("Correction").ToDictionary(
                c => createKey((string)c.Attribute("Mode"), int.Parse((string)c.Attribute("Magnification"), CultureInfo.InvariantCulture)),
                c => new AlignmentCorrection((double)c.Attribute("ShiftX"), (double)c.Attribute("ShiftY"), (double)c.Attribute("Rotation")));
        }
    }

    public interface IAlignmentCorrections
    {
        IAlignmentCorrectionsLookupTable<MagnificationKeyTem> LookupTableTem { get; }

        IAlignmentCorrectionsLookupTable<MagnificationKeyEftem> LookupTableEftem { get; }

        IAlignmentCorrectionsLookupTable<MagnificationKeyStem> LookupTableStem { get; }

        /// <summary>Creates corrections with empty tables that save to the same place as these.</summary>
        IAlignmentCorrections CreateEmptyCopy();

        void Import(string fileName);

        void Export(string fileName);
    }

    public class AlignmentCorrections : IAlignmentCorrections
    {
        private readonly AlignmentCorrectionsLookupTable<MagnificationKeyTem> tem;
        private readonly AlignmentCorrectionsLookupTable<MagnificationKeyEftem> eftem;
        private readonly AlignmentCorrectionsLookupTable<MagnificationKeyStem> stem;
        private readonly Dictionary<MagnificationKeyTem, AlignmentCorrection> savedTem;
        private readonly Dictionary<MagnificationKeyEftem, AlignmentCorrection> savedEftem;
        private readonly Dictionary<MagnificationKeyStem, AlignmentCorrection> savedStem;

        public AlignmentCorrections()
            : this(new Dictionary<MagnificationKeyTem, AlignmentCorrection>(), new Dictionary<MagnificationKeyEftem, AlignmentCorrection>(), new Dictionary<MagnificationKeyStem, AlignmentCorrection>(), false)
        {
        }

        private AlignmentCorrections(
            Dictionary<MagnificationKeyTem, AlignmentCorrection> savedTem,
            Dictionary<MagnificationKeyEftem, AlignmentCorrection> savedEftem,
            Dictionary<MagnificationKeyStem, AlignmentCorrection> savedStem,
            bool empty)
        {
            this.savedTem = savedTem;
            this.savedEftem = savedEftem;
            this.savedStem = savedStem;
            tem = new AlignmentCorrectionsLookupTable<MagnificationKeyTem>(savedTem, (mode, value) => new MagnificationKeyTem((MagnificationModeTem)Enum.Parse(typeof(MagnificationModeTem), mode), value), empty);
            eftem = new AlignmentCorrectionsLookupTable<MagnificationKeyEftem>(savedEftem, (mode, value) => new MagnificationKeyEftem((MagnificationModeTem)Enum.Parse(typeof(MagnificationModeTem), mode), value), empty);
            stem = new AlignmentCorrectionsLookupTable<MagnificationKeyStem>(savedStem, (mode, value) => new MagnificationKeyStem(value), empty);
        }

        public IAlignmentCorrectionsLookupTable<MagnificationKeyTem> LookupTableTem => tem;

        public IAlignmentCorrectionsLookupTable<MagnificationKeyEftem> LookupTableEftem => eftem;

        public IAlignmentCorrectionsLookupTable<MagnificationKeyStem> LookupTableStem => stem;

        public IAlignmentCorrections CreateEmptyCopy() => new AlignmentCorrections(savedTem, savedEftem, savedStem, true);

        public void Import(string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            if (root?.Name != "AlignmentCorrections")
            {
                throw new FormatException($"{fileName} holds no alignment corrections.");
            }

            tem.ReadXml(root.Element("Tem") ?? new XElement("Tem"));
            eftem.ReadXml(root.Element("Eftem") ?? new XElement("Eftem"));
            stem.ReadXml(root.Element("Stem") ?? new XElement("Stem"));
        }

        public void Export(string fileName)
        {
            new XDocument(new XElement("AlignmentCorrections", tem.ToXml("Tem"), eftem.ToXml("Eftem"), stem.ToXml("Stem"))).Save(fileName);
        }
    }
}
