/*
 * Drives the piece editor end to end through Session, which feeds typed command lines to the host
 * on standard input and collects what it writes to standard error. Each test plays a script of
 * clicks, selections, colour picks and file paths, then reads the result back through
 * Engine.Objects, the host's helper and the pieces' meshes. Wall(Clone) and Post(Clone) are the
 * two pieces present at start, and most checks look at the Wall's first UV or its vertex colours.
 * Host.Run continues the session that a Play has begun, so steps that need work between commands,
 * such as moving a piece before saving, go through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RLD;
using RuntimeInspectorNamespace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Play redirects the console for the whole process and the host keeps static state, which is why
/// the assembly runs tests one at a time.
/// </summary>
public static class Session
{
    /// <summary>
    /// Runs the host on the typed lines; returns what it logged as errors.
    /// </summary>
    public static string Play(params string[] lines)
    {
        var errors = new StringWriter();
        // SetError and SetIn replace the streams process-wide, so they stay on this writer and
        // reader until the next Play or SetIn changes them.
        Console.SetError(errors);
        // Every line, the last included, ends in a newline; an empty array gives a single empty
        // line.
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Host.Main();
        return errors.ToString();
    }

    public static GameObject Named(string name)
    {
        // First throws InvalidOperationException when no object has the name, so a missing piece
        // fails the test here; with duplicates it returns the earliest in Engine.Objects.
        return Engine.Objects.First(go => go.name == name);
    }

    public static string Temp(string name)
    {
        // CreateTempSubdirectory makes a new empty directory on each call, so the path names a
        // file that does not exist yet.
        return Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
    }
}

public class PieceEditorTests
{
    /// <summary>
    /// Looked up on each use, since a new Play or a load can replace the Wall(Clone) object.
    /// </summary>
    static TestUVShift Wall
    {
        get
        {
            return Session.Named("Wall(Clone)").GetComponent<TestUVShift>();
        }
    }

    static Color32[] Colors(TestUVShift piece)
    {
        // The Color to Color32 conversion clamps and rounds each channel, so colours can be
        // compared as exact bytes.
        return piece.GetComponent<MeshFilter>().sharedMesh.colors.Select(c => (Color32)c).ToArray();
    }

    static List<Vector2> UVs(Mesh mesh)
    {
        var uvs = new List<Vector2>();
        mesh.GetUVs(0, uvs);
        return uvs;
    }

    [Fact]
    public void StartUpFillsThePrefabsTheTileButtonsAndHidesThePanels()
    {
        Session.Play();
        // The key is typed in a different case from the prefab name, so this expects the lookup to
        // ignore case.
        Assert.Equal("Wall", SelectorHelper.prefabDictionary["wALL"].prefabName);
        Assert.Equal("Post", Session.Named("Post(Clone)").GetComponent<TestUVShift>().prefabName);
        List<SelectorButton> buttons = Host.helper.spawnedButtons;
        // 81 buttons form a 9 by 9 grid filled row by row: index 40 is 4 × 9 + 4, row 4 column 4,
        // and index 17 is 1 × 9 + 8.
        Assert.Equal(81, buttons.Count);
        Assert.Equal(new[] { 4, 4 }, new[] { buttons[40].buttonRow, buttons[40].buttonColumn });
        Assert.Equal(new[] { 1, 8 }, new[] { buttons[17].buttonRow, buttons[17].buttonColumn });
        // Click commands match button names exactly as written here, as in "click [Row 2][Column
        // 3".
        Assert.Equal("[Row 1][Column 8", buttons[17].name);
        Assert.Equal("tile 17", buttons[17].i.sprite.name);
        Assert.NotSame(buttons[17].i, Host.helper.buttonPrefab.i);
        // At start all three panels are hidden, the help button shows the on colour and the
        // hierarchy button the off colour.
        Assert.False(Host.helper.Modifier.activeSelf || Host.helper.runtimeHierarchy.gameObject.activeSelf || Host.helper.runtimeInspector.gameObject.activeSelf);
        Assert.Equal(Host.helper.ColorButtonOn, Host.helper.HelpButton.image.color);
        Assert.Equal(Host.helper.ColorButtonOff, Host.helper.HierarchyButton.image.color);
        Assert.Contains(ColorPicker.Instance.transform, RuntimeInspectorUtils.IgnoredTransformsInHierarchy);
    }

    [Fact]
    public void TheModifierShowsOnlyForPiecesAndTheGateStopsTheFeedback()
    {
        Session.Play("select Wall(Clone)");
        Assert.True(Host.helper.Modifier.activeSelf);
        Session.Play("select EventSystem");
        Assert.False(Host.helper.Modifier.activeSelf);
        // The hierarchy command selects through the hierarchy panel, and the selection is expected
        // to end up as that one object.
        Session.Play("hierarchy Post(Clone)");
        Assert.True(Host.helper.Modifier.activeSelf);
        Assert.Equal("Post(Clone)", MonoSingleton<RTObjectSelection>.Get.SelectedObjects.Single().name);

        // The hierarchy follows the first selected object, and its event must not narrow the selection.
        Session.Play("click ToggleRuntimeHierarchy", "select Wall(Clone) Post(Clone)");
        Assert.Equal("Wall(Clone)", Host.helper.runtimeHierarchy.CurrentSelection.name);
        Assert.Equal(2, MonoSingleton<RTObjectSelection>.Get.SelectedObjects.Count);
    }

    [Fact]
    public void ATileButtonMovesTheSelectedPiecesUVsOnTheirOwnMeshCopy()
    {
        // Row 2 column 3 is expected to put the first UV at x = 3/9 and y = 8/9 − 2/9 = 6/9, two
        // tile heights below the 8/9 that the prefab's mesh still holds.
        Session.Play("select Wall(Clone)", "click [Row 2][Column 3");
        Mesh shown = Wall.mf.sharedMesh;
        // The piece must draw from its own mesh rather than the prefab's, so the shift reaches
        // neither the prefab nor the Post.
        Assert.NotSame(Host.helper.prefabList[0].GetComponent<MeshFilter>().sharedMesh, shown);
        Assert.Equal(3 / 9f, UVs(shown)[0].x, 4);
        Assert.Equal(8 / 9f - 2 / 9f, UVs(shown)[0].y, 4);
        Assert.Equal(new[] { 2, 3 }, new[] { Wall.currentRow, Wall.currentColumn });
        Assert.Equal(8 / 9f, UVs(Host.helper.prefabList[0].GetComponent<MeshFilter>().sharedMesh)[0].y, 4);
        Assert.Equal(0, Session.Named("Post(Clone)").GetComponent<TestUVShift>().currentRow);
    }

    [Fact]
    public void TintsPaintFlatOrAsAGradientAndThePickerRepaintsWhenAskedTo()
    {
        // GoColor paints colour one over every vertex; a six-digit hex pick gets alpha FF.
        Session.Play("select Wall(Clone)", "click SelectColorOne", "pick FF0000", "click GoColor");
        Assert.All(Colors(Wall), c => Assert.Equal(new Color32(255, 0, 0, 255), c));

        // With both colours, vertex 0 takes colour two, 0000FF80 with alpha 0x80 = 128, and vertex
        // 2 takes colour one.
        Session.Play("select Wall(Clone)", "click SelectColorOne", "pick FF0000", "click SelectColorTwo", "pick 0000FF80", "click GoBothColor");
        Assert.Equal(new Color32(0, 0, 255, 128), Colors(Wall)[0]);
        Assert.Equal(new Color32(255, 0, 0, 255), Colors(Wall)[2]);
        // BGBlock stays up while the picker is open, and HideColorPicker takes it down.
        Assert.True(Host.helper.BGBlock.activeSelf);
        Session.Play("select Wall(Clone)", "click SelectColorOne", "click HideColorPicker");
        Assert.False(Host.helper.BGBlock.activeSelf);

        // Without GoColor or changeImmed a pick only recolours the ColorOne button, leaving the
        // mesh with no vertex colours; with changeImmed on, the pick paints at once.
        Session.Play("select Wall(Clone)", "click SelectColorOne", "pick 00FF00");
        Assert.Empty(Colors(Wall));
        Assert.Equal(new Color32(0, 255, 0, 255), (Color32)Host.helper.ColorOne.image.color);
        Session.Play("select Wall(Clone)", "click SelectColorOne", "toggle changeImmed on", "pick 00FF00");
        Assert.Equal(new Color32(0, 255, 0, 255), Colors(Wall)[0]);
    }

    [Fact]
    public void TheSliderOffsetsShiftTheGradientPastItsEnds()
    {
        // sliderTop at 2 puts vertex 2 halfway between red and blue: 255 × 0.5 = 127.5, which the
        // Color32 conversion rounds to the even 128.
        Session.Play("select Wall(Clone)", "click SelectColorOne", "pick FF0000", "click SelectColorTwo", "pick 0000FF", "slider sliderTop 2", "click GoBothColor");
        Assert.Equal(new Color32(128, 0, 128, 255), Colors(Wall)[2]);
        // These arguments are expected to give 0.5, as remapping 1 from the range 0 to 2 onto 0 to
        // 1 would.
        Assert.Equal(0.5f, Wall.DoRemap(1, 0, 2, 0, 1));
    }

    [Fact]
    public void PanelsToggleWithTheirButtonColoursAndTheDropdownClosesOffTheUI()
    {
        // Help starts on, so one click turns it off; the inspector starts hidden, so its click
        // shows it and gives its button the on colour.
        Session.Play("click ToggleHelp", "click ToggleRuntimeInspector");
        Assert.False(Host.helper.bottomHelper.activeSelf);
        Assert.Equal(Host.helper.ColorButtonOff, Host.helper.HelpButton.image.color);
        Assert.True(Host.helper.runtimeInspector.gameObject.activeSelf);
        Assert.Equal(Host.helper.ColorButtonOn, Host.helper.InspectorButton.image.color);

        // Waiting a second alone leaves the dropdown open; a select that names nothing is expected
        // to close it.
        Session.Play("click ClickedFileDropdown", "wait 1");
        Assert.True(Host.helper.fileDropDown.activeSelf);
        Session.Play("click ClickedFileDropdown", "select");
        Assert.False(Host.helper.fileDropDown.activeSelf);
    }

    [Fact]
    public void SaveThenLoadRebuildsEverySavedField()
    {
        string file = Session.Temp("scene.json");
        Session.Play("select Wall(Clone)", "click [Row 2][Column 3", "click SelectColorOne", "pick 102030", "click SelectColorTwo", "pick 40506070", "click GoBothColor");
        Wall.transform.position = new Vector3(1, 2, 3);
        Wall.transform.rotation = Quaternion.Euler(10, 90, 0);
        Wall.transform.localScale = new Vector3(2, 1, 1);
        Host.Run("click ClickedFileDropdown");
        // Save reads the file path from standard input, so the reader is swapped for one holding
        // the path before the click.
        Console.SetIn(new StringReader(file + "\n"));
        Host.Run("click Save");

        Session.Play("click ClickedFileDropdown", "click Load", file);
        // Only one Wall is expected after loading, so a load replaces the scene's pieces rather
        // than adding to them.
        Assert.Single(Engine.Objects, go => go.name == "Wall(Clone)");
        TestUVShift loaded = UnityEngine.Object.FindObjectsOfType<TestUVShift>().Single(p => p.prefabName == "Wall" && p.currentRow == 2);
        Assert.Equal(new Vector3(1, 2, 3), loaded.transform.position);
        // Rotation is compared as Euler angles within 3 decimal places rather than as exact
        // quaternion components.
        Assert.Equal(90, loaded.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(10, loaded.transform.rotation.eulerAngles.x, 3);
        Assert.Equal(new Vector3(2, 1, 1), loaded.transform.localScale);
        // The six-digit pick 102030 comes back with alpha FF, while the eight-digit 40506070 keeps
        // its own alpha.
        Assert.Equal("102030FF", Get.ColorToHex(loaded.desiredColor));
        Assert.Equal("40506070", Get.ColorToHex(loaded.bottomColor));
        Assert.Equal(3, loaded.currentColumn);
        Assert.Equal(3 / 9f, UVs(loaded.mf.sharedMesh)[0].x, 4);
    }

    [Fact]
    public void SaveAndLoadLeaveTheSceneAloneOnCancelUnknownPrefabsOrNoObjs()
    {
        string file = Session.Temp("scene.json");
        // An empty line for the path cancels the save, and no file is written.
        Session.Play("click ClickedFileDropdown", "click Save", "");
        Assert.False(File.Exists(file));

        // A file with no Objs list and a file that is not JSON must leave both pieces, as the
        // check at the top of each pass confirms; the third names an unknown prefab and a Post,
        // and only that Post, with row 1, is expected to remain.
        foreach (string text in new[] { "{\"Pieces\":[]}", "not json", "{\"Objs\":[{\"pname\":\"Nope\"},{\"pname\":\"Post\",\"row\":1}]}" })
        {
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<TestUVShift>().Length);
            File.WriteAllText(file, text);
            Session.Play("click ClickedFileDropdown", "click Load", file);
        }
        Assert.Equal(1, UnityEngine.Object.FindObjectsOfType<TestUVShift>().Single().currentRow);
    }

    [Fact]
    public void ImportLoadsEachChosenModelAndLogsTheOnesThatFail()
    {
        string obj = Session.Temp("crate.obj");
        File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 1 1 0\nvt 0 0\nvt 1 0\nvt 1 1\ng lid\nf 1/1 2/2 3/3\n");
        string bad = Session.Temp("bad.fbx");
        File.WriteAllText(bad, "not a model");
        // Import takes paths joined by semicolons: one that loads, one that does not exist and one
        // that fails to parse.
        string errors = Session.Play("click ClickedFileDropdown", "click Import", obj + ";/nowhere/missing.obj;" + bad);
        GameObject lid = Session.Named("lid");
        // An OBJ group becomes a child named after the group, under a parent named after the file
        // without its extension.
        Assert.Equal("crate", lid.transform.parent.name);
        Assert.Equal(3, lid.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Same(Host.helper.defaultMat, lid.GetComponent<MeshRenderer>().sharedMaterial);
        // A parse failure is logged as the path followed by Error, while the missing file produces
        // no error line.
        Assert.Contains(bad + " Error", errors);
        Assert.DoesNotContain("missing", errors);
    }

    [Fact]
    public void ExportWritesTheCombinedPiecesWhichImportReadsBack()
    {
        string fbx = Session.Temp("pieces.fbx");
        // The file already exists, so export is expected to overwrite it; the red tint is given
        // first so it can be found in the mesh read back.
        File.WriteAllText(fbx, "old");
        Session.Play("select Wall(Clone)", "click SelectColorOne", "pick FF0000", "click GoColor", "click ClickedFileDropdown", "click Export", fbx,
            "click Import", fbx);
        Mesh mesh = Session.Named("pieces").transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh;
        // The combined export is expected to hold 8 vertices, with the red tint and a UV at the
        // unshifted 8/9 surviving the round trip.
        Assert.Equal(8, mesh.vertexCount);
        Assert.Contains(mesh.vertices, v => Math.Abs(v.x - 3.25f) < 1e-4 && Math.Abs(v.y - 3) < 1e-4);
        Assert.Contains(mesh.colors, c => c.r == 1 && c.g == 0);
        Assert.Contains(UVs(mesh), uv => Math.Abs(uv.y - 8 / 9f) < 1e-4);
    }

    [Fact]
    public void QuitEndsTheHost()
    {
        // The select after Quit is expected to have no effect, so the host stops taking commands
        // once quit is requested.
        Session.Play("click ClickedFileDropdown", "click Quit", "select Wall(Clone)");
        Assert.True(Application.quitRequested);
        Assert.False(Host.helper.Modifier.activeSelf);
    }

    [Fact]
    public void ATintedPieceEnabledAgainGetsAFreshCopyOfItsOriginalMesh()
    {
        Session.Play("select Wall(Clone)", "click [Row 2][Column 3", "active Wall(Clone) off", "active Wall(Clone) on");
        // Right after the Wall is enabled again, the shown mesh is still meshInst.
        Assert.Same(Wall.mf.sharedMesh, Wall.meshInst);
        Host.Run("wait 0.4");
        // After 0.4 seconds of waited time the shown mesh is no longer meshInst, and meshInst
        // holds the original top-row UV of 8/9 instead of the shifted 6/9.
        Assert.NotSame(Wall.mf.sharedMesh, Wall.meshInst);
        Assert.Equal(8 / 9f, UVs(Wall.meshInst)[0].y, 4);
    }
}
