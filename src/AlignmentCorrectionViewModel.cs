/*
 * Lets one TEM alignment correction be edited as text. The constructor formats the stored shifts,
 * and the rotation converted from radians to degrees, into strings and passes them through the
 * public setters. Each setter parses the input back into a Length or Angle, sets a per-field
 * validity flag, and throws ValidationException on empty or unparsable text. IsValid combines
 * those flags, and GetAlignmentCorrection turns the parsed values back into meters and radians.
 * Parsing and formatting all run inside an invariant-culture block.
 */
namespace Rendario.Applications.Perseus.Plugin.TEM.ViewModels
{
    using System;
    using Rendario.Applications.Perseus.Plugin.TEM.Manager;
    using Rendario.Types;
    using Maps.Common.Utils;
    using Maps.LoggingService;
    using Maps.Plugins.ViewModels;

    /// <summary>
    /// Specifies a ViewModel for a single alignment correction used within the alignment correction manager.
    /// </summary>
    public class AlignmentCorrectionViewModel : ViewModelBase
    {
        private Length shiftX;
        /// <summary>
        /// Both shift flags start false and only turn true when a setter parses successfully, which
        /// the constructor triggers. The rotation flag starts true.
        /// </summary>
        private bool isShiftXValid, isShiftYValid;
        private Length shiftY;
        private Angle rotation;
        private bool isRotationValid = true, areAlignmentCorrectionsValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentCorrectionViewModel"/> class.
        /// </summary>
        /// <param name="key">lookup table key</param>
        /// <param name="correction">correction</param>
        public AlignmentCorrectionViewModel(MagnificationKeyTem key, AlignmentCorrection correction)
        {
            // The values go through the public setters rather than the fields, so the constructor
            // also sets the validity flags and raises change notifications.
            using (CultureBlock.UseInvariantCulture())
            {
                this.Key = key;

                this.MagnificationMode = key.MagnificationMode;
                this.Magnification = key.MagnificationValue;

                // If the formatted text fails to parse, the setter's ValidationException
                // propagates out of the constructor.
                this.ShiftX = new Length(correction.ShiftX).ToString("F2");
                this.ShiftY = new Length(correction.ShiftY).ToString("F2");
                // The rotation is rounded to two decimals in degrees before it is parsed back. For
                // example, 0.5 rad becomes "28.65", which GetAlignmentCorrection later returns as
                // about 0.500037 rad.
                this.Rotation = new Angle(correction.Rotation, AngleUnit.Radians).GetValue(AngleUnit.Degrees).ToString("F2");
            }
        }

        /// <summary>
        /// Gets the lookup table key for this alignment correction.
        /// </summary>
        public MagnificationKeyTem Key { get; private set; }

        /// <summary>
        /// Gets or sets the the magnification mode to display.
        /// </summary>
        public MagnificationModeTem MagnificationMode { get; set; }

        /// <summary>
        /// Gets or sets the the magnification value to display.
        /// </summary>
        public int Magnification { get; set; }

        /// <summary>
        /// Gets or sets the the alignment correction shift in x to display.
        /// </summary>
        public string ShiftX
        {
            get
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    // An invalid field reads as an empty string. GetAlignmentCorrection relies on
                    // this to detect invalid fields.
                    return this.isShiftXValid ? this.shiftX.ToString() : string.Empty;
                }
            }

