namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    using System;
    using Rendario.Applications.Perseus.Base.Types;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;
    using Maps.Common.Extensions;
    using Maps.Plugins.ViewModels.Validation.Base;

    /// <summary>
    /// View-Model for a single alignment correction based on a lookup table key.
    /// </summary>
    /// <typeparam name="T">Type of the lookup table key on which the alignment correction is based.</typeparam>
    public class AlignmentCorrectionEntryViewModel<T> : ValidationViewModelBase
        where T : IAlignmentCorrectionKey
    {
        private Length? shiftX;
        private Length? shiftY;
        private Angle? rotation;
        private readonly AlignmentCorrection originalCorrection;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentCorrectionEntryViewModel{T}"/> class.
        /// </summary>
        /// <param name="key">The lookup table key belonging to this alignment correction.</param>
        /// <param name="correction">The alignment correction.</param>
        public AlignmentCorrectionEntryViewModel(T key, AlignmentCorrection correction)
        {
            this.Key = key;
            this.originalCorrection = correction;
            // The correction's raw numbers are read as meters and radians, the same units
            // GetAlignmentCorrection writes back.
            this.shiftX = Length.FromMeters(correction.ShiftX);
            this.shiftY = Length.FromMeters(correction.ShiftY);
            this.rotation = Angle.FromRadians(correction.Rotation);

            // The rules are added after the fields are set, so the first evaluation sees the
            // initial values.
            this.CreateValidationRules();
        }

        private void CreateValidationRules()
        {
            // The rule fails when ShiftX is null. The message is a delegate, so the resource is
            // read each time the rule is evaluated.
            this.Rules.Add(
                nameof(this.ShiftX),
                () => Properties.Resources.AlignmentCorrectionEntryViewModel_CreateValidationRules_ValueNotValid,
                () => this.ShiftX != null);
        }

        /// <summary>
        /// Gets the lookup table key.
        /// </summary>
        public T Key { get; private set; }

        /// <summary>
        /// Gets or sets the shift of the alignment correction along the X direction.
        /// </summary>
        public Rendario.Types.Length ShiftX
        {
            get
            {
                // we can't easily convert null RendarioTypes values to C# nullable value types, that is why we use C# conversion method
                return this.shiftX.HasValue ? Maps.Common.Extensions.BaseTypesConversions.ToRendarioType(shiftX.GetValueOrDefault()) : null;
            }

            set
            {
                // IsValid is computed from the fields and has no setter of its own, so it is
                // raised here for bindings to re-read it.
                this.shiftX = AlignmentCorrectionEntryViewModel<T>.FromRendarioType(value);
                this.OnPropertyChanged(nameof(this.IsValid));
                this.OnPropertyChanged(nameof(this.ShiftX));
            }
        }

        private static Length? FromRendarioType(Rendario.Types.Length rendarioLength)
        {
            // A null from the view is stored as "no value" rather than zero. IsValid then turns
            // false, and GetAlignmentCorrection throws until a value is set again.
            if (rendarioLength == null)
            {
                return null;
            }

            // The value is normalized to meters so the stored value does not depend on the
            // caller's unit. For example, 5 mm becomes 0.005 m.
            return Length.FromMeters(rendarioLength.GetValue(Rendario.Types.LinearUnit.Meters));
        }

        private static Angle? FromRendarioType(Rendario.Types.Angle rendarioAngle)
        {
            if (rendarioAngle == null)
            {
                return null;
            }

            // The value is normalized to radians. For example, 180 degrees becomes about 3.1416.
            return Angle.FromRadians(rendarioAngle.GetValue(Rendario.Types.AngleUnit.Radians));
        }

        /// <summary>
        /// Gets or sets the shift of the alignment correction along the Y direction.
        /// </summary>
        public Rendario.Types.Length ShiftY
        {
            get
            {
                // we can't easily convert null RendarioTypes values to C# nullable value types, that is why we use C# conversion method
                return this.shiftY.HasValue ? Maps.Common.Extensions.BaseTypesConversions.ToRendarioType(shiftY.GetValueOrDefault()) : null;
            }

            set
            {
                // As for ShiftX, IsValid is raised because it depends on this field.
                this.shiftY = AlignmentCorrectionEntryViewModel<T>.FromRendarioType(value);
                this.OnPropertyChanged(nameof(this.IsValid));
                this.OnPropertyChanged(nameof(this.ShiftY));
            }
        }

        /// <summary>
        /// Gets or sets the rotation of the alignment correction.
        /// </summary>
        public Rendario.Types.Angle Rotation
        {
            get
            {
                // we can't easily convert null RendarioTypes values to C# nullable value types, that is why we use C# conversion method
                return this.rotation.HasValue ? Maps.Common.Extensions.BaseTypesConversions.ToRendarioType(rotation.GetValueOrDefault()) : null;
            }

            set
            {
                // As for ShiftX, IsValid is raised because it depends on this field.
                this.rotation = AlignmentCorrectionEntryViewModel<T>.FromRendarioType(value);
                this.OnPropertyChanged(nameof(this.IsValid));
                this.OnPropertyChanged(nameof(this.Rotation));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the alignment correction is valid (e.g. all fields contain a value).
        /// </summary>
        public bool IsValid => this.rotation != null && this.shiftX != null && this.shiftY != null;

        /// <summary>
        /// Gets the alignment correction based on the values set in this view-model.
        /// </summary>
        /// <exception cref="Exception">Occurs when one of the values of the alignment correction contains invalid data.</exception>
        /// <returns>The <see cref="AlignmentCorrection"/> object with the data specified in this view-model.</returns>
        public AlignmentCorrection GetAlignmentCorrection()
        {
            // This is the same condition as IsValid, so callers can check IsValid first to avoid
            // this exception.
            if (!this.shiftX.HasValue || !this.shiftY.HasValue || !this.rotation.HasValue)
            {
                throw new Exception(Properties.Resources.AlignmentCorrectionEntryViewModel_GetAlignmentCorrection_ComponentOfAlignmentCorrectionInvalid);
            }

            // The units match the constructor (meters and radians), so an entry that was never
            // edited gives back the values it was created with. For example, a ShiftX of 0.002
            // stays 0.002.
            return new AlignmentCorrection(this.shiftX.Value.Meters, this.shiftY.Value.Meters, this.rotation.Value.Radians);
        }
    }
}
