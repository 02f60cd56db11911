// The engine's part: builds the scene that Unity would load for the piece editor, runs the frame
// loop, and turns each typed line into the user's input. The commands are listed in the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RLD;
using RuntimeInspectorNamespace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Static state shared by Build and the commands: Build sets helper and prefabs once, while brush
/// stays null until a terrain command runs, so any tb command before that throws, and Run logs the
/// error.
/// </summary>
public static class Host
{
    public static SelectorHelper helper;
    public static TerraBrush.TerraBrush brush;
    static GameObject prefabs;

    /// <summary>
    /// The quit flag is tested before each read, so no further line is read once a quit is
    /// requested; the end of input also ends the loop.
    /// </summary>
    public static void Main()
    {
        Build();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            Run(line);
    }

    /// <summary>
    /// The scene's objects are named after the fields that hold them, and each button after the
    /// handler that it calls.
    /// </summary>
    public static void Build()
    {
        Engine.Reset();
        Application.isEditor = true;
        // Do sets pointerOverUI on EventSystem.current for click, select and hierarchy, so an
        // EventSystem must exist before any command runs.
        new GameObject("EventSystem", typeof(EventSystem));
        prefabs = new GameObject("Prefabs");
        // Everything under this inactive root is not activeInHierarchy, so select and Find with
        // activeOnly skip the templates, and show leaves them out.
        prefabs.SetActive(false);
        helper = new GameObject("SelectorHelper").AddComponent<SelectorHelper>();
        GameObject canvas = Make("mMatSelectorCanvas", null, typeof(Canvas));
        helper.mMatSelectorCanvas = canvas.GetComponent<Canvas>();
        helper.ColorButtonOff = new Color(0.5f, 0.5f, 0.5f);
        helper.ColorButtonOn = new Color(0.3f, 0.8f, 1f);
        helper.Modifier = Make("Modifier", canvas);
        helper.BGBlock = Make("BGBlock", canvas);
        helper.fileDropDown = Make("fileDropDown", canvas);
        // The file menu starts hidden, so its buttons (Import, Export, Save, Load, Quit) are
        // inactive and "click Import" fails with "no such object" until the menu is made active.
        helper.fileDropDown.SetActive(false);
        helper.bottomHelper = Make("bottomHelper", canvas);
        helper.runtimeInspector = Make("runtimeInspector", canvas, typeof(RuntimeInspector)).GetComponent<RuntimeInspector>();
        helper.runtimeHierarchy = Make("runtimeHierarchy", canvas, typeof(RuntimeHierarchy)).GetComponent<RuntimeHierarchy>();
        helper.sliderTop = Make("sliderTop", helper.Modifier, typeof(Slider)).GetComponent<Slider>();
        helper.sliderBot = Make("sliderBot", helper.Modifier, typeof(Slider)).GetComponent<Slider>();
        helper.buttonGrid = Make("buttonGrid", helper.Modifier).GetComponent<RectTransform>();

        // Each key is both the name given to the button object and the name of the helper method
        // that the button calls; the value is the object the button is placed under.
        var parents = new Dictionary<string, GameObject>
        {
            { "SelectColorOne", helper.Modifier }, { "SelectColorTwo", helper.Modifier }, { "GoColor", helper.Modifier },
            { "GoBothColor", helper.Modifier }, { "HideColorPicker", helper.BGBlock }, { "ClickedFileDropdown", canvas },
            { "ToggleHelp", canvas }, { "ToggleRuntimeInspector", canvas }, { "ToggleRuntimeHierarchy", canvas },
            { "Import", helper.fileDropDown }, { "Export", helper.fileDropDown }, { "Save", helper.fileDropDown },
            { "Load", helper.fileDropDown }, { "Quit", helper.fileDropDown }
        };
        foreach (var handler in parents)
        {
            Button button = Make(handler.Key, handler.Value, typeof(Image), typeof(Button)).GetComponent<Button>();
            // CreateDelegate binds the parameterless helper method with that exact name and throws
            // ArgumentException during Build if there is none.
            button.onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), helper, handler.Key));
        }
        // ButtonNamed searches every object, active or not, so these lookups also find buttons
        // under the hidden file menu.
        helper.ColorOne = ButtonNamed("SelectColorOne");
        helper.ColorTwo = ButtonNamed("SelectColorTwo");
        helper.GoColors = ButtonNamed("GoBothColor");
        helper.FileDropdownButton = ButtonNamed("ClickedFileDropdown");
        helper.HelpButton = ButtonNamed("ToggleHelp");
        helper.InspectorButton = ButtonNamed("ToggleRuntimeInspector");
        helper.HierarchyButton = ButtonNamed("ToggleRuntimeHierarchy");

        // The tile template is placed under prefabs so that it stays inactive.
        GameObject tile = Make("buttonPrefab", prefabs, typeof(Image), typeof(Button), typeof(SelectorButton));
        helper.buttonPrefab = tile.GetComponent<SelectorButton>();
        helper.buttonPrefab.b = tile.GetComponent<Button>();
        helper.buttonPrefab.i = tile.GetComponent<Image>();
        for (int i = 0; i < 81; i++)
            helper.buttonPrefab.possibleSprites.Add(new Sprite { name = "tile " + i });

        helper.defaultMat = new Material(new Shader("Standard")) { name = "defaultMat" };
        helper.runtimeController = new RuntimeAnimatorController { name = "runtimeController" };
        helper.rmbc = new GameObject("rmbc").AddComponent<RuntimeMeshBatcherController>();
        // Build relies on this order: index 0 is the wall and index 1 is the post.
        helper.prefabList.Add(Piece("Wall", 2, 2));
        helper.prefabList.Add(Piece("Post", 0.5f, 3));

        Engine.Step();
        // The copies have no parent, so they are active while their templates are not. The wall
        // spans x from -1 to 1 and the post, at x = 3, spans 2.75 to 3.25, so the two do not
        // overlap.
        UnityEngine.Object.Instantiate(helper.prefabList[0].gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        UnityEngine.Object.Instantiate(helper.prefabList[1].gameObject, new Vector3(3, 0, 0), Quaternion.identity);
        // Like each command in Run, Build ends by letting 0.2 s of game time pass.
        Engine.Run(0.2f);
    }

    static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        // Every object gets a RectTransform first, then the requested components; a null parent
        // leaves it at the root.
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent == null ? null : parent.transform);
        return go;
    }

    static Button ButtonNamed(string name)
    {
        // The first object with that name wins; First throws InvalidOperationException when no
        // object has it.
        return Engine.Objects.First(go => go.name == name).GetComponent<Button>();
    }

    /// <summary>
    /// An upright quad, width by height, on atlas tile row 0, column 0.
    /// </summary>
    static TestUVShift Piece(string name, float width, float height)
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(TestUVShift), typeof(Exportable));
        go.transform.SetParent(prefabs.transform);
        var mesh = new Mesh { name = name };
        // The quad is centred on x with its base at y = 0; a 2 by 2 wall runs from (-1, 0) to (1,
        // 2).
        mesh.vertices = new[] { new Vector3(-width / 2, 0, 0), new Vector3(width / 2, 0, 0), new Vector3(width / 2, height, 0), new Vector3(-width / 2, height, 0) };
        // The UVs cover the top-left ninth of the atlas. Bottom-left vertex 0 gets (0, 0.889) and
        // top-right vertex 2 gets (0.111, 1).
        mesh.SetUVs(0, new List<Vector2> { new Vector2(0, 8 / 9f), new Vector2(1 / 9f, 8 / 9f), new Vector2(1 / 9f, 1), new Vector2(0, 1) });
        // Both triangles run clockwise as seen from negative z, which Unity treats as the front
        // face.
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshRenderer>().sharedMaterial = helper.defaultMat;
        return go.GetComponent<TestUVShift>();
    }

    /// <summary>
    /// Runs one command, logging what it throws as Unity does, then lets 0.2 s of game time pass.
    /// </summary>
    public static void Run(string line)
    {
        // Only spaces split words. A blank line returns before Engine.Run, so it lets no time
        // pass.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        // rest keeps the inner spacing of the argument: "click  A  B" looks up an object named "A
        // B".
        string rest = line.Trim().Substring(words[0].Length).Trim();
        try
        {
            Do(words, rest);
        }
        catch (Exception e)
        {
            // A failing command does not stop the loop, and game time still advances after it.
            Debug.LogError(e);
        }
        Engine.Run(0.2f);
    }

    static void Do(string[] words, string rest)
    {
        // Parsing uses the invariant culture, so "0.5" works under any locale; a missing word
        // throws IndexOutOfRangeException, which Run logs.
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "click":
                // The flag stays set after this command; slider, toggle and the other commands
                // leave it alone, and only select clears it.
                EventSystem.current.pointerOverUI = true;
                // Only active objects are searched. An object without a Button makes GetComponent
                // return null, and the Invoke call then throws.
                Find(rest, true).GetComponent<Button>().onClick.Invoke();
                break;
            case "select":
                EventSystem.current.pointerOverUI = false;
                // Several names may follow select. Every active object carrying one of them is
                // picked, duplicates included, and unknown names are ignored. A bare "select"
                // clears the selection.
                var names = new HashSet<string>(words.Skip(1));
                var picked = Engine.Objects.Where(go => go.activeInHierarchy && names.Contains(go.name)).ToList();
                MonoSingleton<RTObjectSelection>.Get.SetSelectedObjects(picked, true);
                break;
            case "hierarchy":
                EventSystem.current.pointerOverUI = true;
                // Unlike click, this may pick an inactive object, as long as it is not under
                // prefabs.
                helper.runtimeHierarchy.Select(Find(rest, false).transform);
                break;
            case "slider":
                // Here the name is a single word, so unlike click, names with spaces cannot be
                // reached.
                Find(words[1], true).GetComponent<Slider>().value = number(2);
                break;
            case "toggle":
                // Any word other than "on" turns the toggle off.
                Find(words[1], true).GetComponent<Toggle>().isOn = words[2] == "on";
                break;
            case "pick":
                ColorPicker.Instance.Pick(Get.HexToColor(words[1]));
                break;
            case "active":
                // Inactive objects outside prefabs can be found here, so an object switched off by
                // this command can be switched back on.
                Find(words[1], false).SetActive(words[2] == "on");
                break;
            case "wait":
                // This runs on top of the 0.2 s that Run adds, so "wait 1" advances 1.2 s in all.
                Engine.Run(number(1));
                break;
            case "show":
                foreach (GameObject root in Engine.Objects.Where(go => go.transform.parent == null && go != prefabs))
                    Show(root.transform, "");
                break;
            case "terrain":
                MakeTerrain(words[1], int.Parse(words[2]));
                break;
            case "tb":
                // A bare "tb" passes an empty array, and Brush throws at words[0].
                Brush(words.Skip(1).ToArray());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }
    }

    /// <summary>
    /// An object of the scene by name, the first active one, or with activeOnly false any one
    /// outside the prefabs.
    /// </summary>
    static GameObject Find(string name, bool activeOnly)
    {
        Func<GameObject, bool> inPrefabs = null;
        // The lambda is declared as null first so that it can call itself. It is true when go is
        // prefabs or has prefabs among its ancestors.
        inPrefabs = go => go == prefabs || (go.transform.parent != null && inPrefabs(go.transform.parent.gameObject));
        // With activeOnly true, templates are excluded because they are inactive. With false,
        // activity is ignored and only the prefabs subtree is excluded.
        GameObject found = Engine.Objects.FirstOrDefault(go => go.name == name && (activeOnly ? go.activeInHierarchy : !inPrefabs(go)));
        return found ?? throw new ArgumentException("no such object: " + name);
    }

    static void Show(Transform t, string indent)
    {
        // activeSelf is printed, not activeInHierarchy, so the child of an off parent can still
        // read "on".
        string line = indent + t.name + (t.gameObject.activeSelf ? " on" : " off");
        Image image = t.GetComponent<Image>();
        if (image != null)
            line += " image " + Get.ColorToHex(image.color);
        TestUVShift piece = t.GetComponent<TestUVShift>();
        if (piece != null)
            line += string.Format(" tile row {0} column {1}", piece.currentRow, piece.currentColumn);
        MeshFilter filter = t.GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh != null)
        {
            Mesh mesh = filter.sharedMesh;
            var uvs = new List<Vector2>();
            mesh.GetUVs(0, uvs);
            Color[] colors = mesh.colors;
            Vector3[] vertices = mesh.vertices;
            // Vertices are ranked by world height, and OrderBy keeps index order among ties. For
            // an unmoved wall, vertices 0 and 1 sit at y = 0 and vertices 2 and 3 at y = 2, so
            // lowest is vertex 0 with uv (0, 0.89) and highest is vertex 3 with uv (0, 1).
            var order = Enumerable.Range(0, vertices.Length).OrderBy(i => t.TransformPoint(vertices[i]).y).ToArray();
            // "none" is printed when the mesh has fewer UVs or colours than vertices; Piece sets
            // no colours.
            Func<int, string> vertex = i => string.Format("uv {0} colour {1}", i < uvs.Count ? uvs[i].ToString() : "none", i < colors.Length ? Get.ColorToHex(colors[i]) : "none");
            line += string.Format(" mesh {0} vertices", mesh.vertexCount);
            if (order.Length > 0)
                line += string.Format(", lowest {0}, highest {1}", vertex(order.First()), vertex(order.Last()));
        }
        Console.WriteLine(line);
        // Each level of children is indented two more spaces.
        for (int i = 0; i < t.childCount; i++)
            Show(t.GetChild(i), indent + "  ");
    }

    /// <summary>
    /// Heights in metres, one row a line, the first line at v = 0, one sample a metre; the
    /// alphamap has one point a sample.
    /// </summary>
    static void MakeTerrain(string file, int layers)
    {
        // Blank lines are dropped, and values may be split by spaces or tabs.
        float[][] rows = File.ReadAllLines(file).Where(l => l.Trim() != "")
            .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        // The grid is taken as n by n from the row count: only the first n values of each row are
        // read, and a shorter row throws IndexOutOfRangeException.
        int n = rows.Length;
        // Heights are scaled by the highest sample, which is never taken below 1, so an all-zero
        // grid divides by 1. With a maximum of 4, a sample of 2 becomes 0.5 and the terrain is 4 m
        // tall. An empty file makes Max throw.
        float top = Math.Max(rows.SelectMany(r => r).Max(), 1);
        var heights = new float[n, n];
        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
                heights[y, x] = rows[y][x] / top;
        }
        // A size of n - 1 keeps samples one metre apart: 5 rows give a 4 m by 4 m terrain with 5
        // by 5 heights and alphamap points.
        var data = new TerrainData { heightmapResolution = n, size = new Vector3(n - 1, top, n - 1), alphamapResolution = n };
        data.SetHeights(0, 0, heights);
        // Each of the given number of layers gets an empty SplatPrototype.
        data.splatPrototypes = Enumerable.Range(0, layers).Select(i => new SplatPrototype()).ToArray();
        var terrain = new GameObject("Terrain", typeof(Terrain));
        terrain.GetComponent<Terrain>().terrainData = data;
        // Each terrain command replaces brush with the new terrain's brush; an earlier terrain
        // stays in the scene.
        brush = terrain.AddComponent<TerraBrush.TerraBrush>();
        brush.terrain = terrain.GetComponent<Terrain>();
        brush.splatTextures = data.alphamapTextures;
    }

    /// <summary>
    /// What TerraBrush's inspector and scene view call.
    /// </summary>
    static void Brush(string[] words)
    {
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        // The progress is printed as a whole percentage, so 0.5 shows as 50 percent in the current
        // culture's format.
        TerraBrush.TerraBrush.ProgressDelegate report = (title, content, progress) => Console.WriteLine("{0}: {1} {2:P0}", title, content, progress);
        switch (words[0])
        {
            case "init":
                brush.Initialize(report);
                break;
            case "brush":
                // The brush is a fully white square of size by size pixels.
                brush.size = int.Parse(words[1]);
                var texture = new Texture2D(brush.size, brush.size);
                texture.SetPixels(0, 0, brush.size, brush.size, Enumerable.Repeat(Color.white, brush.size * brush.size).ToArray());
                brush.LoadBrush(texture);
                break;
            case "start":
                brush.StartPainting();
                break;
            case "stop":
                brush.StopPainting();
                break;
            case "paint":
                // Each paint is recorded as its own state and action, so one undo reverts exactly
                // one paint.
                brush.undoManager.RecordState();
                brush.Paint(new Vector2(number(1), number(2)));
                brush.undoManager.RecordActionEnd();
                break;
            case "paintall":
                brush.PaintWholeTerrain(report, report);
                break;
            case "clear":
                brush.ClearTerrain();
                break;
            case "undo":
                brush.undoManager.Undo();
                break;
            case "redo":
                brush.undoManager.Redo();
                break;
            case "set":
                // "set field value" sets a field on the brush, and "set 2 field value" sets one on
                // prototypes[2]. The field name is always the second-last word and the value the
                // last.
                object target = words.Length > 3 ? brush.prototypes[int.Parse(words[1])] : (object)brush;
                var field = target.GetType().GetField(words[words.Length - 2]);
                string value = words[words.Length - 1];
                // Enum values are matched ignoring case, and other values are converted with the
                // invariant culture. Only public fields are found, so an unknown name leaves field
                // null and the SetValue call throws.
                field.SetValue(target, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value, true) : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
                break;
            case "order":
                brush.prototypeOrder = words.Skip(1).Select(int.Parse).ToArray();
                break;
            case "point":
                Console.WriteLine(brush.GetPointData(int.Parse(words[1]), int.Parse(words[2])));
                break;
            case "show":
                // Each layer is printed as rows of y, with one value per x, to two decimals.
                float[,,] maps = brush.TerrainData.GetAlphamaps(0, 0, brush.TerrainData.alphamapWidth, brush.TerrainData.alphamapHeight);
                for (int layer = 0; layer < maps.GetLength(2); layer++)
                {
                    Console.WriteLine("layer " + layer);
                    for (int y = 0; y < maps.GetLength(0); y++)
                        Console.WriteLine(string.Join(" ", Enumerable.Range(0, maps.GetLength(1)).Select(x => maps[y, x, layer].ToString("F2", CultureInfo.InvariantCulture))));
                }
                break;
            default:
                throw new ArgumentException("unknown command: tb " + words[0]);
        }
    }
}
