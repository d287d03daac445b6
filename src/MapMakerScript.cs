using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Pairs a display name with the short key written into tile names and save strings, plus the
/// sprite shown for it. Start turns the array of these into the name-to-key dictionary and the
/// dropdown options.
/// </summary>
[System.Serializable]
public class PlatformKey
{
    public string PlatformName;
    public string Key;
    public Sprite PlatformImage;
}

/// <summary>
/// Holds one parsed tile from a save string: x and y grid coordinates, the matched key and sprite,
/// and a three-digit rotation text that is later passed to RotateMapTile.
/// </summary>
[System.Serializable]
public class BlueprintEntry
{
    public string PlatformKey;
    public Sprite PlatformPrefab;
    public int xCoord;
    public int yCoord;
    [Range(-2,2)] public string rotNum;
}

/// <summary>
/// Edits a grid map of tiles under TileParent, where each tile's name doubles as its record in the
/// form x,y,key,rotation. The save string is those names joined by "|".
/// </summary>
public class MapMakerScript : MonoBehaviour
{
    [Header("MainVars")]
    public PlatformKey[] Key;
    public TMP_InputField TextOutput;
    /// <summary>
    /// Filled in Start from Key; a repeated PlatformName keeps the key of the last entry.
    /// </summary>
    private Dictionary<string, string> PlatformKeyDict = new Dictionary<string, string>();
    [Header("I/O")]
    [SerializeField] public Dictionary<int, string> CurrentTilesPiecesList = new Dictionary<int, string>();
    
    [Header("CamMovment")]
    public GameObject CamObject;
    public float speed;

    [Header("MapEditMenu")]
    public GameObject MapTileMarker;
    public TMP_Dropdown TileSelectDropDown;
    public GameObject MapEditMenuGO;
    /// <summary>
    /// The tile whose edit menu is open. While it is non-null, Update ignores clicks, so every path
    /// that closes the menu sets it back to null.
    /// </summary>
    private GameObject CurrentMapTileToEdit;

    [Header("MapPiece")]
    public GameObject ZeroTile;
    public Transform TileParent;
    public GameObject MapPiece;
    public GameObject NextPiece;


