/*
 * Tests that auto-function mode selection items show the right names and decide, through CanServe,
 * whether they match a given AutoFunctionSettings. The first test covers items for a fixed mode:
 * each serves settings of its own mode only. The second covers an item built on a custom tile
 * list. It serves settings only when their mode is Custom and their SelectedTileListGuid equals
 * its list's Guid. It follows the list's renames until it is disposed.
 */
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions;
using Rendario.Applications.Perseus.Plugin.TEM.ViewModels.AutoFunctions;
using Xunit;

namespace Tests
{
    public class AutoFunctionModeItemsTests
    {
        [Fact]
        public void ModeItemsAreNamedAndServeTheSettingsOfTheirMode()
        {
            var everyTile = new AfModeSelectionItem(AutoFunctionMode.EveryTile);
            var none = new AfModeSelectionItem(AutoFunctionMode.Unused);
            var settings = new AutoFunctionSettings { Mode = AutoFunctionMode.EveryTile };

            // The EveryTile item's text is checked through ToString, while the other two items are
            // checked through DisplayName.
            Assert.Equal("Every tile", everyTile.ToString());
            Assert.Equal("None", none.DisplayName);
            Assert.Equal("First tile", new AfModeSelectionItem(AutoFunctionMode.FirstTile).DisplayName);
            Assert.True(everyTile.CanServe(settings));
            Assert.False(none.CanServe(settings));
        }

        [Fact]
        public void CustomListItemServesItsOwnListAndFollowsItsName()
        {
            var list = new SelectedTileList(Guid.NewGuid(), "Custom List 1");
            var item = new AfCustomModeSelectionItem(list);
            var names = new List<string>();
            // The handler records the item's DisplayName at each event, not the event's property
            // name, so names lists what the item shows after each change.
            item.PropertyChanged += (_, e) => names.Add(item.DisplayName);
            var settings = new AutoFunctionSettings { Mode = AutoFunctionMode.Custom, SelectedTileListGuid = list.Guid };

            Assert.True(item.CanServe(settings));
            // The ellipsis item does not serve these settings, even though their mode is Custom
            // and a list Guid is set.
            Assert.False(new AfEllipsisModeSelectionItem().CanServe(settings));
            Assert.Equal("Custom tile list...", new AfEllipsisModeSelectionItem().DisplayName);
            settings.SelectedTileListGuid = Guid.NewGuid();
            Assert.False(item.CanServe(settings));
            settings.SelectedTileListGuid = list.Guid;
            settings.Mode = AutoFunctionMode.FirstTile;
            Assert.False(item.CanServe(settings));

            list.Name = "Edges";
            // Exactly one event reaches the handler for the rename, and by then DisplayName
            // already holds the new name.
            Assert.Equal(new[] { "Edges" }, names);

            // After Dispose the item no longer reacts to renames of the list, so names keeps its
            // single entry.
            item.Dispose();
            list.Name = "Corners";
            Assert.Single(names);
        }
    }
}
