/*
 * Runs the game's UI as a single shared component. It keeps a registry of canvases, each with its
 * open and close callbacks, and sorts canvases into named layers that OnAwake builds from
 * `layers`. It also tracks one current screen. OnAwake must run first, because it creates the
 * registry and layers that almost every other method reads. OnPostLoadInit and OnPostSceneChange
 * instantiate HUD prefabs under named scene nodes through LoadCanvas, and the new canvases then
 * call AddToUIManager. OpenCanvas and CloseCanvas route a canvas by its priority. Screen changes
 * go OpenScreen → current screen closes → OpenScreen again → opener → SetCurrentScreen, which
 * hands over the pending data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.UI;
using pellaNo.Objects;

namespace pellaNo.Manager
{
    public class gtUIManager : gtStaticComponent<gtUIManager>
    {
        /// <summary>
        /// Read by LoadUIObjects, which in debug play sessions passes it to ToggleUIVisibility so
        /// HUD nodes start shown or hidden.
        /// </summary>
        public static bool UIVisibility = true;
        public static bool AllowTouches = true;

        /// <summary>
        /// Compared numerically. Low, Medium and High (above ConcedePriority) are managed by a
        /// gtUILayer. None, AlwaysOn and ConcedePriority are opened or closed directly through
        /// their callbacks.
        /// </summary>
        public enum Priority
        {
            None = -1,
            AlwaysOn = 0,
            ConcedePriority = 1,
            Low = 2,
            Medium = 3,
            High = 4
        }

        public gtUIScreen CurrentUIScreen { get { return currentScreen; } }
        /// <summary>
        /// Null while no screen is current, for example between ShutdownScreen and the next
        /// SetCurrentScreen.
        /// </summary>
        public string CurrentUIScreenName { get { return currentScreen == null ? null : currentScreen.ScreenName; } }

        [Serializable]
        public class HudPrefab
        {
            public gtCanvas canvasPrefab;
            /// <summary>
            /// Name of the scene GameObject that LoadCanvas looks up with GameObject.Find and uses
            /// as the parent. ToggleUIVisibility also compares parent names against it.
            /// </summary>
            public string HudNodeName = "HudLayer";
        }

        [Serializable]
        public class ScreenPrefab
        {
            public gtCanvas canvasPrefab;
            /// <summary>
            /// Matched exactly in LoadScreenPrefab. An empty requested name matches the first
            /// usable entry instead.
            /// </summary>
            public string ScreenName;
        }

        /// <summary>
        /// The registry and the layers store these entries. Lookups compare the `canvas` field by
        /// reference, so one canvas maps to at most one entry.
        /// </summary>
        public class CanvasReference
        {
            public gtCanvas canvas;
            public gtCanvas.OnStartOpenCallback openCB;
            public gtCanvas.CloseLayerCB closeCB;

            public CanvasReference(gtCanvas canvas, gtCanvas.OnStartOpenCallback openCB, gtCanvas.CloseLayerCB closeCB)
            {
                this.canvas = canvas;
                this.openCB = openCB;
                this.closeCB = closeCB;
            }
        }

        /// <summary>
        /// OnAwake creates one gtUILayer per name, in this order. The first name is the default
        /// layer for any canvas whose canvasLayer is empty.
        /// </summary>
        public string[] layers = new string[] {"Main", "Popup"};

        /// <summary>
        /// Instantiated by LoadPersistentHUDs under the manager's own GameObject rather than under
        /// a named scene node.
        /// </summary>
        public gtCanvas[] PersistentHUDs = new gtCanvas[0];
        public HudPrefab[] HudPrefabs = new HudPrefab[0];
        public ScreenPrefab[] ScreenPrefabs = new ScreenPrefab[0];
        /// <summary>
        /// Searched in order by InstantiateUIPrefab for the first prefab carrying a given component
        /// type.
        /// </summary>
        public gtCanvas[] UIPrefabs = new gtCanvas[0];
        
        protected gtUIScreen currentScreen;
        /// <summary>
        /// Holds data from OpenScreen until SetCurrentScreen hands it to the new screen and clears
        /// it.
        /// </summary>
        protected object uiScreenData;
        
        /// <summary>
        /// Looked up by screen name in OpenScreen. A missing or null entry is logged as an error.
        /// </summary>
        protected Dictionary<string, ScreenOpener> screenOpeners = new Dictionary<string,ScreenOpener>();
        /// <summary>
        /// Created in OnAwake and set to null in OnDestroy. Most methods iterate it without a null
        /// check, so they are only usable between those two calls.
        /// </summary>
        private List<CanvasReference> registeredHUDObjects;
        private gtUILayer[] uiLayers;
        protected delegate void ScreenOpener(string animOverride = "");
        
        /// <summary>
        /// Recurses up the transform chain and returns the nearest gtCanvas, counting the transform
        /// itself. Returns null once the root is passed without a match.
        /// </summary>
        public static gtCanvas GetParentCanvas(UnityEngine.Transform transform)
        {
            gtCanvas canvas = transform.gameObject.GetComponent<gtCanvas>();
            
            if (canvas)
                return canvas;
            
            if (transform.parent)
                return GetParentCanvas (transform.parent);
            
            return null;
        }
        
        /// <summary>
        /// Static entry point that does nothing without a live instance. A non-empty hudNode loads
        /// only the HudPrefabs entries whose node name matches, and null loads all of them.
        /// </summary>
        public static void LoadUIPrefabs(string hudNode)
        {
            if (gtStaticComponent<gtUIManager>.Instance == null)
                return;
            
            gtStaticComponent<gtUIManager>.Instance.LoadUIObjects(hudNode);
        }
        
        /// <summary>
        /// Clones the first UIPrefabs entry that has component T and registers it via
        /// AddToUIManager. The clone is not parented anywhere. Returns null if no prefab has T.
        /// </summary>
        public gtCanvas InstantiateUIPrefab<T>()
        {
            foreach (gtCanvas copyUI in UIPrefabs)
            {
                if (copyUI.GetComponent<T> () != null)
                {
                    gtCanvas clone = (gtCanvas)UnityEngine.Object.Instantiate(copyUI);
                    clone.AddToUIManager();
                    return clone;
                }
            }
            
            return null;
        }

        //NOTE: This isn't the nicest method, but accessing the UI manager is one of the most common
        //UI tasks, so providing a shortcut is very helpful.
        public gtCanvas GetUIObject<T>()
        {
            // Returns the first registered canvas whose GameObject has component T, in
            // registration order, skipping null or destroyed entries.
            foreach (CanvasReference reference in registeredHUDObjects)
            {
                if (reference != null && reference.canvas && reference.canvas.GetComponent<T> () != null)
                    return reference.canvas;
            }
            
            return null;
        }

        /// <summary>
        /// Same search as GetUIObject&lt;T&gt;, but returns the component itself, or default(T)
        /// (null for reference types) when nothing matches.
        /// </summary>
        public T GetUIObjectComponent<T>()
        {
            foreach (CanvasReference reference in registeredHUDObjects)
            {
                if (reference != null && reference.canvas && reference.canvas.GetComponent<T>() != null)
                    return reference.canvas.gameObject.GetComponent<T>();                    
            }

            return default(T);
        }

        /// <summary>
        /// Exact GameObject name match, first in registration order. Unlike the generic lookups,
        /// this one tolerates a null registry.
        /// </summary>
        public gtCanvas GetUIObject(string objectName)
        {
            if (registeredHUDObjects != null)
            {
                foreach (CanvasReference reference in registeredHUDObjects)
                {
                    if (reference != null && reference.canvas != null && reference.canvas.gameObject != null && reference.canvas.gameObject.name == objectName)
                        return reference.canvas;
                }
            }
            
            return null;
        }

        /// <summary>
        /// The cache is cleared first so node names are looked up again with GameObject.Find in the
        /// new scene, then the HUD prefabs are reloaded. Persistent HUDs are not reloaded here.
        /// </summary>
        public override void OnPostSceneChange (gtLocationData sceneData)
        {
            hudNodeCache.Clear ();
            LoadUIObjects ();
        }

        /// <summary>
        /// Works on whole HUD nodes rather than single canvases. A canvas's parent is shown or
        /// hidden only when the parent's name equals some HudNodeName, so every canvas under that
        /// node follows. A node holding several canvases is simply set more than once.
        /// </summary>
        public void ToggleUIVisibility(bool visible)
        {
            for (int i = 0; i < registeredHUDObjects.Count; ++i)
            {
                if (registeredHUDObjects[i] == null || !registeredHUDObjects[i].canvas || registeredHUDObjects[i].canvas.transform.parent == null)
                    continue;
                for (int j = 0; j < HudPrefabs.Length; ++j)
                {
                    if (string.Compare(registeredHUDObjects[i].canvas.transform.parent.name, HudPrefabs[j].HudNodeName) == 0)
                    {
                        registeredHUDObjects[i].canvas.transform.parent.gameObject.SetActive(visible);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Scratch lists reused by GetExclusiveTouchCanvas and cleared at the start of each call,
        /// so the per-call search does not allocate new lists.
        /// </summary>
        private List<gtCanvas> currentExclusiveCanvases = new List<gtCanvas>(10);
        private List<gtCanvas> currentExclusiveCanvases_WorldSpace = new List<gtCanvas>(10);
        
        /// <summary>
        /// Records the flag on the layer, which OpenCanvas later checks for newly opened concede
        /// canvases. Every ConcedePriority canvas already registered in that layer is opened or
        /// closed at once through its callbacks. Null or destroyed entries are removed along the
        /// way, and `i--` keeps the index on the next entry after RemoveAt.
        /// </summary>
        public void ToggleConcedeCanvases(bool open, gtUILayer layer)
        {
            layer.ShowConcedeCanvases = open;
            
            for (int i = 0; i < registeredHUDObjects.Count; i++)
            {
                if (registeredHUDObjects[i] != null && registeredHUDObjects[i].canvas)
                {
                    if (registeredHUDObjects[i].canvas.priority == gtUIManager.Priority.ConcedePriority && registeredHUDObjects[i].canvas.canvasLayer == layer.LayerName)
                    {
                        if (open)
                        {
                            registeredHUDObjects[i].openCB();
                        }
                        else
                        {
                            registeredHUDObjects[i].closeCB(null, false);
                        }
                    }
                }
                else
                {
                    registeredHUDObjects.RemoveAt(i);
                    i--;
                    gtLogger.LogWarning("ui", "Attempting to access null canvas in UI Manager dynamic list.");
                }
            }
        }
        
        /// <summary>
        /// Returns the active exclusive-touch canvas that should own input, preferring screen-space
        /// overlay canvases over any others. Each overlay canvas with a new highest renderOrder
        /// goes to the front. For orders 3, 1, 5 the list grows [3] → [3,1] → [5,3,1], so the
        /// canvas with order 5 wins. Because highestOrder starts at 0, canvases of order 0 or below
        /// are only appended, so the first one seen wins. Among other render modes the first
        /// registered one wins. Returns null when there are none.
        /// </summary>
        public gtCanvas GetExclusiveTouchCanvas()
        {
            currentExclusiveCanvases.Clear();
            currentExclusiveCanvases_WorldSpace.Clear();
            int highestOrder = 0;

            for (int i = 0; i < registeredHUDObjects.Count; i++)
            {
                CanvasReference canvasRef = registeredHUDObjects[i];
                
                if (canvasRef.canvas && canvasRef.canvas.gameObject.activeInHierarchy && canvasRef.canvas.exclusiveTouch)
                {
                    if (canvasRef.canvas.RenderMode == UnityEngine.RenderMode.ScreenSpaceOverlay)
                    {
                        if (canvasRef.canvas.canvas.renderOrder > highestOrder)
                        {
                            highestOrder = canvasRef.canvas.canvas.renderOrder;
                            currentExclusiveCanvases.Insert(0, canvasRef.canvas);
                        }
                        else
                        {
                            currentExclusiveCanvases.Add(canvasRef.canvas);
                        }
                    }
                    else
                    {
                        currentExclusiveCanvases_WorldSpace.Add(canvasRef.canvas);
                    }
                }
            }
            if (currentExclusiveCanvases.Count == 0)
            {
                if (currentExclusiveCanvases_WorldSpace.Count == 0)
                {
                    return null;
                }
                return currentExclusiveCanvases_WorldSpace[0];
            }
            return currentExclusiveCanvases[0];
        }

        /// <summary>
        /// Returns the layer whose name equals the canvas's canvasLayer, or null if none does.
        /// </summary>
        public gtUILayer GetCanvasLayer(gtCanvas canvas)
        {
            foreach (gtUILayer layer in uiLayers)
            {
                if (layer.LayerName == canvas.canvasLayer)
                {
                    return layer;
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the canvas, or reuses its existing entry and callbacks if it is already
        /// registered. Layered priorities go to the matching layer. On the first loop pass an empty
        /// canvasLayer becomes the first layer's name, and if no layer name matches, the canvas
        /// joins no layer. Lower priorities open immediately only when their layer shows concede
        /// canvases or the priority is AlwaysOn.
        /// </summary>
        public void OpenCanvas(CanvasReference canvas)
        {
            CanvasReference newCanvasRef = AddNewCanvas(canvas);

            if (newCanvasRef.canvas.priority > Priority.ConcedePriority)
            {
                for (int i = 0; i < uiLayers.Length; i++)
                {
                    if(string.IsNullOrEmpty(newCanvasRef.canvas.canvasLayer))
                    {
                        newCanvasRef.canvas.canvasLayer = uiLayers[i].LayerName;
                    }
                    if(uiLayers[i].LayerName == newCanvasRef.canvas.canvasLayer)
                    {
                        uiLayers[i].AddCanvas(newCanvasRef);
                        break;
                    }
                }
            }
            else if(GetCanvasLayer(canvas.canvas).ShowConcedeCanvases || newCanvasRef.canvas.priority == Priority.AlwaysOn)
            {
                newCanvasRef.openCB();
            }
        }
        
        /// <summary>
        /// Does nothing for a canvas that was never registered. Closing leaves the canvas
        /// registered, and RemoveCanvasFromManager is the call that unregisters it.
        /// </summary>
        public void CloseCanvas(gtCanvas canvas)
        {
            CanvasReference reference = GetCanvasReferenceFromCanvas(canvas);

            if (reference != null)
            {
                if (canvas.priority > Priority.ConcedePriority)
                {
                    gtUILayer layer = GetCanvasLayer(canvas);
                    if (layer != null)
                    {
                        layer.CloseCanvas(reference);
                    }
                }
                else
                {
                    reference.closeCB(null, false);
                }
            }
        }

        /// <summary>
        /// Drops the entry from the registry and from every layer without destroying the canvas's
        /// GameObject.
        /// </summary>
        public void RemoveCanvasFromManager(gtCanvas canvas)
        {
            CanvasReference reference = GetCanvasReferenceFromCanvas(canvas);

            if (reference != null)
            {
                registeredHUDObjects.Remove(reference);
                foreach (gtUILayer layer in uiLayers)
                {
                    layer.RemoveCanvas(reference);
                }
            }
        }

        /// <summary>
        /// Adds an entry only if its canvas is not yet present, filling an empty canvasLayer with
        /// the first layer's name when there is one. For a duplicate it returns the existing entry,
        /// so the first callbacks registered for a canvas stay in force.
        /// </summary>
        public CanvasReference AddNewCanvas(CanvasReference canvasRef)
        {
            if (GetCanvasReferenceFromCanvas(canvasRef.canvas) == null)
            {
                if(string.IsNullOrEmpty(canvasRef.canvas.canvasLayer) && uiLayers.Length > 0)
                {
                    canvasRef.canvas.canvasLayer = uiLayers[0].LayerName;
                }
                registeredHUDObjects.Add(canvasRef);
                return canvasRef;
            }
            else
            {
                return GetCanvasReferenceFromCanvas(canvasRef.canvas);
            }
        }

        /// <summary>
        /// Opens the screen. This function looks into its screen openers and will start
        /// the appropriate prefab loader.
        /// </summary>
        /// <param name='screenName' cref="string">
        /// Screen to open.
        /// </param>
        /// <param name='data' cref="object">
        /// Parameters to pass to the new screen.
        /// </param>
        virtual public void OpenScreen (string screenName, object data = null, string animOverride = "")
        {
            // Reopening the current screen does not reopen it; only the pending data is replaced.
            if (currentScreen != null && screenName == currentScreen.ScreenName)
            {
                uiScreenData = data;
                return;
            }
            
            // This requires that the screens are keyed by scene name
            if (currentScreen != null)
            {
                // The open is deferred until the current screen finishes closing, and the callback
                // re-enters OpenScreen. The retry reaches an opener only once currentScreen is
                // null, as ShutdownScreen leaves it. OnScreenShutdownCanceled is passed as the
                // cancel handler.
                currentScreen.Close(false, delegate() {
                    OpenScreen (screenName, data, animOverride);
                }, OnScreenShutdownCanceled, screenName);
                return;
            }
            
            // Stored before the opener runs, so SetCurrentScreen can return it to the screen being
            // opened.
            uiScreenData = data;

            // If no opener exists the error is logged, but the data stays pending in uiScreenData.
            if (screenOpeners != null && screenOpeners.ContainsKey (screenName) && screenOpeners [screenName] != null)
            {
                screenOpeners [screenName] (animOverride);
                gtCrittercism.LeaveBreadcrumb(string.Format("Open Screen: {0}", screenName));
            }
            else
            {
                gtLogger.LogError ("ui", "UIManager has no idea how to open screen '{0}'", screenName);
            }
        }
        
        /// <summary>
        /// Shutdown the screen. This will only actually do something if the given
        /// screen is the current screen. 
        /// </summary>
        virtual public void ShutdownScreen (gtUIScreen screen)
        {
            // Only the current screen can be cleared. A request for any other screen is logged and
            // changes nothing.
            if (screen == currentScreen)
            {
                currentScreen = null;
                gtCrittercism.LeaveBreadcrumb(string.Format("Leave Screen: {0}", screen.ScreenName));
            }
            else
            {
                gtLogger.LogError ("ui", "Trying to shut down a ui screen that isn't the current one! currentScreen:{0} screen:{1}",
                    currentScreen, screen);
            }
        }
        
        /// <summary>
        /// Sets the new current screen. This should always be called when the current UI
        /// has finished closing and the next UI is in it's open animation. This will return
        /// any data that was sent to the new screen. 
        /// </summary>
        virtual public object SetCurrentScreen (gtUIScreen screen)
        {
            // Delivers the pending data once and then clears it, so a later SetCurrentScreen
            // returns null unless OpenScreen stored new data. A null screen is rejected and the
            // pending data is kept.
            if (screen == null)
            {
                gtLogger.LogError ("ui", "Cannot set current screen to null!");
                return null;
            }
            
            currentScreen = screen;
            
            object screenData = uiScreenData;
            uiScreenData = null;
            
            return screenData;
        }
        
        /// <summary>
        /// Raises the screen shutdown canceled event.
        /// </summary>
        virtual protected void OnScreenShutdownCanceled ()
        {
            
        }
        
        /// <summary>
        /// Loads the first usable ScreenPrefabs entry that matches screenName, or the first usable
        /// entry when screenName is empty, under the "CanvasScreens" node. Returns null when
        /// nothing matches or the load fails.
        /// </summary>
        protected virtual UnityEngine.GameObject LoadScreenPrefab (string screenName)
        {
            for (int i = 0; i < ScreenPrefabs.Length; ++i)
            {
                ScreenPrefab prefabSetting = ScreenPrefabs [i]; 
                if (prefabSetting == null || prefabSetting.canvasPrefab == null ||
                    (!string.IsNullOrEmpty(screenName) && prefabSetting.ScreenName != screenName))
                    continue;
                
                return LoadCanvas (prefabSetting.canvasPrefab, "CanvasScreens");
            }      
            
            return null;
        }

        /// <summary>
        /// `layers` must hold its final names before this runs, because the layer array is sized
        /// from it once and never rebuilt.
        /// </summary>
        protected override void OnAwake ()
        {
            registeredHUDObjects = new List<CanvasReference>();
            uiLayers = new gtUILayer[layers.Length];
            for (int i = 0; i < uiLayers.Length; ++i)
            {
                uiLayers[i] = new gtUILayer (layers[i]);
            }
        }
        
        /// <summary>
        /// Raises the post load init event.
        /// </summary>
        public override void OnPostLoadInit ()
        {
            // Persistent HUDs go under the manager's own GameObject, then the node-based HUD
            // prefabs are loaded.
            base.OnPostLoadInit ();
            LoadPersistentHUDs ();
            LoadUIObjects ();
        }
        
        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        protected void OnDestroy ()
        {                        
            // Only the live instance tears down. A stale duplicate skips all cleanup, including
            // base.OnDestroy. Each registered canvas is removed from every layer and its
            // GameObject is destroyed. Edit mode uses DestroyImmediate because Unity does not
            // allow Destroy outside play mode.
            if (gtUIManager.Instance == this)
            {
                for (int i = 0; i < registeredHUDObjects.Count; ++i)
                {
                    if (registeredHUDObjects[i] != null && registeredHUDObjects[i].canvas)
                    {
                        foreach (gtUILayer layer in uiLayers)
                        {
                            layer.RemoveCanvas(registeredHUDObjects[i]);
                        }
                        if (Application.isPlaying)
                        {
                            Destroy(registeredHUDObjects[i].canvas.gameObject);
                        }
                        else
                        {
                            DestroyImmediate(registeredHUDObjects[i].canvas.gameObject);
                        }
                    }
                }
                registeredHUDObjects.Clear();
                registeredHUDObjects = null;
                base.OnDestroy ();
            }
        }
        
        protected virtual void LoadPersistentHUDs ()
        {
            // Each persistent HUD is parented under this manager's GameObject, which is passed
            // directly instead of a node name.
            for (int i = 0; i < PersistentHUDs.Length; ++i)
            {
                LoadCanvas (PersistentHUDs [i], gameObject);
            }
        }
        
        /// <summary>
        /// A non-empty hudNode limits loading to HudPrefabs entries under that node name. Null or
        /// empty loads every usable entry.
        /// </summary>
        protected virtual void LoadUIObjects (string hudNode = null)
        {
            for (int i = 0; i < HudPrefabs.Length; ++i)
            {
                HudPrefab prefabSetting = HudPrefabs [i];
                if (prefabSetting == null || prefabSetting.canvasPrefab == null ||
                    (!string.IsNullOrEmpty(hudNode) && prefabSetting.HudNodeName != hudNode))
                    continue;
                
                LoadCanvas (prefabSetting.canvasPrefab, prefabSetting.HudNodeName);
            }
            
            if (Application.isPlaying && gtApplication.IsDebugBuild())
            {
                ToggleUIVisibility (UIVisibility);
            }
        }
        
        /// <summary>
        /// Caches GameObject.Find results by node name. Only nodes that were found are stored, so a
        /// missing node is searched for again on the next load.
        /// </summary>
        Dictionary<string, GameObject> hudNodeCache = new Dictionary<string, GameObject>();
        protected virtual GameObject LoadCanvas (gtCanvas prefab, string uiNodeName)
        {
            GameObject hud = null;
            if (!hudNodeCache.TryGetValue (uiNodeName, out hud))
            {
                hud = GameObject.Find (uiNodeName);
                if (hud != null)
                {
                    hudNodeCache[uiNodeName] = hud;
                }
            }
            
            return LoadCanvas (prefab, hud);
        }
        
        /// <summary>
        /// Returns null without loading when the parent or the prefab is null. The first existing
        /// child with the prefab's name is destroyed so reloading replaces rather than duplicates.
        /// In play mode Destroy is deferred to the end of the frame, so the old child is briefly
        /// still present.
        /// </summary>
        private GameObject LoadCanvas (gtCanvas prefab, GameObject obj)
        {
            gtCanvas canvasPrefab = prefab;
            
            if (obj == null || canvasPrefab == null)
                return null;
            
            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                Transform hudChild = obj.transform.GetChild (i);
                if (hudChild.name == canvasPrefab.name)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(hudChild.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(hudChild.gameObject);
                    }
                    
                    break;
                }
            }
            
            //try to get the prefab from the bundle cache;
            //if it's not in there it's been loaded locally
            UnityEngine.GameObject bundlePrefab = gtAssetBundleManager.LoadFile<GameObject>(canvasPrefab.gameObject.name);
            if (bundlePrefab == null)
            {
                bundlePrefab = canvasPrefab.gameObject;
            }
            GameObject loadedHUD = (GameObject)UnityEngine.Object.Instantiate(bundlePrefab);
            
            if (loadedHUD.GetComponent<gtCanvas>() != null)
            {
                // Instantiate appends "(Clone)" to the name, so restoring the prefab's name lets
                // the next load find and replace this instance.
                loadedHUD.gameObject.name = canvasPrefab.name;
                loadedHUD.transform.SetParent (obj.transform);
                if (string.IsNullOrEmpty(loadedHUD.GetComponent<gtCanvas>().canvasLayer) && uiLayers.Length > 0)
                {
                    loadedHUD.GetComponent<gtCanvas>().canvasLayer = uiLayers[0].LayerName;
                }
                loadedHUD.GetComponent<gtCanvas>().AddToUIManager();
                return loadedHUD;
            }
            else
            {
                // A clone without a gtCanvas is discarded and reported as a failed load by
                // returning null.
                UnityEngine.Object.Destroy(loadedHUD);
                return null;
            }
        }

        /// <summary>
        /// Matches by reference on the canvas field and returns the first match. Returns null when
        /// the registry is null or holds no match.
        /// </summary>
        private CanvasReference GetCanvasReferenceFromCanvas(gtCanvas canvas)
        {
            if (registeredHUDObjects != null)
            {
                foreach (CanvasReference reference in registeredHUDObjects)
                {
                    if (reference.canvas == canvas)
                    {
                        return reference;
                    }
                }
            }            
            
            return null;
        }
    }
}