    // Start is called before the first frame update
    void Start()
    {
        MapTileMarker.SetActive(false);
        MapEditMenuGO.SetActive(false);
        CurrentMapTileToEdit = null;

        foreach (PlatformKey p in Key)
        {
            PlatformKeyDict[p.PlatformName] = p.Key;
            // "Blank" entries go into the dictionary but not the dropdown. ChangeMapTile indexes
            // Key with the dropdown value, so the dropdown option order has to line up with the
            // Key order.
            if(p.PlatformName != "Blank")
            {
                TileSelectDropDown.options.Add(new TMP_Dropdown.OptionData(p.PlatformName, p.PlatformImage));
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("Fire1") && CurrentMapTileToEdit == null)
        {
            Vector3 MousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // A raycast with zero direction only tests the colliders under the cursor point.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(MousePos.x, MousePos.y),Vector2.zero);

            if(hit.collider != null)
            {
                if(hit.transform.gameObject.tag == "Piece")
                {
                    MapEditMenuGO.SetActive(true);
                    CurrentMapTileToEdit = hit.transform.gameObject;
                }

                if (hit.transform.gameObject.tag == "Next")
                {
                    // The clicked marker is replaced by a real piece at its position before the
                    // marker is destroyed.
                    PlaceNewPiece(new Vector2(hit.transform.position.x,hit.transform.position.y));
                    Destroy(hit.transform.gameObject);
                }
            }

            
        }

        //camera movement
        if(Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0)
        {
            // Normalising keeps diagonal moves at the same speed as straight ones; speed is
            // applied per frame, not per second.
            Vector2 moveDirection = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized;

            CamObject.transform.position = CamObject.transform.position + new Vector3(moveDirection.x * speed, moveDirection.y * speed, 0);
        }

        //tile marker
        if(CurrentMapTileToEdit != null)
        {
            MapTileMarker.SetActive(true);
            MapTileMarker.transform.position = CurrentMapTileToEdit.transform.position;
        }
        else
        {
            MapTileMarker.SetActive(false);
        }
    }

    public void ResetCamPos()
    {
        CamObject.transform.position = new Vector3(0, 0, -20);
    }

    public void RotateMapTile(string Direction)
    {
        if(CurrentMapTileToEdit == null)
        {
            return;
        }

        // Matches the three-digit rotation at the end of a tile name, so "2,1,B,090" with
        // Direction "180" becomes "2,1,B,180".
        string pattern = ",[0-9][0-9][0-9]$";

        Vector3 newRotation = new Vector3(0, 0, 0);
        // "090" turns -90 degrees on z and "270" turns +90. An unknown key leaves the zero
        // rotation and still goes through the rename below.
        switch (Direction)
        {
            case "000":
                newRotation = new Vector3(0, 0, 0);
                break;
            case "090":
                newRotation = new Vector3(0, 0, -90);
                break;
            case "180":
                newRotation = new Vector3(0, 0, 180);
                break;
            case "270":
                newRotation = new Vector3(0, 0, 90);
                break;
            default:
                print("rotate fail: wrong key");
                break;
        }

        CurrentMapTileToEdit.transform.rotation = Quaternion.Euler(newRotation);

        string newName = Regex.Replace(CurrentMapTileToEdit.name, pattern, MatchReplaceRotateNumber(Direction));
        CurrentMapTileToEdit.name = newName;
    }

    public string MatchReplaceRotateNumber(string Dir)
    {
        return "," + Dir;
    }

    public void ChangeMapTile()
    {
        if(CurrentMapTileToEdit == null)
        {
            return;
        }

        // Index 0 is treated as no selection and changes nothing.
        if(TileSelectDropDown.value == 0)
        {
            return;
        }

        CurrentMapTileToEdit.GetComponent<SpriteRenderer>().sprite = Key[TileSelectDropDown.value].PlatformImage;
        string name = CurrentMapTileToEdit.name;

        // Replaces the letter after each comma with the chosen key. For "3,2,A,000" and key "C",
        // this gives "3,2,C,000"; the number fields are untouched because they do not start with a
        // letter.
        string pattern = @",([A-Za-z])";
        string result = Regex.Replace(name,pattern, MatchReplaceLetterKey);
        CurrentMapTileToEdit.name = result;
    }

    public string MatchReplaceLetterKey(Match match)
    {
        return "," + Key[TileSelectDropDown.value].Key;
    }

    /// <summary>
    /// Applies the dropdown choice, closes the menu and clears the selection so that clicks are
    /// handled again.
    /// </summary>
    public void ConfirmMapChange()
    {
        ChangeMapTile();
        MapEditMenuGO.SetActive(false);
        CurrentMapTileToEdit = null;
    }

    public void DeleteMapTile()
    {
        if(CurrentMapTileToEdit == null)
        {
            return;
        }

        MapEditMenuGO.SetActive(false);
        CurrentMapTileToEdit.name = "to_be_deleted";

        Vector2 DeleteZone = new Vector2(CurrentMapTileToEdit.transform.position.x, CurrentMapTileToEdit.transform.position.y);

        // Destroy only takes effect at the end of the frame, so the tile is moved to the origin
        // first. Otherwise CheckOccupy would still find it at DeleteZone, and no "Next" marker
        // would be placed in the hole.
        CurrentMapTileToEdit.transform.position = Vector3.zero;
        Destroy(CurrentMapTileToEdit);

        CheckOccupy(DeleteZone, true);

        CurrentMapTileToEdit = null;
    }

    //map exapnasion
    private void PlaceNewPiece(Vector2 newPos)
    {
        GameObject newMapPiece = Instantiate(MapPiece, newPos, Quaternion.identity, TileParent);
        // New pieces start with key A and rotation 000.
        newMapPiece.name = (newPos.x.ToString() + "," + newPos.y.ToString() + "," + "A" + "," + "000");

        CheckAroundPoint(newPos);
    }

    private void CheckAroundPoint(Vector2 Point)
    {
        // Puts a "Next" marker on each of the four side neighbours that holds no child yet; for
        // example, around (0,0) it checks (1,0), (-1,0), (0,1) and (0,-1).
        CheckOccupy(new Vector2(Point.x + 1, Point.y),true);
        CheckOccupy(new Vector2(Point.x - 1, Point.y),true);
        CheckOccupy(new Vector2(Point.x, Point.y + 1),true);
        CheckOccupy(new Vector2(Point.x, Point.y - 1),true);
    }

    private bool CheckOccupy(Vector2 newPos, bool CreateNewTile)
    {
        Vector3 newvec3Pos = new Vector3(newPos.x, newPos.y, 0);

        string name = newPos.x.ToString() + "," + newPos.y.ToString();

        foreach (Transform t in TileParent)
        {
            // Any child counts, markers included, so a spot never gets two markers. Unity's
            // Vector3 == compares with a small tolerance.
            if (t.gameObject.transform.position == newvec3Pos)
            {
                return true;
            }
        }

        if (CreateNewTile)
        {
            GameObject NewPieceAdd = Instantiate(NextPiece, newPos, Quaternion.identity, TileParent);
            // The "new" prefix marks markers so that AddNewTiles and GenerateString skip them.
            NewPieceAdd.name = "new" + name;
        }

        return false;
    }

    private void ResetBoard()
    {
        CurrentTilesPiecesList.Clear();
        foreach (Transform t in TileParent)
        {
            // Moved to the origin before the deferred Destroy, for the same reason as in
            // DeleteMapTile.
            t.gameObject.transform.position = Vector3.zero;
            Destroy(t.gameObject);
        }

        GameObject NewRootTile = Instantiate(ZeroTile, new Vector3(0, 0), Quaternion.identity, TileParent);

        // The root tile's name is the fixed first entry of every save string.
        NewRootTile.name = "0,0,Z,000";
    }

    public void AddNewTiles()
    {
        foreach (Transform t in TileParent)
        {
            // Adds markers around every real tile; spots that are already filled get none.
            if (!t.gameObject.name.Contains("new"))
            {
                CheckAroundPoint(new Vector2(t.position.x, t.position.y));
            }
        }
    }

    public void LoadStringConfirm()
    {
        DecompileString();
    }

    private void DecompileString()
    {
        // Input must contain the root entry or a "$" to be loaded, and the root entry alone is
        // treated as nothing to load.
        if (!TextOutput.text.Contains("|0,0,Z,000|") && !TextOutput.text.Contains("$"))
        {
            return;
        }

        if(TextOutput.text == "")
        {
            return;
        }


        if(TextOutput.text == "|0,0,Z,000|")
        {
            return;
        }

        // The board is cleared before parsing, so a parse error leaves only the root tile.
        ResetBoard();
        string input = TextOutput.text;

        bool Encripted = false;

        // A "$" anywhere marks the string as encrypted, which only forces every loaded rotation to
        // "000".
        if (input.Contains("$"))
        {
            Encripted = true;
        }

        Dictionary<int, BlueprintEntry> Blueprint = new Dictionary<int, BlueprintEntry>();

        string ParsePatten = @"\|";
        // Splitting "|0,0,Z,000|1,0,B,090|" gives "", the root, "1,0,B,090" and "". The loop
        // starts at 2 and stops before the last section, which skips the blank ends and the root
        // that ResetBoard already made.
        string[] sections = Regex.Split(input, ParsePatten);

        for (int i = 2; i < sections.Length - 1; i++)
        {
            string splitPatten = @"\,";
            string[] vars = Regex.Split(sections[i], splitPatten);
            BlueprintEntry currentEntry = new BlueprintEntry();

            for (int p = 0; p < vars.Length; p++)
            {
                // An empty field, as from a trailing comma, ends this entry early and leaves its
                // later fields at their defaults.
                if (vars[p] == "")
                {
                    break;
                }

                switch (p)
                {
                    case 0:
                        // int.Parse throws on a coordinate that is not an integer.
                        currentEntry.xCoord = int.Parse(vars[p]);
                        break;
                    case 1:
                        currentEntry.yCoord = int.Parse(vars[p]);
                        break;
                    case 2:
                        currentEntry.PlatformPrefab = null;
                        // A key with no match leaves a null sprite and a null key, which the name
                        // built below shows as empty.
                        foreach (PlatformKey k in Key)
                        {
                            if(vars[p] == k.Key)
                            {
                                currentEntry.PlatformPrefab = k.PlatformImage;
                                currentEntry.PlatformKey = k.Key;
                                break;
                            }
                        }
                        
                        break;
                    case 3:
                        if (Encripted)
                        {
                            currentEntry.rotNum = "000";
                        }
                        else
                        {
                            currentEntry.rotNum = vars[p];
                        }
                        break;
                    default:
                        // A fifth field aborts the whole load, not just this entry, after the
                        // board has already been reset.
                        print("err: could not parse string as " + p + " was not a case.");
                        return;
                }
            }

            Blueprint.Add(i, currentEntry);

        }

        foreach(KeyValuePair<int, BlueprintEntry> entry in Blueprint)
        {
            // Each tile passes through CurrentMapTileToEdit because RotateMapTile works only on
            // that field. The name gets "000" first so that the rotation pattern has a three-digit
            // ending to replace.
            CurrentMapTileToEdit = Instantiate(MapPiece, new Vector3(entry.Value.xCoord, entry.Value.yCoord), Quaternion.identity, TileParent);
            CurrentMapTileToEdit.GetComponent<SpriteRenderer>().sprite = entry.Value.PlatformPrefab;
            CurrentMapTileToEdit.name = entry.Value.xCoord + "," + entry.Value.yCoord + "," + entry.Value.PlatformKey + "," + "000";
            RotateMapTile(entry.Value.rotNum);
        }

        // Cleared so that Update handles clicks again.
        CurrentMapTileToEdit = null;

    }

    public void GenerateString()
    {
        string s = "";

        foreach (Transform t in TileParent)
        {
            // Skips "Next" markers and keeps only real tiles; entries follow the child order under
            // TileParent.
            if (!t.gameObject.name.Contains("new"))
            {
                if (t.gameObject.name == ("0,0,A,000"))
                {
                    s = s + "|" + "0,0,A,000";
                }
                else
                {
                    s = s + "|" + t.gameObject.name;
                }
            }
        }

        s = s + "|";

        // The result goes to the clipboard and to the input field, so it can be loaded back with
        // LoadStringConfirm.
        GUIUtility.systemCopyBuffer = s;
        TextOutput.text = s;
    }
}
