/*
 * Tests the microscope, acquisition and snapshot settings pages on their import, edit and apply
 * cycle. ImportSettings loads the stored values into the page, edits mark it dirty, and Apply
 * writes them back and clears IsDirty. The constructor resets the static TemConfiguration.Current
 * and seeds snapshot values for TEM, EFTEM and STEM. It also gives the microscope the detectors
 * "HAADF" and "BF", and registers two TEM templates and one STEM template, with "Fine" selected as
 * the TEM autofocus default. Bad input is rejected by setters with ValidationException; a missing
 * stored value makes getters throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using Rendario.Applications.AutoFunctions.Datamodel;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.TEM.Manager;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.MicroscopeAbstraction;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels;
using Rendario.Types;
using Xunit;

namespace Tests
{
    public class SettingsPagesTests
    {
        private readonly Microscope microscope = new Microscope { InstrumentMode = InstrumentMode.Tem };
        private readonly TemAppSettings settings = new TemAppSettings();
        private readonly TileSetTemplatesService tileSetTemplates = new TileSetTemplatesService();
        private readonly AutoFunctionsDefaultTemplatesModel templates;
        private readonly TileSetTemplate fast = Template("Fast", InstrumentMode.Tem);
        private readonly TileSetTemplate fine = Template("Fine", InstrumentMode.Tem);
        private readonly TileSetTemplate stemTemplate = Template("Probe", InstrumentMode.Stem);

        public SettingsPagesTests()
        {
            // The configuration is static and shared, so replacing it per test keeps one test's
            // microscope-page edits from reaching the next.
            TemConfiguration.Current = new TemConfiguration();
            settings.SnapshotAcquisitionParameters.ExposureTime = 0.5;
            settings.SnapshotEftemAcquisitionParameters.ExposureTime = 1;
            settings.SnapshotStemAcquisitionParameters.DwellTime = 2e-6;
            settings.SnapshotStemAcquisitionParameters.Resolution = new ScanResolution(1024, 1024);
            settings.SnapshotStemAcquisitionParameters.StemDetectorName = "HAADF";
            microscope.AcquisitionStem.CurrentAvailableStemDetectorNames.Add("HAADF");
            microscope.AcquisitionStem.CurrentAvailableStemDetectorNames.Add("BF");
            templates = new AutoFunctionsDefaultTemplatesModel(tileSetTemplates, new TemTileLayerManager(new LayerDataCache<AcquisitionParametersStem>()));
            // Templates must be registered before one is selected on the next line.
            tileSetTemplates.SetTemplates(fast, fine, stemTemplate);
            // In the model's list, index 1 is "Fine"; the page's own list adds a Guid.Empty entry
            // in front.
            templates.SelectedTemplatesTem.AutoFocusTemplateSettings = templates.TemTemplates[1];
        }

        /// <summary>
        /// The mode is stored as a string through the converter, and each template gets its own
        /// empty TileLayer.
        /// </summary>
        private static TileSetTemplate Template(string name, InstrumentMode mode) =>
            new TileSetTemplate { DisplayName = name, Mode = InstrumentModeConverter.InstrumentModeToString(mode), TileLayer = new TileLayer() };

        private AcquisitionSettingsViewModel ImportedAcquisitionPage()
        {
            var page = new AcquisitionSettingsViewModel(settings, microscope, templates);
            // A new page holds no stored values until ImportSettings runs.
            page.ImportSettings();
            return page;
        }

        [Fact]
        public void MicroscopePageEditsACopyImportRevertsItAndApplySavesReloadsAndRefreshesTheStage()
        {
            var stage = new Stage();
            var page = new MicroscopeSettingsViewModel(stage);
            page.UseBacklashCorrection = true;
            // Import overwrites the earlier edit with the stored false and leaves the page clean.
            page.ImportSettings();
            Assert.False(page.UseBacklashCorrection);
            Assert.False(page.IsDirty);

            page.UseBacklashCorrection = true;
            page.IgnoreAutoFunctionErrors = true;
            page.AutoFunctionErrorDialogTimeout = 30;
            // Angles are entered as strings in degrees.
            page.StemScanOrientationCorrection = "1.5";
            page.StageAxisAngleCorrection = "-2";
            page.BeamBlankerUnblankSettingTime = new Dwell(0.5);
            // Holds the stored object. It is still unchanged before Apply, which shows the page
            // edits a copy, and it is updated in place by Apply.
            var saved = TemConfiguration.Current.MicroscopeSettings;
            Assert.True(page.IsDirty);
            Assert.False(saved.UseStageBacklashCorrection);

            // The microscope and snapshot pages return Applied, while the acquisition page returns
            // Success.
            Assert.Equal(ApplySettingsResult.Applied, page.Apply());
            Assert.False(page.IsDirty);
            Assert.True(saved.IgnoreAutoFunctionErrors);
            Assert.Equal(30, saved.AutoFunctionErrorDialogTimeout);
            Assert.Equal(1.5, saved.StemScanOrientationCorrection.Degrees, 9);
            Assert.Equal(-2, saved.StageAxisAngleCorrection.Degrees, 9);
            Assert.Equal(0.5, saved.BeamBlankerUnblankSettingTime, 9);
            // Apply also pushes the backlash setting to the Stage given to the page.
            Assert.True(stage.UsesBacklashCorrection);
        }

        [Theory]
        [InlineData("orientation", "", "The scan orientation is required.")]
        [InlineData("orientation", "abc", "Input is not valid.")]
        [InlineData("axis", "", "The stage axis angle is required.")]
        [InlineData("axis", "5.5", "The stage axis angle must be between -5 and 5 degrees.")]
        [InlineData("unblank", "0.05", "The beam blanker unblank setting time must be between 0.1 and 30 seconds.")]
        public void MicroscopePageRejectsInputWithItsMessageAndTurnsInvalid(string field, string text, string message)
        {
            var page = new MicroscopeSettingsViewModel(new Stage());
            // The unblank case parses its text as seconds in the invariant culture, so "0.05"
            // falls below the 0.1 s minimum under any locale; "5.5" exceeds the ±5° axis range.
            Action set = field switch
            {
                "orientation" => () => page.StemScanOrientationCorrection = text,
                "axis" => () => page.StageAxisAngleCorrection = text,
                _ => () => page.BeamBlankerUnblankSettingTime = new Dwell(double.Parse(text, CultureInfo.InvariantCulture)),
            };

            Assert.Equal(message, Assert.Throws<ValidationException>(set).Message);
            Assert.False(page.IsValid);
            // Re-importing replaces the rejected input and makes the page valid again.
            page.ImportSettings();
            Assert.True(page.IsValid);
        }

        [Fact]
        public void AcquisitionPageImportsEditsAndAppliesValuesParameterSetsAndTemplates()
        {
            var page = ImportedAcquisitionPage();
            Assert.Equal(0.5, page.ExposureTime.RawValue, 9);
            Assert.Equal(new ScanResolution(1024, 1024), page.SelectedScanResolutionStem.Resolution);
            Assert.Equal("HAADF", page.SelectedStemDetector);
            // The page lists a Guid.Empty entry before the TEM templates; the STEM autoeucentric
            // default was never set, so it shows that entry.
            Assert.Equal(new Guid[] { Guid.Empty, fast.Guid, fine.Guid }, page.TemTemplates.Select(t => t.Guid));
            Assert.Equal(fine.Guid, page.SelectedAutoFocusTemplateTem.Guid);
            Assert.Equal(Guid.Empty, page.SelectedAutoEucentricTemplateStem.Guid);

            page.ExposureTime = new Dwell(0.2);
            page.ExposureTimeEftem = new Dwell(2);
            page.DwellTime = new Dwell(5e-6);
            page.SelectedScanResolutionStem = new ScanResolutionDisplay(new ScanResolution(2048, 2048));
            page.SelectedStemDetector = "BF";
            page.AutoFocusParametersTem.FocusMethod = FocusAdjustmentMethod.SigmaBased;
            // Choosing the Guid.Empty entry is saved as no template, so the saved TEM autofocus
            // template becomes null.
            page.SelectedAutoFocusTemplateTem = page.TemTemplates[0];
            // StemTemplates[1] is "Probe", the only STEM template after the Guid.Empty entry.
            page.SelectedAutoEucentricTemplateStem = page.StemTemplates[1];

            Assert.Equal(ApplySettingsResult.Success, page.Apply());
            Assert.False(page.IsDirty);
            Assert.Equal(0.2, settings.SnapshotAcquisitionParameters.ExposureTime.Value, 9);
            Assert.Equal(2, settings.SnapshotEftemAcquisitionParameters.ExposureTime.Value, 9);
            Assert.Equal(5e-6, settings.SnapshotStemAcquisitionParameters.DwellTime.Value, 12);
            Assert.Equal(new ScanResolution(2048, 2048), settings.SnapshotStemAcquisitionParameters.Resolution);
            Assert.Equal("BF", settings.SnapshotStemAcquisitionParameters.StemDetectorName);
            Assert.Equal(FocusAdjustmentMethod.SigmaBased, settings.DefaultAutoFocusParametersTem.FocusMethod);
            page.AutoFocusParametersTem.FocusMethod = FocusAdjustmentMethod.AxialProjection;
            // Editing the page after Apply leaves the settings alone, so Apply copied the
            // parameter values.
            Assert.Equal(FocusAdjustmentMethod.SigmaBased, settings.DefaultAutoFocusParametersTem.FocusMethod);
            Assert.Null(templates.GetSavedTemplates(InstrumentMode.Tem).AutoFocusTemplateSettings);
            Assert.Equal(stemTemplate.Guid, templates.GetSavedTemplates(InstrumentMode.Stem).AutoEucentricTemplateSettings.Guid);
        }

        [Fact]
        public void AcquisitionPageIsCleanAfterImportUntilAParameterSetChanges()
        {
            var page = ImportedAcquisitionPage();
            Assert.False(page.IsDirty);

            // A change inside a nested parameter set also marks the page dirty.
            page.AutoFocusParametersStem.FocusMethod = FocusAdjustmentMethod.SigmaBased;
            Assert.True(page.IsDirty);
        }

        [Fact]
        public void AcquisitionPageFollowsTheMicroscopeAndTheTemplateModel()
        {
            // "DF4" is not among the microscope's detectors, and the page shows "HAADF" instead.
            settings.SnapshotStemAcquisitionParameters.StemDetectorName = "DF4";
            // The model's index 0 is "Fast", which stays selected after the template list changes
            // below.
            templates.SelectedTemplatesTem.AutoEucentricTemplateSettings = templates.TemTemplates[0];
            var page = ImportedAcquisitionPage();
            Assert.Equal("HAADF", page.SelectedStemDetector);

            microscope.InstrumentMode = InstrumentMode.Stem;
            // The tab index follows the microscope's mode: STEM gives 1 and EFTEM gives 0.
            Assert.Equal(1, page.SelectedTabIndex);
            microscope.InstrumentMode = InstrumentMode.Eftem;
            Assert.Equal(0, page.SelectedTabIndex);

            var added = Template("Added", InstrumentMode.Eftem);
            // "Fine" is dropped and an EFTEM template is added. The eucentric selection "Fast"
            // maps to its instance in the new list, and autofocus, which pointed at "Fine", falls
            // back to the Guid.Empty entry.
            tileSetTemplates.SetTemplates(fast, stemTemplate, added);
            Assert.Equal(new[] { Guid.Empty, added.Guid }, page.EftemTemplates.Select(t => t.Guid));
            Assert.Contains(page.SelectedAutoEucentricTemplateTem, page.TemTemplates);
            Assert.Equal(fast.Guid, page.SelectedAutoEucentricTemplateTem.Guid);
            Assert.Same(page.TemTemplates[0], page.SelectedAutoFocusTemplateTem);
        }

        [Theory]
        [InlineData("tem", "The exposure time is required.")]
        [InlineData("dwell", "The dwell time is required.")]
        [InlineData("resolution", "The scan resolution is required.")]
        public void AcquisitionPageTurnsAModeInvalidWhenItsStoredValueIsMissing(string value, string message)
        {
            var page = ImportedAcquisitionPage();
            // Each case clears one stored value, reads the matching page property, and checks the
            // validity flag for its mode.
            var cases = new Dictionary<string, (Action Clear, Func<object> Read, Func<bool> ModeValid)>
            {
                ["tem"] = (() => settings.SnapshotAcquisitionParameters.ExposureTime = null, () => page.ExposureTime, () => page.IsTEMValid),
                ["dwell"] = (() => settings.SnapshotStemAcquisitionParameters.DwellTime = null, () => page.DwellTime, () => page.IsSTEMValid),
                ["resolution"] = (() => settings.SnapshotStemAcquisitionParameters.Resolution = null, () => page.SelectedScanResolutionStem, () => page.IsSTEMValid),
            };

            cases[value].Clear();
            // The stored value is cleared before re-import, so the page finds it missing.
            page.ImportSettings();
            Assert.Equal(message, Assert.Throws<InvalidOperationException>(cases[value].Read).Message);
            Assert.False(cases[value].ModeValid());
            Assert.False(page.IsValid);
        }

        [Fact]
        public void AcquisitionPageRejectsAnEmptyTimeAndTurnsItsModeInvalid()
        {
            var page = ImportedAcquisitionPage();
            // A null time is rejected here with "Input is not valid."; the snapshot page words the
            // same case "Input was not valid."
            Assert.Equal("Input is not valid.", Assert.Throws<ValidationException>(() => page.ExposureTime = null).Message);
            Assert.False(page.IsTEMValid);
        }

        [Fact]
        public void SnapshotPageImportsEditsAndAppliesTheSnapshotValues()
        {
            var page = new SnapshotSettingsViewModel(settings, microscope);
            page.ImportSettings();
            Assert.Equal(2e-6, page.DwellTime.RawValue, 12);
            page.SelectedStemDetector = "BF";
            Assert.True(page.IsDirty);

            page.ExposureTime = new Dwell(0.1);
            page.ExposureTimeEftem = new Dwell(0.3);
            page.DwellTime = new Dwell(1e-6);
            // The last available resolution is 4096×4096, which is checked after Apply.
            page.SelectedScanResolutionStem = page.AvailableScanResolutions.Last();

            Assert.Equal(ApplySettingsResult.Applied, page.Apply());
            Assert.False(page.IsDirty);
            Assert.Equal(0.1, settings.SnapshotAcquisitionParameters.ExposureTime.Value, 9);
            Assert.Equal(0.3, settings.SnapshotEftemAcquisitionParameters.ExposureTime.Value, 9);
            Assert.Equal(1e-6, settings.SnapshotStemAcquisitionParameters.DwellTime.Value, 12);
            Assert.Equal(new ScanResolution(4096, 4096), settings.SnapshotStemAcquisitionParameters.Resolution);
            Assert.Equal("BF", settings.SnapshotStemAcquisitionParameters.StemDetectorName);
        }

        [Fact]
        public void SnapshotPageChecksMissingStoredValuesAndEmptyInput()
        {
            var page = new SnapshotSettingsViewModel(settings, microscope);
            page.ImportSettings();
            // The stored dwell time is cleared after import, yet the getter throws at once, so the
            // page reads its stored STEM value on each access.
            settings.SnapshotStemAcquisitionParameters.DwellTime = null;
            Assert.Equal("Dwell time is required.", Assert.Throws<InvalidOperationException>(() => page.DwellTime).Message);
            Assert.False(page.IsSTEMValid);
            Assert.Equal("Input was not valid.", Assert.Throws<ValidationException>(() => page.ExposureTime = null).Message);
            Assert.False(page.IsTEMValid);
            // Each mode is validated on its own, so only TEM and STEM turn invalid here.
            Assert.True(page.IsEFTEMValid);
            Assert.False(page.IsValid);

            page.ImportSettings();
            // Re-importing cannot recover a value that is missing from the stored settings.
            Assert.Throws<InvalidOperationException>(() => page.DwellTime);
            Assert.False(page.IsSTEMValid);
        }
    }
}
