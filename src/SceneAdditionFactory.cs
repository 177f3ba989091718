using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;

/// <summary>
/// Reads sceneAnims.csv and place scene animations from csv file according to the values 
/// in the file. Place this on the Scene Addition Manager
/// </summary>
public class SceneAdditionFactory : gtComponent
{
    private const string PrefabResourceDir = "Prefabs/SceneAdditions/";

    /// <summary> Holds all information on the scene anims. </summary>
    public class SceneAnim
    {
        public string Id;
        public string Location;
        public string Marker;
        public string Prefab;
        public Color Colour;
        public int Anims;
    }

    /// <summary> Dictionary to hold all of the scene anims readd in from the CSV. </summary>
    private Dictionary<string, List<SceneAnim>> sceneAnims = null;

    /// <summary> Cached off the location data as we wait for the flash scenes to finish loading. </summary>
    gtLocationData sceneData;

    /// <summary> CSV Data file containing all scene anims. </summary>
    [SerializeField]
    private TextAsset sceneAnimsCSV = null;
    
    /// <summary>
    /// Parsing happens in OnAwake so the table is filled before the first OnPostSceneChange can
    /// look a scene up in it.
    /// </summary>
    protected override void OnAwake()
    {
        sceneAnims= new Dictionary<string, List<SceneAnim>>();
        ParseSceneAnimsCSV();
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        SceneManager sceneMan = GameManager.Instance.GetGtComponent<SceneManager>();
        // Cached because the OnFlashScenesFinishedLoading handler takes no arguments and reads the
        // location from this field.
        this.sceneData = sceneData;
        // If flash scenes are still loading, attaching waits for the event. If no SceneManager is
        // found, nothing is attached for this scene.
        if (sceneMan && !sceneMan.IsFlashScenesFinishedLoading)
        {
            sceneMan.OnFlashScenesFinishedLoading += AttachSceneAnims;
        }
        else if(sceneMan)
        {
            AttachSceneAnims();
        }
    }

    public void AttachSceneAnims()
    {
        if (sceneData != null)
            StartCoroutine(AttachSceneAnims(sceneData));
    }


    public void OnDestroy()
    {
        SceneManager sceneMan = GameManager.Instance.GetGtComponent<SceneManager>();
        if (sceneMan)
        {
            // Unsubscribing stops the manager from calling AttachSceneAnims on a destroyed
            // component.
            sceneMan.OnFlashScenesFinishedLoading -= AttachSceneAnims;
        }
        base.OnDestroy();
    }
    
    /// <summary> Place the scene anims from csv file according to the sceneData given. </summary>
    public IEnumerator AttachSceneAnims(gtLocationData sceneData)
    {
        gtFlashScene currentScene = gtLocation.CurrentLocation.mainScene;
        // A scene with no rows in the table exits here without waiting. Rows are keyed by their
        // Location column, which must equal the scene name.
        if (currentScene == null || !sceneAnims.ContainsKey(sceneData.SceneName))
        {
            yield break;
        }

        // Waits at most 100 frames for the main scene to initialise. After that it logs a warning
        // and places nothing.
        int tries = 0;
        while (!currentScene.Initialized && tries < 100)
        {
            yield return new WaitForEndOfFrame();
            ++tries;
        }

        if (tries >= 100)
        {
            gtLogger.LogWarning("manager", "Current Scene hasn't been initialized!");
            yield break;
        }

        List<SceneAnim> sceneAnimsForLoc = sceneAnims[sceneData.SceneName];
        GameObject[] markersInScene = GameObject.FindGameObjectsWithTag("Marker");
        for (int i = 0; i < sceneAnimsForLoc.Count; ++i)
        {
            SceneAnim sceneAnim = sceneAnimsForLoc[i];
            bool found = false;
            // Every object tagged Marker is expected to carry a gtMarker. A marker name shared by
            // several markers gets one copy of the prefab on each of them.
            for (int j = 0; j < markersInScene.Length; ++j)
            {
                gtMarker marker = markersInScene[j].GetComponent<gtMarker>();
                if (sceneAnim.Marker == marker.name)
                {
                    PlaceSceneAddition(sceneAnim, marker);
                    found = true;
                }
            }

            if (!found)
            {
                gtLogger.LogWarning("scene additions", "Could not find a marker to place the scene addition on. Id: {0}, Location: {1}, Marker: {2}", sceneAnim.Id, sceneAnim.Location, sceneAnim.Marker);
            }
        }
    }

    /// <summary> Place the scene addition at the marker provided. </summary>
    public void PlaceSceneAddition(SceneAnim sceneAnim, gtMarker marker)
    {
        // The Prefab column holds only a name. For example, "Birds" is loaded from
        // Prefabs/SceneAdditions/Birds.prefab.
        GameObject prefab = gtFileManager.LoadResource<GameObject>(new AssetPath(PrefabResourceDir, sceneAnim.Prefab, ".prefab"));
        if (prefab == null)
        {
            gtLogger.LogError("game", "Could not load scene anim prefab located at {0}", PrefabResourceDir + sceneAnim.Prefab);
            return;
        }
        gtFlashScene flashScene = Instantiate(prefab).GetComponent<gtFlashScene>();
        // Each instance is named after its row Id, so placed additions can be told apart by name.
        flashScene.gameObject.name = sceneAnim.Id;
        flashScene.tintColour = sceneAnim.Colour;
        // The flash scene is initialised before attaching. Placement uses the prefab's own
        // "_placement_marker" as the anchor point.
        flashScene.InitFlashScene(null);
        flashScene.AttachToMarker(marker, flashScene.FindMarkerByName("_placement_marker"), true, 0, false, false);

    }

    /// <summary> Parses the Scene Anims CSV in the attached file. </summary>
    private void ParseSceneAnimsCSV()
    {
        if (!sceneAnimsCSV)
        {
            gtLogger.LogError("manager", "Scene Anims Csv not attached to the Scane anims factory. Please attach in the inspector.");
            return;
        }
        
        // A text asset of the same name found through the asset bundle manager takes precedence.
        // The inspector asset is only the fallback.
        TextAsset text = gtAssetBundleManager.LoadFile<TextAsset>(sceneAnimsCSV.name);

        if (!text)
        {
            text = sceneAnimsCSV;
        }

        if (string.IsNullOrEmpty(text.text))
            return;

        List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(text);

        for (int i = 0; i < csvData.Count; ++i)
        {
            List<string> line = csvData[i];

            //ignore the whole line if the first field is prefixed with a '#' character
            if (line.Count > 0 && line[0].Length > 0 && line[0][0] == '#')
                continue;

            SceneAnim anim = new SceneAnim();

            // Column order is Id, Location, Marker, Prefab, Colour, Anims. A row with fewer than
            // six fields throws ArgumentOutOfRangeException. A non-numeric Anims field throws
            // FormatException.
            int fieldNum = 0;
            anim.Id= line[fieldNum++];
            anim.Location = line[fieldNum++];
            anim.Marker = line[fieldNum++];
            anim.Prefab = line[fieldNum++];
            anim.Colour = gtConvert.ConvertStringToColor(line[fieldNum++]);
            anim.Anims = Convert.ToInt32(line[fieldNum++]);

            // Rows are grouped by location and keep file order within a group. Duplicate Ids are
            // not checked.
            if (!sceneAnims.ContainsKey(anim.Location))
            {
                sceneAnims.Add(anim.Location, new List<SceneAnim>());
            }
            sceneAnims[anim.Location].Add(anim);
        }
    }
}
