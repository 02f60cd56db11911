/*
 * Drives the editor's UI: the toolbar toggles, the two-colour gradient picker, the 9x9 grid of
 * SelectorButtons, and file dialogs for importing models, exporting, and saving or loading scenes
 * as JSON. TestUVShift.Deserialize finds prefabs only after Start has filled the static
 * prefabDictionary with prefab names. Selection from the scene (RTObjectSelection) and from the
 * RuntimeHierarchy panel is mirrored between the two. That selection decides whether the Modifier
 * panel is shown, and one shared timestamp throttles both handlers. Colour and cell changes are
 * pushed to each selected object's TestUVShift, which rebuilds its mesh copy.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using SFB;
using TriLib;
using RLD;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using RuntimeInspectorNamespace;

public class SelectorHelper : MonoBehaviour
{
    public Canvas mMatSelectorCanvas;
    public SelectorButton buttonPrefab;
    public RectTransform buttonGrid;
    /// <summary>
    /// Filled by FillUpButtons in grid order, so entry n is the cell with row n / 9 and column n %
    /// 9.
    /// </summary>
    public List<SelectorButton> spawnedButtons = new List<SelectorButton>(); 
    public GameObject Modifier;
    public RuntimeInspector runtimeInspector;
    public RuntimeHierarchy runtimeHierarchy;
    public Color ColorButtonOff;
    public Color ColorButtonOn;
    public Slider sliderTop;
    public Slider sliderBot;

    public Button ColorOne;
    public Button ColorTwo;
    public Button GoColors;
    public Button HierarchyButton;
    public Button InspectorButton;
    public Button FileDropdownButton;
    public Button HelpButton;
    public GameObject bottomHelper;
    public GameObject fileDropDown;
    /// <summary>
    /// Prefabs that can be recreated from saved files; Start drops null entries and registers each
    /// under its GameObject name.
    /// </summary>
    public List<TestUVShift> prefabList = new List<TestUVShift>();
    public RuntimeMeshBatcherController rmbc;
    
    /// <summary>
    /// Static and case-insensitive, so its contents outlive this component and saved names match
    /// regardless of case; a later prefab with the same name replaces an earlier one.
    /// </summary>
    public static Dictionary<string, TestUVShift> prefabDictionary
        = new Dictionary<string, TestUVShift>(StringComparer.OrdinalIgnoreCase);
    public static SelectorHelper get;
    public GameObject BGBlock;
    public Material defaultMat;
    public RuntimeAnimatorController runtimeController;

    /// <summary>
    /// Starts at 0, so the dropdown is not checked until 0.1 s of game time has passed.
    /// </summary>
    float lastTimeCheckedFileDropdown = 0;
    /// <summary>
    /// Set from the export dialog before its result is checked, so an empty result is stored as
    /// well.
    /// </summary>
    public static string lastExportPath;

    /// <summary>
    /// Keeps BGBlock active exactly while the colour picker is active, checked every physics step.
    /// </summary>
    void FixedUpdate()
    {
        CheckFileDropdown();
        if (ColorPicker.Instance.isActiveAndEnabled)
        {
            if (!BGBlock.gameObject.activeInHierarchy)
                BGBlock.SetActive(true);
        }
        else
        {
            if (BGBlock.gameObject.activeInHierarchy)
                BGBlock.SetActive(false);
        }
    }
    
    public void CheckFileDropdown()
    {
        // Throttled to one check per 0.1 s of game time.
        if (!IntervalElapsedSince(lastTimeCheckedFileDropdown, .1f))
            return;
        lastTimeCheckedFileDropdown = Time.time;
        
        // While the pointer is over any UI element, including the dropdown itself, the dropdown
        // stays open; once the pointer is elsewhere it closes within about 0.1 s.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return;

        if (fileDropDown.gameObject.activeInHierarchy)
            fileDropDown.gameObject.SetActive(false);
    }
    
    public void ClickedFileDropdown()
    {
        fileDropDown.gameObject.SetActive(!fileDropDown.gameObject.activeInHierarchy);
        // The colour is read after the toggle, so it reflects the new state.
        FileDropdownButton.image.color = (fileDropDown.gameObject.activeInHierarchy ? ColorButtonOn : ColorButtonOff);
    }
    
    public void SelectColorOne()
    {
        // Opens the picker at the current swatch colour; each change goes to OnColorChanged.
        ColorPicker.Instance.Show(OnColorChanged, ColorOne.image.color);
        BGBlock.SetActive(true);
    }
    
    public void SelectColorTwo()
    {
        ColorPicker.Instance.Show(OnColorChangedTwo, ColorTwo.image.color);
        BGBlock.SetActive(true);
    }

    public void GoColor()
    {
        // Both ends of the gradient get ColorOne, so on a mesh with some height DoRemap returns
        // that colour for every vertex: with from2 equal to to2 the scaled term is zero.
        foreach (GameObject go in MonoSingleton<RTObjectSelection>.Get.SelectedObjects)
        {
            TestUVShift t = go.GetComponent<TestUVShift>();
            if (t != null)
            {
                t.desiredColor = ColorOne.image.color;
                t.ExtraGradAmountTop = sliderTop.value;
                t.bottomColor = ColorOne.image.color;
                t.ExtraGradAmount = sliderBot.value;
                // Passing true makes GetShwifty rewrite vertex colours as well as UVs.
                t.GetShwifty(true);
            }
        }
    }
    
    public void HideColorPicker()
    {
        ColorPicker.Instance.Close();
    }
    
    public void GoBothColor()
    {
        foreach (GameObject go in MonoSingleton<RTObjectSelection>.Get.SelectedObjects)
        {
            TestUVShift t = go.GetComponent<TestUVShift>();
            if (t != null)
            {
                t.desiredColor = ColorOne.image.color;
                t.ExtraGradAmountTop = sliderTop.value;
                t.bottomColor = ColorTwo.image.color;
                t.ExtraGradAmount = sliderBot.value;
                t.GetShwifty(true);
            }
        }
    }
    
    /// <summary>
    /// Hides BGBlock half a second after being started as a coroutine.
    /// </summary>
    public IEnumerator HideBG()
    {
        yield return new WaitForSeconds(.5f);
        BGBlock.gameObject.SetActive(false);
    }
    
    void OnColorChanged(Color32 color)
    {
        ColorOne.image.color = color;
        // The swatch always updates; selected objects are recoloured only while the picker's
        // changeImmed toggle is on.
        if (ColorPicker.Instance.changeImmed.isOn)
            GoColor();
    }
    
    void OnColorChangedTwo(Color32 color)
    {
        ColorTwo.image.color = color;
        // Same as OnColorChanged, but applies the two-colour gradient from both swatches.
        if (ColorPicker.Instance.changeImmed.isOn)
            GoBothColor();
    }

    public void Import()
    {
        var extensions = new[] {
            new ExtensionFilter("FBX Files", "fbx" ),
            new ExtensionFilter("OBJ Files", "obj" ),
            new ExtensionFilter("All Files", "*" ),
        };
        // Multi-select dialog. Each chosen path that passes Get.IsNotNullOrEmpty and exists on
        // disk is loaded separately, and the returned objects are not kept here.
        StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensions, true, (paths) => {
            for (int i = 0; i < paths.Length; i++)
            {
                if (Get.IsNotNullOrEmpty(paths[i]) && File.Exists(paths[i]))
                {
                    LoadInternal(paths[i]);
                }
            }
        });
    }
    
    public void Export()
    {
        var extensions = new[] {
            new ExtensionFilter("FBX", "fbx" ),
        };
        // The chosen path is only recorded in lastExportPath, since CombineExportableMeshes takes
        // no argument; an existing file at that path is deleted first.
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", "", "Export", extensions, (path) => {
            lastExportPath = path;
            if (Get.IsNotNullOrEmpty(path))
            {
                if (File.Exists(path))
                    File.Delete(path);
                rmbc.CombineExportableMeshes();
            }
        });
    }

    public void ToggleHelp()
    {
        // Each toggle flips its panel and then colours its button from the panel's new state.
        bottomHelper.gameObject.SetActive(!bottomHelper.gameObject.activeInHierarchy);
        HelpButton.image.color = (bottomHelper.gameObject.activeInHierarchy ? ColorButtonOn : ColorButtonOff);
    }
    
    public void ToggleRuntimeInspector()
    {
        runtimeInspector.gameObject.SetActive(!runtimeInspector.gameObject.activeInHierarchy);
        InspectorButton.image.color = (runtimeInspector.gameObject.activeInHierarchy ? ColorButtonOn : ColorButtonOff);
    }
    
    public void ToggleRuntimeHierarchy()
    {
        runtimeHierarchy.gameObject.SetActive(!runtimeHierarchy.gameObject.activeInHierarchy);
        HierarchyButton.image.color = (runtimeHierarchy.gameObject.activeInHierarchy ? ColorButtonOn : ColorButtonOff);
    }
    
    void Start()
    {
        // Null entries would throw on .name below.
        Get.RemoveNullEntries(prefabList);
        for (int i=0; i < prefabList.Count; i++)
        {
            // prefabName is copied from the prefab asset's name, so Serialize writes a key this
            // dictionary can resolve when loading.
            prefabDictionary[prefabList[i].name] = prefabList[i];
            prefabList[i].prefabName = prefabList[i].name;
        }
        
        // Both selection sources are hooked so either one can update the other and the Modifier
        // panel.
        MonoSingleton<RTObjectSelection>.Get.Changed += OnSelectionChanged;
        runtimeHierarchy.SelectionChangedEvent.AddListener(HierarchySelected);
        FillUpButtons();
        // Panels start hidden and their buttons off; the help button starts on whatever
        // bottomHelper's actual state is.
        Modifier.gameObject.SetActive(false);
        runtimeHierarchy.gameObject.SetActive(false);
        runtimeInspector.gameObject.SetActive(false);
        HierarchyButton.image.color = ColorButtonOff;
        InspectorButton.image.color = ColorButtonOff;
        HelpButton.image.color = ColorButtonOn;
        FileDropdownButton.image.color = (fileDropDown.gameObject.activeInHierarchy ? ColorButtonOn : ColorButtonOff);
        // Keeps the picker windows out of the RuntimeHierarchy list.
        RuntimeInspectorUtils.IgnoredTransformsInHierarchy.Add(ColorPicker.Instance.transform);
        RuntimeInspectorUtils.IgnoredTransformsInHierarchy.Add(ObjectReferencePicker.Instance.transform);
    }

    /// <summary>
    /// True once Time.time has reached thisTime + interval. For example, thisTime 2.0 and interval
    /// 0.1 give false at 2.05 and true from 2.1 on.
    /// </summary>
    public bool IntervalElapsedSince(float thisTime, float interval)
    {
        return !(thisTime + interval > Time.time);
    }

    /// <summary>
    /// Shared by HierarchySelected and OnSelectionChanged, so whichever of the two runs within 0.1
    /// s of the other returns early.
    /// </summary>
    float lastTimeChangedSelection = 0;
    void HierarchySelected()
    {
        if (!IntervalElapsedSince(lastTimeChangedSelection, .1f))
            return;
        lastTimeChangedSelection = Time.time;
        
        List<GameObject> selection = new List<GameObject>();
        // Replaces the whole scene selection with the one object picked in the hierarchy.
        selection.Add(runtimeHierarchy.CurrentSelection.gameObject);
        MonoSingleton<RTObjectSelection>.Get.SetSelectedObjects(selection, true);
        // GetComponentInChildren also checks the object itself, so the Modifier shows when the
        // object or a child carries TestUVShift.
        if (runtimeHierarchy.CurrentSelection.gameObject.GetComponentInChildren<TestUVShift>())
            Modifier.gameObject.SetActive(true);
        else
            Modifier.gameObject.SetActive(false);
    }

    public void Load()
    {
        var extensions = new[] {
            new ExtensionFilter("Json Files", "txt", "json" ),
        };
        // Single-file dialog; only the first path is used.
        StandaloneFileBrowser.OpenFilePanelAsync("Open File", "", extensions, false, (paths) => {
            if (paths.Length > 0)
            {
                if (Get.IsNotNullOrEmpty(paths[0]) && File.Exists(paths[0]))
                {
                    JSONObject jsonObj = JSONObject.Create(System.IO.File.ReadAllText(paths[0]));
                    if (!jsonObj.IsNull)
                    {
                        // LoadAll destroys every current piece before rebuilding from the array,
                        // so loading replaces the scene's pieces rather than adding to them.
                        if (jsonObj.HasField("Objs"))
                            TestUVShift.LoadAll(jsonObj["Objs"]);
                    }
                }
            }
        });
    }

    public void Save()
    {
        var extensions = new[] {
            new ExtensionFilter("Json", "json" ),
            new ExtensionFilter("Text", "txt" ),
        };
        
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", "", "NewFile", extensions, (path) => {
            if (string.IsNullOrEmpty(path))
                return;

            JSONObject jsonObj = JSONObject.Create();
            // Writes one object whose Objs field holds an entry per TestUVShift found, printed
            // without indentation.
            jsonObj.AddField("Objs", TestUVShift.SaveAll());
            if (File.Exists(path))
                File.Delete(path);
            System.IO.File.WriteAllText(path, jsonObj.Print(JSONObject.JSONPretty.NotPretty));
        });
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void FillUpButtons()
    {
        // 81 buttons make a 9x9 grid, matching the 9 columns TestUVShift divides its UVs by.
        for (int i = 0; i < 81; i++)
        {
            SelectorButton button = Instantiate(buttonPrefab, buttonGrid).GetComponent<SelectorButton>();
            if (button != null)
            {
                spawnedButtons.Add(button);
                button.buttonColumn = (i % 9);
                // Equals integer division i / 9. For i = 17, floor((17 - 0.01) / 9) = floor(1.888)
                // = 1; for i = 18 the offset is skipped and the result is 2.
                button.buttonRow = Mathf.FloorToInt((i - (i % 9 == 0 ? 0 : .01f)) / 9);
                button.name = string.Format("[Row {0}][Column {1}", button.buttonRow, button.buttonColumn);
                // Sprite i shows only if possibleSprites holds at least i + 1 entries.
                button.index = i;
            }
        }
    }
    
    void OnSelectionChanged(ObjectSelectionChangedEventArgs args)
    {
        if (!IntervalElapsedSince(lastTimeChangedSelection, .1f))
            return;
        lastTimeChangedSelection = Time.time;
        // Only the first selected object decides whether the Modifier shows and which transform
        // the hierarchy highlights.
        if (MonoSingleton<RTObjectSelection>.Get.SelectedObjects.Count > 0)
        {
            if (MonoSingleton<RTObjectSelection>.Get.SelectedObjects[0].gameObject.GetComponentInChildren<TestUVShift>())
            {
                Modifier.gameObject.SetActive(true);
            }
            else
            {
                Modifier.gameObject.SetActive(false);
            }

            // Mirrored into the hierarchy only while that panel is visible.
            if (runtimeHierarchy.gameObject.activeInHierarchy)
                runtimeHierarchy.Select(MonoSingleton<RTObjectSelection>.Get.SelectedObjects[0].transform);
        }
        else
        {
            Modifier.gameObject.SetActive(false);
        }
    }
    
    GameObject LoadInternal(string filename, byte[] fileBytes = null, int browserFilesCount = -1) {
        var assetLoaderOptions = GetAssetLoaderOptions(filename);
        GameObject res = null;
        // The loader is disposed when this block ends, after loading and validation but before the
        // default material is applied below.
        using (var assetLoader = new AssetLoader()) {
                assetLoader.OnMetadataProcessed += AssetLoader_OnMetadataProcessed;
                try {
                    //if there is a specified bytes for the file
                    if (fileBytes?.Length > 0) {
                        res = assetLoader.LoadFromMemoryWithTextures(fileBytes, FileUtils.GetFileExtension(filename), assetLoaderOptions);
                    }
                    //otherwise the filename
                    else if (!string.IsNullOrEmpty(filename)) {
                        res = assetLoader.LoadFromFileWithTextures(filename, assetLoaderOptions);
                    }
                    //or throw exception
                    else {
                        throw new Exception("File not selected");
                    }
                    // Only logs when no mesh was read; the loaded object is still returned.
                    CheckForValidModel(assetLoader, filename);
                } catch(Exception exception) {
                    // Exceptions are logged with the file name and the method carries on; res
                    // stays null if the load call threw.
                    Debug.LogError(string.Format("{0} Error: {1}", filename, exception));
                }
            }
        if (res != null)
        {
            // Every renderer in the loaded hierarchy gets defaultMat, so imported materials are
            // replaced.
            Renderer[] rendList = res.GetComponentsInChildren<Renderer>();
            for (int j = 0; j < rendList.Length; j++)
            {
                if (rendList[j] != null)
                    rendList[j].sharedMaterial = defaultMat;
            }
        }
        return res;
    }
    
    void CheckForValidModel(AssetLoaderBase assetLoader, string fileName) {
        if (assetLoader.MeshData == null || assetLoader.MeshData.Length == 0) {
            Debug.LogError(string.Format("{0} file contains no meshes", fileName));
        }
    }
    
    AssetLoaderOptions GetAssetLoaderOptions(string filename, int transpValue = 0, int shadingValue = 1) {
        var assetLoaderOptions = AssetLoaderOptions.CreateInstance();
        // \\ SETTINGS //
        bool isAnimation =
            Path.GetFileNameWithoutExtension(filename).StartsWith("anim");

        assetLoaderOptions.DontLoadCameras = true; //dontLoadCams
        assetLoaderOptions.DontLoadLights = true; //dontLoadLights
        // \\ ANIMATIONS //
        assetLoaderOptions.UseLegacyAnimations = !isAnimation;
        // Files whose name starts with "anim" (case-sensitive) are set up for Mecanim with
        // runtimeController and a generated avatar; all others use legacy animation and no avatar.
        assetLoaderOptions.DontGenerateAvatar = !isAnimation;
        assetLoaderOptions.AnimatorController = (isAnimation ? runtimeController : null);
        assetLoaderOptions.UseOriginalPositionRotationAndScale = true;

        // MATERIALS
        switch (transpValue) {
            // -- Transparency Mode
            case 0:
                // With the default transpValue 0, alpha materials are disabled; values 1 to 3 pick
                // a transparency mode, and any other value leaves the loader default.
                assetLoaderOptions.DisableAlphaMaterials = true;
                break;
            case 1:
                assetLoaderOptions.MaterialTransparencyMode = MaterialTransparencyMode.Alpha;
                break;
            case 2:
                assetLoaderOptions.MaterialTransparencyMode = MaterialTransparencyMode.Cutout;
                break;
            case 3:
                assetLoaderOptions.MaterialTransparencyMode = MaterialTransparencyMode.Fade;
                break;
        }

        switch (shadingValue) {
            // -- Shading Mode
            case 1:
                // The default shadingValue 1 selects roughness shading; values other than 1 and 2
                // keep the loader default.
                assetLoaderOptions.MaterialShadingMode = MaterialShadingMode.Roughness;
                break;
            case 2:
                assetLoaderOptions.MaterialShadingMode = MaterialShadingMode.Specular;
                break;
        }

        assetLoaderOptions.AddAssetUnloader = true; //unloadAssets

        // Advanced Configs //
        assetLoaderOptions.AdvancedConfigs.Add(AssetAdvancedConfig.CreateConfig(AssetAdvancedPropertyClassNames.FBXImportDisableDiffuseFactor, true)); //dfflag

        return assetLoaderOptions;
    }
    
    void AssetLoader_OnMetadataProcessed(AssimpMetadataType metadataType, uint metadataIndex, string metadataKey, object metadataValue)
    {
    }
}
