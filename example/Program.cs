// The start: plays the Unity engine's part for MapMakerScript. It builds the scene, calls Start,
// then runs one frame per command typed on standard input and prints the state after it.
using System;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds a fresh scene with everything MapMakerScript reads, turns each command into stub input or
/// a button call, and drives the frames that follow. BuildScene clears the static Scene and gives
/// the script a four-entry key and a camera that is also Camera.main. It also adds a dropdown with
/// a placeholder, three prefabs kept out of the scene and one root tile under TileParent. Main and
/// the tests both call BuildScene, then SendMessage("Start"), then Step once per command, in that
/// order.
/// </summary>
public static class Program
{
    public static MapMakerScript BuildScene()
    {
        // Scene is static, so without clearing it each later BuildScene, as every test does, would
        // leave the old tiles in Scene.objects, where raycasts still hit them.
        Scene.New();
        Sprite blank = new Sprite("Blank");
        MapMakerScript script = new GameObject("MapMaker").AddComponent<MapMakerScript>();
        // Blank comes first under key A and the dropdown's placeholder takes index 0 in its place,
        // so a dropdown value of 3 still means Key[3], Water.
        script.Key = new[]
        {
            Platform("Blank", "A", blank),
            Platform("Grass", "B", new Sprite("Grass")),
            Platform("Wall", "C", new Sprite("Wall")),
            Platform("Water", "D", new Sprite("Water")),
        };
        script.CamObject = new GameObject("Main Camera");
        script.CamObject.transform.position = new Vector3(0, 0, -20);
        // The camera lives on CamObject, so panning CamObject also shifts where the stub's
        // ScreenToWorldPoint puts each click.
        Camera.main = script.CamObject.AddComponent<Camera>();
        script.speed = 0.5f;
        script.MapTileMarker = new GameObject("MapTileMarker");
        script.MapEditMenuGO = new GameObject("MapEditMenu");
        script.TileSelectDropDown = new GameObject("TileSelectDropDown").AddComponent<TMP_Dropdown>();
        // Option 0 is a placeholder, so that dropdown index i stands for Key[i].
        script.TileSelectDropDown.options.Add(new TMP_Dropdown.OptionData("Select a tile", null));
        script.TextOutput = new GameObject("TextOutput").AddComponent<TMP_InputField>();
        script.TileParent = new GameObject("TileParent").transform;
        // Each prefab gets a sprite and a collider so its instances can be drawn and hit; the
        // tests check that placed pieces carry the Piece tag and the blank sprite.
        script.MapPiece = Prefab("MapPiece", "Piece", blank);
        script.NextPiece = Prefab("NextPiece", "Next", new Sprite("Plus"));
        script.ZeroTile = Prefab("ZeroTile", "Untagged", new Sprite("Root"));
        // The clone's name is replaced by the x,y,key,angle form used in saved strings; Z is not
        // in Key, and this is the root tile that the tests expect clicks not to select.
        GameObject.Instantiate(script.ZeroTile, Vector3.zero, Quaternion.identity, script.TileParent).name = "0,0,Z,000";
        return script;
    }

    private static PlatformKey Platform(string name, string key, Sprite image) =>
        new PlatformKey { PlatformName = name, Key = key, PlatformImage = image };

    private static GameObject Prefab(string name, string tag, Sprite sprite)
    {
        GameObject prefab = new GameObject(name, false) { tag = tag };
        prefab.AddComponent<SpriteRenderer>().sprite = sprite;
        prefab.AddComponent<BoxCollider2D>();
        return prefab;
    }

    // Runs one command as one frame (a move as N frames): the input, Update, the button, the end of the frame.
    // Returns false for an unknown command, and then runs nothing.
    public static bool Step(MapMakerScript script, string line)
    {
        // Splitting into at most two parts keeps everything after the command word in rest, so
        // type keeps its spaces; a missing number makes args[...] throw, and Main reports it.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1;
        Action button = null;
        switch (words[0])
        {
            case "click":
                // Scene.EndFrame clears buttonDown, so a click is seen only by the Update of the
                // first frame.
                Input.buttonDown = "Fire1";
                Input.mousePosition = new Vector3(float.Parse(args[0]), float.Parse(args[1]));
                break;
            case "move":
                Input.horizontal = float.Parse(args[0]);
                Input.vertical = float.Parse(args[1]);
                frames = args.Length > 2 ? int.Parse(args[2]) : 1;
                break;
            case "pick": script.TileSelectDropDown.value = int.Parse(args[0]); break;
            case "type": script.TextOutput.text = rest; break;
            case "ResetCamPos": button = script.ResetCamPos; break;
            case "RotateMapTile": button = () => script.RotateMapTile(rest); break;
            case "ChangeMapTile": button = script.ChangeMapTile; break;
            case "ConfirmMapChange": button = script.ConfirmMapChange; break;
            case "DeleteMapTile": button = script.DeleteMapTile; break;
            case "AddNewTiles": button = script.AddNewTiles; break;
            case "GenerateString": button = script.GenerateString; break;
            case "LoadStringConfirm": button = script.LoadStringConfirm; break;
            default: return false;
        }
        // Within a frame Update runs before the button and EndFrame comes last, so objects
        // destroyed by a button leave TileParent once that frame ends, before PrintState.
        for (int i = 0; i < frames; i++)
        {
            script.SendMessage("Update");
            // Only move runs more than one frame, and it sets no button, so each button command
            // runs exactly once.
            button?.Invoke();
            Scene.EndFrame();
        }
        Input.horizontal = Input.vertical = 0;
        return true;
    }

    private static void PrintState(MapMakerScript script)
    {
        Console.WriteLine($"camera {script.CamObject.transform.position}");
        Console.WriteLine("edit menu " + (script.MapEditMenuGO.activeSelf ? "open" : "closed"));
        Console.WriteLine("marker " + (script.MapTileMarker.activeSelf ? script.MapTileMarker.transform.position.ToString() : "hidden"));
        TMP_Dropdown dropdown = script.TileSelectDropDown;
        Console.WriteLine($"dropdown [{string.Join(", ", dropdown.options.Select(o => o.text))}] chosen {dropdown.value}");
        foreach (Transform t in script.TileParent)
        {
            Sprite sprite = t.gameObject.GetComponent<SpriteRenderer>().sprite;
            // A tile whose key matched no entry has no sprite and prints none.
            Console.WriteLine($"  tile {t.gameObject.name} at {t.position} angle {t.rotation.eulerAngles.z} sprite {sprite?.name ?? "none"}");
        }
        Console.WriteLine($"text '{script.TextOutput.text}'");
        Console.WriteLine($"clipboard '{GUIUtility.systemCopyBuffer}'");
    }

    public static void Main()
    {
        MapMakerScript script = BuildScene();
        script.SendMessage("Start");
        PrintState(script);
        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            Console.WriteLine("> " + line);
            try
            {
                if (!Step(script, line))
                {
                    Console.WriteLine($"unknown command '{line}': nothing changed");
                    continue;
                }
            }
            catch (Exception e)
            {
                // As the engine's console does, an error is shown and the program goes on.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                // Ending the frame here still applies queued destroys and clears the click, so a
                // failed command does not make the next one click again.
                Scene.EndFrame();
            }
            PrintState(script);
        }
    }
}
