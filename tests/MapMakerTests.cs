using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MapMakerTests
{
    private static MapMakerScript Start(params string[] commands)
    {
        MapMakerScript script = Program.BuildScene();
        script.SendMessage("Start");
        foreach (string command in commands)
        {
            Assert.True(Program.Step(script, command));
        }
        return script;
    }

    private static List<string> Tiles(MapMakerScript script) =>
        script.TileParent.Cast<Transform>().Select(t => t.gameObject.name).ToList();

    [Fact]
    public void StartFillsDropdownWithoutBlankAndHidesMarkerAndMenu()
    {
        MapMakerScript script = Start();

        Assert.Equal(new[] { "Select a tile", "Grass", "Wall", "Water" }, script.TileSelectDropDown.options.Select(o => o.text));
        Assert.Equal("Wall", script.TileSelectDropDown.options[2].image.name);
        Assert.False(script.MapTileMarker.activeSelf);
        Assert.False(script.MapEditMenuGO.activeSelf);
    }
}
