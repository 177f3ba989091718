/*
 * Loads hunt definitions from a CSV TextAsset when play starts, using a same-named file from the
 * asset bundle manager in place of the serialized asset when one is found, and keeps the parsed
 * rows in memory. On each scene change it stores the new location data. It then places hunts right
 * away, or subscribes to the scene manager's flash-scene event and places them when that fires.
 * Placing picks the definitions whose SceneId equals the location's UniqueId and matches each to a
 * gtHuntPeck in the scene by GameObject name. Subclasses can change how a matched marker is set up
 * by overriding SetupHuntPeck.
 */
using System;
using System.Collections.Generic;
using pellaNo.Objects;
using UnityEngine;
using pellaNo.Utilities;
using pellaNo.GameSystems;

namespace pellaNo.Manager
{
    /// <summary>
    /// One hunt row from the CSV; the order of assignments in ParseCSV decides which column fills
    /// each field.
    /// </summary>
    public class gtHuntPeckDef
    {
        /// <summary>
        /// Compared with the GameObject name of each gtHuntPeck by PlaceHuntsInScene.
        /// </summary>
        public string TargetName;
        /// <summary>
        /// Compared with gtLocationData.UniqueId to choose the definitions for the current scene.
        /// </summary>
        public string SceneId;
        public string Nodes;

        public int CashMin;
        public int CashMax;
        public int CashPercent;
        public int GemAmount;
        public int GemPercent;

        public int XpMin;
        public int XpMax;
        public int XpPercent;

        public int EnergyMin;
        public int EnergyMax;
        public int EnergyPercent;

        /// <summary>
        /// Defaults to -1 when its cell is missing or empty, while the other numeric fields default
        /// to 0.
        /// </summary>
        public int Cooldown;

        public string AnimationName;
        public string SoundEffect;
        public string PrefabName;
    }

    public class gtHuntPeckManager : gtComponent
    {
        protected readonly string MetaKey = "HuntManager";
        protected readonly string HuntJsonKey = "hunts";

        private List<gtHuntPeckDef> huntPeckDefs;
        private gtLocationData locationData;

        /// <summary>
        /// Its name is used at runtime to look up a replacement from the asset bundle.
        /// </summary>
        [SerializeField]
        private TextAsset huntCSV;

        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();
            // Parsing happens only in play mode, so huntPeckDefs stays null outside it.
            if (Application.isPlaying)
            {
                //Load the csv asset from asset bundle
                TextAsset ta = gtAssetBundleManager.LoadFile<TextAsset>(huntCSV.name);
                // If the bundle has no file with that name, the serialized asset is parsed
                // instead.
                if (ta != null)
                {
                    huntCSV = ta;
                }

                huntPeckDefs = ParseCSV(gtCSV.GetCSVDataFromTextAsset(huntCSV));
            }
        }

        public override void OnDestroy()
        {
            SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
            if (sceneManager)
            {
                // Unsubscribing stops the event from calling PlaceHuntsInScene on a destroyed
                // component.
                sceneManager.OnFlashScenesFinishedLoading -= PlaceHuntsInScene;
            }

            base.OnDestroy();
        }

        public override void OnPostSceneChange(gtLocationData sceneData)
        {
            locationData = sceneData;
            // locationData is overwritten even with null, and then nothing is placed for that
            // scene.
            if (locationData == null) return;

            SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
            if (sceneManager != null && !sceneManager.IsFlashScenesFinishedLoading)
            {
                // Removing before adding keeps a single subscription when several scene changes
                // arrive before loading finishes.
                sceneManager.OnFlashScenesFinishedLoading -= PlaceHuntsInScene;
                sceneManager.OnFlashScenesFinishedLoading += PlaceHuntsInScene;
            }
            else
            {
                // Reached when there is no scene manager or its flash scenes have already loaded.
                PlaceHuntsInScene();
            }
        }

        protected virtual void SetupHuntPeck(gtHuntPeck huntPeck, gtHuntPeckDef def)
        {
            huntPeck.Initialize(def);
        }

        private void PlaceHuntsInScene()
        {
            // Depends on huntPeckDefs having been parsed in OnPostLoadInit and on locationData
            // from the latest scene change.
            List<gtHuntPeckDef> huntsInScene = GetDefsBySceneId(locationData.UniqueId);
            gtHuntPeck[] markers = GameObject.FindObjectsOfType<gtHuntPeck>();

            for (int i = 0; i < huntsInScene.Count; i++)
            {
                bool foundMarker = false;
                for (int j = 0; j < markers.Length; j++)
                {
                    // The first marker with the right name wins; a definition with no match
                    // produces the warning below.
                    if (huntsInScene[i].TargetName == markers[j].gameObject.name)
                    {
                        SetupHuntPeck(markers[j], huntsInScene[i]);
                        foundMarker = true;
                        break;
                    }
                }

                if (!foundMarker)
                {
                    gtLogger.LogWarning("hunt", "Could not find marker with name '{0}' in scene '{1}'", huntsInScene[i].TargetName, huntsInScene[i].SceneId);
                }
            }
        }

        private List<gtHuntPeckDef> GetDefsBySceneId(string sceneId)
        {
            List<gtHuntPeckDef> hunts = new List<gtHuntPeckDef>();
            for (int i = 0; i < huntPeckDefs.Count; i++)
            {
                if (sceneId == huntPeckDefs[i].SceneId)
                {
                    hunts.Add(huntPeckDefs[i]);
                }
            }

            return hunts;
        }

        private List<gtHuntPeckDef> ParseCSV(List<List<string>> csv)
        {
            List<gtHuntPeckDef> rtn = new List<gtHuntPeckDef>();
            for (int i = 0; i < csv.Count; i++)
            {
                List<string> csvRow = csv[i];
                // Skips empty rows, rows whose first cell is empty, and rows starting with '#'.
                if (csvRow.Count == 0 || csvRow[0].Length == 0 || csvRow[0][0] == '#') continue;

                gtHuntPeckDef def = new gtHuntPeckDef();
                int cellIndex = 0;
                // Each cellIndex++ moves one column, so CashMin reads column 3 and PrefabName
                // reads column 17 (zero-based).
                def.TargetName = GetCol(cellIndex++, csvRow);
                def.SceneId = GetCol(cellIndex++, csvRow);
                def.Nodes = GetCol(cellIndex++, csvRow);

                // Convert.ToInt32 throws FormatException on non-numeric text; missing or empty
                // cells become "0" first.
                def.CashMin = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.CashMax = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.CashPercent = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.GemAmount = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.GemPercent = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));

                def.XpMin = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.XpMax = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.XpPercent = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.EnergyMin = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.EnergyMax = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));
                def.EnergyPercent = Convert.ToInt32(GetCol(cellIndex++, csvRow, "0"));

                def.Cooldown = Convert.ToInt32(GetCol(cellIndex++, csvRow, "-1"));
                def.AnimationName = GetCol(cellIndex++, csvRow);
                def.SoundEffect = GetCol(cellIndex++, csvRow);
                def.PrefabName = GetCol(cellIndex++, csvRow);

                // An empty animation cell falls back to "special".
                if (string.IsNullOrEmpty(def.AnimationName))
                {
                    def.AnimationName = "special";
                }

                rtn.Add(def);
            }

            return rtn;
        }

        private string GetCol(int index, List<string> csvRow, string defaultRtn = "")
        {
            // Short rows are accepted: a row with 5 cells gets defaults for CashMax onward.
            if (index >= csvRow.Count || string.IsNullOrEmpty(csvRow[index]))
            {
                return defaultRtn;
            }
            return csvRow[index];
        }
    }
}
