/*
 * Drives MapMakerScript through the same BuildScene and Step calls that the console example uses.
 * It then checks the tile names, angles and sprites under TileParent, the menu and marker state,
 * the camera and the clipboard. Each test starts from a new scene through the Start helper. Names
 * and Tiles read TileParent's children in the order they were added, so the expected strings also
 * fix that order. The stub engine keeps its scene, input, camera and clipboard in static fields,
 * which is why parallel test runs are turned off.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MapMakerTests
{
    /// <summary>
    /// Asserting Step's result makes a mistyped command fail the test instead of passing silently.
    /// </summary>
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

    private static string Names(MapMakerScript script) =>
        string.Join(" ", script.TileParent.Cast<Transform>().Select(t => t.gameObject.name));

    /// <summary>
    /// Each tile reads as name@angle:sprite, with nothing after the colon when the tile has no
    /// sprite.
    /// </summary>
    private static string Tiles(MapMakerScript script) => string.Join(" ", script.TileParent.Cast<Transform>().Select(t =>
        $"{t.gameObject.name}@{t.rotation.eulerAngles.z}:{t.gameObject.GetComponent<SpriteRenderer>().sprite?.name}"));

    [Fact]
    public void StartFillsDropdownWithoutBlankAndHidesMarkerAndMenu()
    {
        MapMakerScript script = Start();

        Assert.Equal(new[] { "Select a tile", "Grass", "Wall", "Water" }, script.TileSelectDropDown.options.Select(o => o.text));
        Assert.Equal("Wall", script.TileSelectDropDown.options[2].image.name);
        Assert.False(script.MapTileMarker.activeSelf);
        Assert.False(script.MapEditMenuGO.activeSelf);
    }

    [Fact]
    public void ClickOnMarkerPlacesBlankPieceAndMarkersOnFreeNeighboursOnly()
    {
        // With the camera at the origin, the stub maps screen (400, 480) to world (0, 3) and (460,
        // 300) to (1, 0), at sixty pixels per unit. The piece at 1,0 replaces that cell's marker,
        // and markers appear at 2,0, 1,1 and 1,-1 but not on the root.
        MapMakerScript script = Start("AddNewTiles", "click 400 480", "click 460 300");

        Assert.Equal("0,0,Z,000 new-1,0 new0,1 new0,-1 1,0,A,000 new2,0 new1,1 new1,-1", Names(script));
        GameObject piece = script.TileParent.Cast<Transform>().ElementAt(4).gameObject;
        Assert.Equal("Piece", piece.tag);
        Assert.Equal("Blank", piece.GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void ClickOnPieceSelectsItButNotTheRootNorWhileEditing()
    {
        // The last click lands at world (0, 0) on the root tile and must leave the menu closed.
        MapMakerScript script = Start("AddNewTiles", "click 460 300", "click 400 300");
        Assert.False(script.MapEditMenuGO.activeSelf);
        Assert.False(script.MapTileMarker.activeSelf);

        Program.Step(script, "click 460 300");
        Assert.True(script.MapEditMenuGO.activeSelf);
        Assert.True(script.MapTileMarker.activeSelf);
        Assert.True(script.MapTileMarker.transform.position == new Vector3(1, 0));

        string before = Names(script);
        // World (2, 0) holds a marker; while the piece's menu is open, clicking it must add
        // nothing.
        Program.Step(script, "click 520 300");
        Assert.Equal(before, Names(script));
    }

    [Fact]
    public void RotateTurnsTheTileAndRewritesOnlyTheNamesLastField()
    {
        // The name's last field takes the argument text while the angle follows it: 090 gives -90,
        // 270 gives 90, and 45 leaves the angle at 0; after confirming, rotation no longer
        // applies.
        MapMakerScript script = Start("AddNewTiles", "click 460 300", "click 460 300", "RotateMapTile 090");
        Assert.Contains("1,0,A,090@-90:", Tiles(script));
        Program.Step(script, "RotateMapTile 270");
        Assert.Contains("1,0,A,270@90:", Tiles(script));
        Program.Step(script, "RotateMapTile 45");
        Assert.Contains("1,0,A,45@0:", Tiles(script));

        Program.Step(script, "ConfirmMapChange");
        Program.Step(script, "RotateMapTile 090");
        Assert.Contains("1,0,A,45@0:", Tiles(script));
    }

    [Fact]
    public void ChosenOptionSetsSpriteAndKeyAndConfirmEndsTheEdit()
    {
        // Option 3 is Water, Key[3], so the piece takes key D and the Water sprite; choosing the
        // placeholder before confirming keeps it.
        MapMakerScript script = Start("AddNewTiles", "click 460 300", "click 460 300", "pick 3", "ChangeMapTile");
        Assert.Contains("1,0,D,000@0:Water", Tiles(script));

        Program.Step(script, "pick 0");
        Program.Step(script, "ConfirmMapChange");
        Assert.Contains("1,0,D,000@0:Water", Tiles(script));
        Assert.False(script.MapEditMenuGO.activeSelf);

        Program.Step(script, "click 460 300");
        Assert.True(script.MapEditMenuGO.activeSelf);
    }

    [Fact]
    public void DeletedTileIsGoneAfterTheFrameAndAMarkerTakesItsCell()
    {
        // The piece is gone once its frame ends, and a marker new1,0 is added at the end of the
        // list in its place.
        MapMakerScript script = Start("AddNewTiles", "click 460 300", "click 460 300", "DeleteMapTile");

        Assert.Equal("0,0,Z,000 new-1,0 new0,1 new0,-1 new2,0 new1,1 new1,-1 new1,0", Names(script));
        Assert.False(script.MapEditMenuGO.activeSelf);
    }

    [Fact]
    public void AddNewTilesPutsMarkersAroundTilesOnlyOnFreeCells()
    {
        // Markers go round both tiles; 1,0 lies between them and gets a single marker, and a
        // second AddNewTiles adds none.
        MapMakerScript script = Start("type |0,0,Z,000|2,0,B,000|", "LoadStringConfirm", "AddNewTiles");
        string expected = "0,0,Z,000 2,0,B,000 new1,0 new-1,0 new0,1 new0,-1 new3,0 new2,1 new2,-1";
        Assert.Equal(expected, Names(script));

        Program.Step(script, "AddNewTiles");
        Assert.Equal(expected, Names(script));
    }

    [Fact]
    public void CameraPansAtOneSpeedInEveryDirectionAndResets()
    {
        // One frame at speed 0.5 moves 0.5 in total, so the diagonal input is normalised rather
        // than moving about 0.71.
        MapMakerScript script = Start("move 1 1");
        Vector3 p = script.CamObject.transform.position;
        Assert.Equal(0.5f, MathF.Sqrt(p.x * p.x + p.y * p.y), 4);
        Assert.Equal(p.x, p.y);

        Program.Step(script, "ResetCamPos");
        Assert.True(script.CamObject.transform.position == new Vector3(0, 0, -20));
    }

    [Fact]
    public void GeneratedStringLeavesMarkersOutAndLoadsBack()
    {
        MapMakerScript script = Start("AddNewTiles", "click 460 300", "click 460 300", "RotateMapTile 090", "ConfirmMapChange", "GenerateString");
        Assert.Equal("|0,0,Z,000|1,0,A,090|", script.TextOutput.text);
        Assert.Equal(script.TextOutput.text, GUIUtility.systemCopyBuffer);

        Program.Step(script, "LoadStringConfirm");
        Assert.Equal("0,0,Z,000@0:Root 1,0,A,090@-90:Blank", Tiles(script));

        // The last entry repeats the root's cell, and generating keeps all three entries in load
        // order.
        Start("type |0,0,Z,000|2,0,B,000|0,0,A,000|", "LoadStringConfirm", "GenerateString");
        Assert.Equal("|0,0,Z,000|2,0,B,000|0,0,A,000|", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void LoadBuildsTilesFromKeysAndAngles()
    {
        // Unknown key X gives an empty key field and no sprite, 180 stays 180, and 270 turns into
        // 90.
        MapMakerScript script = Start("type |0,0,Z,000|2,0,B,180|0,-1,C,270|2,1,X,000|", "LoadStringConfirm");
        Assert.Equal("0,0,Z,000@0:Root 2,0,B,180@180:Grass 0,-1,C,270@90:Wall 2,1,,000@0:", Tiles(script));

        // With a leading $, the tile at 2,0 loads with angle 0 and field 000 instead of 180.
        Program.Step(script, "type $|0,0,Z,000|2,0,B,180|");
        Program.Step(script, "LoadStringConfirm");
        Assert.Equal("0,0,Z,000@0:Root 2,0,B,000@0:Grass", Tiles(script));
    }

    [Fact]
    public void LoadKeepsTheBoardWithoutRootOrEntriesAndDropsFiveFieldEntries()
    {
        MapMakerScript script = Start("AddNewTiles");
        string board = Names(script);
        foreach (string text in new[] { "|0,0,Z,000|", "|2,0,B,000|" })
        {
            Program.Step(script, "type " + text);
            Program.Step(script, "LoadStringConfirm");
            Assert.Equal(board, Names(script));
        }

        // An entry with a fifth field is dropped, while the root still replaces the whole board,
        // markers included.
        Program.Step(script, "type |0,0,Z,000|2,0,B,000,1|");
        Program.Step(script, "LoadStringConfirm");
        Assert.Equal("0,0,Z,000", Names(script));
    }
}