            set
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // The flag is cleared before throwing, so IsValid turns false even though
                        // the field keeps its last successfully parsed Length.
                        this.isShiftXValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_ShiftX_XShiftValueRequired);
                    }

                    Length shiftValue;
                    try
                    {
                        // Any exception from parsing the text is mapped to a ValidationException
                        // with a generic invalid-input message.
                        shiftValue = new Length(value);
                    }
                    catch (Exception)
                    {
                        this.isShiftXValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_InvalidInput);
                    }

                    // The value is stored and marked valid before the notifications, so listeners
                    // that read IsValid or ShiftX see the new state.
                    this.shiftX = shiftValue;
                    this.isShiftXValid = true;
                    this.OnPropertyChanged(nameof(this.IsValid));
                    this.OnPropertyChanged(nameof(this.ShiftX));
                }
            }
        }

        /// <summary>
        /// Gets or sets the the alignment correction shift in y to display.
        /// </summary>
        public string ShiftY
        {
            get
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    // Shifts display through Length.ToString(), while the constructor's initial
                    // text uses the "F2" format.
                    return this.isShiftYValid ? this.shiftY.ToString() : string.Empty;
                }
            }

            set
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    // Mirrors ShiftX: an empty value clears the flag, notifies IsValid, and
                    // throws.
                    if (string.IsNullOrEmpty(value))
                    {
                        this.isShiftYValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_ShiftY_YShiftValueRequired);
                    }

                    Length shiftValue;
                    try
                    {
                        // Parse failures clear the flag and are rethrown as ValidationException,
                        // the same as for ShiftX.
                        shiftValue = new Length(value);
                    }
                    catch (Exception)
                    {
                        this.isShiftYValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_InvalidInput);
                    }

                    this.shiftY = shiftValue;
                    this.isShiftYValid = true;
                    this.OnPropertyChanged(nameof(this.IsValid));
                    this.OnPropertyChanged(nameof(this.ShiftY));
                }
            }
        }

        /// <summary>
        /// Gets or sets the the alignment correction rotation  to display.
        /// </summary>
        public string Rotation
        {
            get
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    // Unlike the shifts, the rotation is always shown in degrees with two
                    // decimals, taken from the stored Angle.
                    return this.isRotationValid ? this.rotation.GetValue(AngleUnit.Degrees).ToString("F2") : string.Empty;
                }
            }

            set
            {
                using (CultureBlock.UseInvariantCulture())
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        this.isRotationValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_Rotation_ScanOrientationRequired);
                    }

                    double parsedDouble;
                    // The text is read as a plain number of degrees, with no unit suffix. For
                    // example, "1.5" becomes 1.5°.
                    if (!double.TryParse(value, out parsedDouble))
                    {
                        this.isRotationValid = false;
                        this.OnPropertyChanged(nameof(this.IsValid));
                        throw new ValidationException(Properties.Resources.AlignmentCorrectionViewModel_InvalidInput);
                    }

                    // The angle is stored in degrees and converted to radians only in
                    // GetAlignmentCorrection.
                    this.rotation = new Angle(parsedDouble, AngleUnit.Degrees);
                    this.isRotationValid = true;
                    this.OnPropertyChanged(nameof(this.IsValid));
                    this.OnPropertyChanged(nameof(this.Rotation));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data set is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Every flag must be true. A single failed edit in any field makes the whole entry
                // invalid until that field is set successfully.
                return this.isRotationValid && this.areAlignmentCorrectionsValid && this.isShiftXValid && this.isShiftYValid;
            }
        }

        /// <summary>
        /// Gets the alignment correction of this ViewModel.
        /// </summary>
        /// <returns>The alignment correction.</returns>
        public AlignmentCorrection GetAlignmentCorrection()
        {
            // The check goes through the string getters, which return empty exactly when a field's
            // validity flag is false.
            if (string.IsNullOrEmpty(this.ShiftX) || string.IsNullOrEmpty(this.ShiftY) || string.IsNullOrEmpty(this.Rotation))
            {
                // Reaching this throw means at least one field's last assignment failed.
                throw new Exception(Properties.Resources.AlignmentCorrectionViewModel_GetAlignmentCorrection_InvalidField);
            }

            // The units are converted to meters and radians here, because AlignmentCorrection
            // takes those units (as the constructor's reading of correction.Rotation as radians
            // shows).
            return new AlignmentCorrection(this.shiftX.GetValue(LinearUnit.Meters), this.shiftY.GetValue(LinearUnit.Meters), this.rotation.GetValue(AngleUnit.Radians));
        }
    }
}
