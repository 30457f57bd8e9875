/*
 * Replaces materials on the PeakThings camcorder, TV and tape prefabs with materials from a
 * bundle, attaches optimizer components to every PeakThings item prefab, and gives the video
 * camera its own copies of screen-effect quads (fog, fog sphere, wind, rain, anti effects). Awake
 * loads the bundle, and its callback fills the shared material dictionary. The callback then
 * patches the prefabs once CamcorderItem is registered, either at once or on a later bundle load;
 * each scene load also adds two mask bits to every URP renderer data and retries the patch.
 * SetupCamera copies the player camera's URP settings to a VideoCamera and runs each effect
 * initializer whose static flag is still false. Each flag is set only on success, so a failed
 * initializer is retried on a later call.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using PEAKLib.Core;
using Peak;
using pworld.Scripts.Extensions;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using PeakThingsCameraMaterialPatch.Behaviour;
using PeakThingsCameraMaterialPatch.Patchers;
using Zorro.Core;

namespace PeakThingsCameraMaterialPatch;

[BepInDependency("com.github.PEAKModding.PEAKLib.Core", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("evaisa.PeakThings", BepInDependency.DependencyFlags.HardDependency)]
[BepInAutoPlugin]
public partial class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Set from the plugin's logger in Awake; the static helpers below log through it, so they rely
    /// on Awake having run first.
    /// </summary>
    internal static ManualLogSource Log { get; private set; } = null!;
    /// <summary>
    /// Maps a cleaned material name, as found on the PeakThings prefabs, to its replacement loaded
    /// from the bundle. It is filled once in LoadCameraFixMaterials, and Dictionary.Add throws on a
    /// duplicate key, so a second fill would fail at its first entry.
    /// </summary>
    private static Dictionary<string, Material> _newCameraMaterialList = new();
    /// <summary>
    /// Set at the end of ReplaceCameraMaterials; PatchPeakThingsItems checks it, so the prefabs are
    /// patched only once even though that method is called on every scene load and on every later
    /// bundle load.
    /// </summary>
    private static bool _initialized = false;

    // Shader property IDs
    private static readonly int BaseTexture = Shader.PropertyToID("_BaseTexture");
    /// <summary>
    /// BaseColor is read by CalculateIntensityAdjustments, Tint is the colour a material must have
    /// for OptimizePeakThingsItems to accept its renderer, and BaseMap is the fallback texture slot
    /// in ReplaceTapeMaterials.
    /// </summary>
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int Tint = Shader.PropertyToID("_Tint");
    private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");

    /// <summary>
    /// Each effect flag becomes true only after its initializer has found its template and created
    /// the quads; until then SetupCamera keeps calling that initializer.
    /// </summary>
    private static bool _fogQuadInitialized = false;
    private static bool _windStormInitialized = false;
    private static bool _rainStormInitialized = false;

    private static bool _fogSphereInitialized = false;
    
    private static bool _antiFXInitialized = false;

    /// <summary>
    /// Throws KeyNotFoundException if read before the bundle callback has added the _ScreenMat
    /// entry.
    /// </summary>
    public static Material GetScreenMaterial => _newCameraMaterialList["_ScreenMat"];
    
    /// <summary>
    /// Log is assigned first because everything afterwards logs through it; material loading and
    /// prefab patching are driven by the bundle callback rather than done here.
    /// </summary>
    private void Awake()
    {
        
        Log = Logger;
        
        // Loading bundle
        BundleLoader.LoadBundleWithName(this, "camerafix.peakbundle", LoadCameraFixMaterials);

        // The Harmony instance is keyed by the plugin Id, and only the two patcher classes are
        // applied.
        Harmony harmony = new Harmony(Id);
        harmony.PatchAll(typeof(CameraPatcher));
        harmony.PatchAll(typeof(CameraQuadPatcher));

        // UpdateLayers stays subscribed for the plugin's lifetime and runs after every scene load,
        // additive loads included.
        SceneManager.sceneLoaded += UpdateLayers;
        
        Log.LogInfo($"Plugin {Name} is loaded!");
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll returns every loaded UniversalRendererData asset, not just
    /// the ones in the scene. Two bits are ORed into its opaque, transparent and prepass masks, and
    /// a bit that is already set is left alone, so repeated scene loads change nothing more. For
    /// example, a mask of 1 gains 67108864 and becomes 67108865.
    /// </summary>
    private void UpdateLayers(Scene scene, LoadSceneMode mode)
    {
        var rendererDatas = Resources.FindObjectsOfTypeAll<UniversalRendererData>();
        foreach (var renderer in rendererDatas)
        {
            if ((renderer.opaqueLayerMask & 268435456) == 0)
                renderer.opaqueLayerMask |= 268435456;
            if ((renderer.transparentLayerMask & 268435456) == 0)
                renderer.transparentLayerMask |= 268435456;
            if ((renderer.prepassLayerMask & 268435456) == 0)
                renderer.prepassLayerMask |= 268435456;
            
            // Add layer 26
            if ((renderer.opaqueLayerMask & 67108864) == 0)
                renderer.opaqueLayerMask |= 67108864;
            if ((renderer.transparentLayerMask & 67108864) == 0)
                renderer.transparentLayerMask |= 67108864;
            if ((renderer.prepassLayerMask & 67108864) == 0)
                renderer.prepassLayerMask |= 67108864;
        }

        
        // Retried on each scene load in case the CamcorderItem prefab was not yet registered when
        // the bundle finished loading; the _initialized check inside turns later calls into
        // no-ops.
        PatchPeakThingsItems();
    }

    /// <summary>
    /// The TV and tape prefabs are patched only if they are already registered when CamcorderItem
    /// is present. After that, _initialized skips the whole block, so they are never retried.
    /// </summary>
    private void PatchPeakThingsItems()
    {
        if (!_initialized && PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null)
        {
            Log.LogInfo($"Replacing the prefab's material.");
            if (PeakThings.Instance.prefabs.TryGetValue("TVSet", out var tvSetPrefab) && tvSetPrefab is not null)
            {
                Log.LogInfo($"Replacing TV materials.");
                ReplaceTVMaterials(tvSetPrefab);
            }

            if (PeakThings.Instance.prefabs.TryGetValue("TapeRecording", out var tapePrefab) && tapePrefab is not null)
            {
                Log.LogInfo($"Replacing tape materials.");
                ReplaceTapeMaterials(tapePrefab);
            }
            
            // ReplaceCameraMaterials runs last among the replacements because it sets
            // _initialized. OptimizePeakThingsItems then walks every registered prefab, including
            // the ones just changed.
            ReplaceCameraMaterials(prefab);
            OptimizePeakThingsItems();
        }
    }

    /// <summary>
    /// Bundle callback. The keys are the cleaned material names on the PeakThings prefabs, and each
    /// value is the bundle material that replaces it. If CamcorderItem is already registered it
    /// patches at once; otherwise it hooks BundleLoader.OnBundleLoaded so that the patch is retried
    /// as each later bundle finishes.
    /// </summary>
    private void LoadCameraFixMaterials(PeakBundle obj)
    {
        // Camera
        _newCameraMaterialList.Add("Mat.3", LoadMaterial(obj, "NewCameraBody.mat")); // Body
        _newCameraMaterialList.Add("Mat.2", LoadMaterial(obj, "NewCameraFrame.mat")); // Frame
        _newCameraMaterialList.Add("Mat.5", LoadMaterial(obj, "NewCameraRecord.mat")); // Record light
        _newCameraMaterialList.Add("Mat", LoadMaterial(obj, "NewCameraLens.mat")); // Lens
        _newCameraMaterialList.Add("Mat.4", LoadMaterial(obj, "NewCameraFlash.mat")); // Flash
        _newCameraMaterialList.Add("FindMeLight", LoadMaterial(obj, "NewCameraFindMe.mat")); // Debuggie Light
        _newCameraMaterialList.Add("_ScreenMat", LoadMaterial(obj, "NewCameraViewfinder.mat")); // Screen

        // TV
        _newCameraMaterialList.Add("TV_Body", LoadMaterial(obj, "NewTVBody.mat")); // TV body
        _newCameraMaterialList.Add("Pillow1", LoadMaterial(obj, "NewPillow1.mat")); // Pillow 1
        _newCameraMaterialList.Add("Pillow2", LoadMaterial(obj, "NewPillow2.mat")); // Pillow 2
        _newCameraMaterialList.Add("Pillow3", LoadMaterial(obj, "NewPillow3.mat")); // Pillow 3
        _newCameraMaterialList.Add("Pillow4", LoadMaterial(obj, "NewPillow4.mat")); // Pillow 4
        _newCameraMaterialList.Add("Box", LoadMaterial(obj, "NewBox.mat")); // Effective case
        _newCameraMaterialList.Add("Tape", LoadMaterial(obj, "NewTape.mat")); // Tape
        // Two source names, Tape and Material.001, both load NewTape.mat, so both kinds of tape
        // end up with the same look.
        _newCameraMaterialList.Add("Material.001", LoadMaterial(obj, "NewTape.mat")); // very old tape
        _newCameraMaterialList.Add("decal", LoadMaterial(obj, "NewTapeDecal.mat")); // Mountaintop decal
        _newCameraMaterialList.Add("hamisdecal", LoadMaterial(obj, "NewTapeHamisDecal.mat")); // Hami-Ham-Ham decal
        
        // Reports 17 once every entry above has been added.
        Log.LogInfo($"Loaded {_newCameraMaterialList.Count} materials.");

        if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null)
        {
            PatchPeakThingsItems();
        }
        else
        {
            Log.LogInfo($"Waiting for the prefab to load...");
            // The lambda stays subscribed, so PatchPeakThingsItems runs after every later bundle
            // load; _initialized keeps those calls from repeating the patch.
            BundleLoader.OnBundleLoaded += (PeakBundle bundle) =>
            {
                PatchPeakThingsItems();
            };
        }
    }

    /// <summary>
    /// Strips the suffixes Unity appends to cloned or instanced objects so that runtime names match
    /// the dictionary keys. For example, "Mat.3 (Instance)" becomes "Mat.3 " after Replace, and
    /// Trim removes the trailing space to give "Mat.3".
    /// </summary>
    public static string CleanedName(string dirtyString) => dirtyString.Replace("(Clone)", "")
        .Replace("(Instanced)", "").Replace("(Instance)", "").Trim();

    /// <summary>
    /// Each matched slot becomes a fresh instance of the bundle material carrying the old slot's
    /// _BaseTexture, so the per-object texture survives the material swap. Unmatched slots keep
    /// their current material and only log a warning.
    /// </summary>
    private void ReplaceTVMaterials(GameObject tvSet)
    {
        Renderer[] renderers = tvSet.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            // Renderer.materials hands back the renderer's own material instances, so the array is
            // edited locally and then written back with SetMaterials.
            Material[] mats = renderer.materials;
            for (int i = 0, l = mats.Length; i < l; i++)
            {
                Material mat = mats[i];
                string cleanedName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(cleanedName, out Material newMat))
                {
                    // Captured before mats[i] is overwritten, since the old material can no longer
                    // be reached through the array after that.
                    Texture? baseTexture = mats[i].GetTexture(BaseTexture);
                    mats[i] = Instantiate(newMat);
                    mats[i].SetTexture(BaseTexture, baseTexture);
                }
                else
                {
                    Log.LogWarning($"Can't find material '{cleanedName}' in TV materials list. Skipping...");
                }
            }

            // Copied into a list for the SetMaterials overload that takes a List<Material>; slot
            // order is unchanged, so each material still lines up with its submesh.
            var newMats = new List<Material>(mats.Length);
            foreach (var m in mats)
            {
                newMats.Add(m);
            }
            renderer.SetMaterials(newMats);
        }
    }

    /// <summary>
    /// Works like ReplaceTVMaterials, except the old texture is taken from _BaseTexture, else from
    /// _BaseMap, and is written only when one was found. When the source has neither, the new
    /// material keeps its own texture.
    /// </summary>
    private void ReplaceTapeMaterials(GameObject tape)
    {
        Item item = tape.GetComponent<Item>();
        
        Renderer[] renderers = tape.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            Material[] mats = renderer.materials;
            for (int i = 0, l = mats.Length; i < l; i++)
            {
                Material mat = mats[i];
                string cleanedName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(cleanedName, out Material newMat))
                {
                    Texture? baseTexture = null;
                    
                    if (mats[i].HasTexture(BaseTexture))
                    {
                        baseTexture = mats[i].GetTexture(BaseTexture);
                    } else if (mats[i].HasTexture(BaseMap))
                    {
                        baseTexture = mats[i].GetTexture(BaseMap);
                    }
                    
                    mats[i] = Instantiate(newMat);
                    // Unity's implicit bool on an Object is false for null or destroyed objects,
                    // so SetTexture is skipped when no source texture was found.
                    if (baseTexture)
                    {
                        mats[i].SetTexture(BaseTexture, baseTexture);
                    }
                }
                else
                {
                    Log.LogWarning($"Can't find material '{cleanedName}' in Tape materials list. Skipping...");
                }
            }

            var newMats = new List<Material>(mats.Length);
            foreach (var m in mats)
            {
                newMats.Add(m);
            }
            renderer.SetMaterials(newMats);
        }
    }

    /// <summary>
    /// For each registered prefab that has an Item component, attaches PhotonCleanupHelper and
    /// ItemOptimizer and fills Item.addtlRenderers with the child renderers the filter accepts.
    /// GetOrAddComponent keeps a repeated call from stacking duplicate components.
    /// </summary>
    private void OptimizePeakThingsItems()
    {
        foreach (var key in PeakThings.Instance.prefabs.Keys)
        {
            // The key is looked up again to get its value; prefabs without an Item component are
            // skipped.
            if (PeakThings.Instance.prefabs.TryGetValue(key, out var item) && item is not null &&
                item.TryGetComponent(out Item peakItem) && peakItem is not null)
            {
                item.GetOrAddComponent<PhotonCleanupHelper>();
                var optimizer = item.GetOrAddComponent<ItemOptimizer>();
                optimizer.item = peakItem;
                
                HashSet<Renderer> additionalRenderers = new();

                var renderers = item.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    // A renderer is kept only if it is not the item's main renderer, is not named
                    // Hand, is a MeshRenderer or SkinnedMeshRenderer, uses none of the four listed
                    // shaders, and has a _Tint colour. Reading renderer.material gives that
                    // renderer its own material instance.
                    if (peakItem.mainRenderer != renderer && renderer.name != "Hand" && 
                        renderer is MeshRenderer or SkinnedMeshRenderer &&
                        renderer.material.shader.name is not ("NickPost/Anti" or "GD/ScreenFog" 
                        or "GD/SphereFog" or "Screen_Scanline") // Ignore blacklisted shaders for optimization
                        && renderer.material.HasColor(Tint)) // Only optimized BiRP shaders and ignore the blacklisted shaders
                    {
                        additionalRenderers.Add(renderer);
                    }
                }

                // Copied out of the set because addtlRenderers is an array; the order follows
                // HashSet enumeration, not the hierarchy.
                var addtlRenderers = new Renderer[additionalRenderers.Count];
                int index = 0;
                foreach (var renderer in additionalRenderers)
                {
                    addtlRenderers[index] = renderer;
                    index++;
                }
                peakItem.addtlRenderers = addtlRenderers;

                Log.LogInfo($"Optimized {peakItem.name}");
            }
        }
    }

    /// <summary>
    /// Copies occlusion culling and the URP volume and colour/depth texture settings from
    /// MainCamera's camera to the video camera, so its render gets the same post-processing inputs.
    /// Nothing is copied and no initializer runs if either camera lacks
    /// UniversalAdditionalCameraData.
    /// </summary>
    public static void SetupCamera(VideoCamera vidc)
    {
        var cam = MainCamera.instance.cam;
        if (cam is not null && cam.TryGetComponent(out UniversalAdditionalCameraData dataMain) &&
            vidc.m_camera.TryGetComponent(out UniversalAdditionalCameraData dataOfCam))
        {
            vidc.m_camera.useOcclusionCulling = cam.useOcclusionCulling;
            dataOfCam.volumeLayerMask = dataMain.volumeLayerMask;
            dataOfCam.volumeStack = dataMain.volumeStack;
            dataOfCam.requiresColorOption = dataMain.requiresColorOption;
            dataOfCam.requiresColorTexture = dataMain.requiresColorTexture;
            dataOfCam.requiresDepthOption = dataMain.requiresDepthOption;
            dataOfCam.requiresDepthTexture = dataMain.requiresDepthTexture;
            
            // Once a flag is set, later calls skip that initializer. For each effect, only the
            // prefab's camera and the VideoCamera passed on the successful call receive a quad.
            if (!_fogQuadInitialized)
            {
                InitializeFogQuad(vidc);
            }
            
            if (!_fogSphereInitialized)
            {
                InitializeFogSphere(vidc);
            }

            if (!_windStormInitialized)
            {
                InitializeWindStorm(vidc);
            }

            if (!_rainStormInitialized)
            {
                InitializeRainStorm(vidc);
            }
        }
    }

    /// <summary>
    /// Replaces the FogSphere that was copied along with the quad with a FogSphereCloner. The
    /// cloner is given the quad's renderer and the live sphere of OrbFogHandler, and the copied
    /// FogSphere is then destroyed.
    /// </summary>
    private static void InitFogSphereCloner(VideoCameraQuad vidq, OrbFogHandler inst)
    {
        var fogSph = vidq.GetComponent<FogSphere>();
        var toClone = inst.sphere;
        
        var fogSphClone = vidq.gameObject.GetOrAddComponent<FogSphereCloner>();
        fogSphClone.rend = vidq.GetComponent<Renderer>();
        fogSphClone.toClone = toClone;
        
        Destroy(fogSph);
    }
    
    /// <summary>
    /// Replaces the copied ScreenVFX with an AntiFXCloner that uses the copy's renderer and
    /// GUIManager's antiSVFX. Destroy is deferred to the end of the frame, so svfx.gameObject can
    /// still be read on the line after it.
    /// </summary>
    private static void UpgradeAntiFX(VideoCameraQuad vidq, GUIManager inst)
    {
        var svfx = vidq.GetComponent<ScreenVFX>();
        var svfxClone = vidq.gameObject.GetOrAddComponent<AntiFXCloner>();
        svfxClone.rend = svfx.renderer;
        svfxClone.antiSVFX = inst.antiSVFX;
        
        Destroy(svfx);
        svfx.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clearing uses the bitwise complement, so only the layer 26 bit is removed from the main
    /// camera's mask and every other layer is kept.
    /// </summary>
    private static void UpdateCullingMasks(VideoCamera vcam)
    {
        // Remove layer 26 from main cam
        if ((MainCamera.instance.cam.cullingMask & 67108864) != 0)
            MainCamera.instance.cam.cullingMask &= ~67108864;
            
        // Add layer 26 to video cam otherwise is won't be rendered to the RenderTexture
        if ((vcam.m_camera.cullingMask & 67108864) == 0)
            vcam.m_camera.cullingMask |= 67108864;
    }

    /// <summary>
    /// Turns a copied effect object into a VideoCameraQuad bound to the given video camera. It
    /// copies the distance and parents the object under that camera, keeping its local pose because
    /// worldPositionStays is false. It then moves the whole hierarchy to layer 26 and destroys the
    /// original CameraQuad. The input must carry a CameraQuad, since its distance is read without a
    /// check.
    /// </summary>
    private static VideoCameraQuad UpgradeCameraQuad(GameObject quadHolder, VideoCamera vcam)
    {
        var cameraQuad = quadHolder.GetComponent<CameraQuad>();
        var cameraQuadUpgrade = quadHolder.GetOrAddComponent<VideoCameraQuad>();
        cameraQuadUpgrade.distance = cameraQuad.distance;
        cameraQuadUpgrade.vcam = vcam;
        cameraQuadUpgrade.transform.SetParent(vcam.m_camera.transform, false);
        cameraQuadUpgrade.cam = vcam.m_camera;
        // Layer 26 is the same bit that UpdateLayers adds to the renderer masks.
        quadHolder.SetLayerRecursivly(26);
        Destroy(cameraQuad);
        
        return cameraQuadUpgrade;
    }

    /// <summary>
    /// Needs OrbFogHandler.Instance with a sphere, or a FogSphere child, that carries a CameraQuad,
    /// plus a CamcorderItem prefab with a VideoCamera. On success it makes one upgraded copy for
    /// the prefab's camera, another for initialCamera if one was given, and sets the flag.
    /// Otherwise it only logs, and the next call retries.
    /// </summary>
    public static void InitializeFogSphere(VideoCamera? initialCamera = null)
    {
        if (!_fogSphereInitialized)
        {
            var inst = OrbFogHandler.Instance;
            if (inst is not null)
            {
                FogSphere fogSph = inst.sphere ?? inst.GetComponentInChildren<FogSphere>();
                if (fogSph is not null && fogSph.TryGetComponent<CameraQuad>(out var cq) &&
                    PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null &&
                    prefab.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                {
                    var quadHolder = Instantiate(cq.gameObject);
                    var cameraQuadUpgrade = UpgradeCameraQuad(quadHolder, vcam);
                    InitFogSphereCloner(cameraQuadUpgrade, inst);

                    if (initialCamera != null)
                    {
                        var quadHolder2 = Instantiate(cq.gameObject);
                        var cameraQuadUpgrade2 = UpgradeCameraQuad(quadHolder2, initialCamera);
                        InitFogSphereCloner(cameraQuadUpgrade2, inst);
                    }

                    _fogSphereInitialized = true;
                    return;
                }
            }

            Log.LogInfo($"Can't find any fog spheres. Waiting for any spheres to exists before instantiating...");
        }
    }
    
    
    /// <summary>
    /// The template is whichever FogShaderParams object FindAnyObjectByType returns; if several
    /// exist, which one gets copied is not defined.
    /// </summary>
    public static void InitializeFogQuad(VideoCamera? initialCamera = null)
    {
        if (!_fogQuadInitialized)
        {
            if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null &&
                prefab.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
            {
                var fogQuad = UnityEngine.Object.FindAnyObjectByType<FogShaderParams>();
                if (fogQuad is not null)
                {
                    var quadHolder = Instantiate(fogQuad.gameObject);
                    UpgradeCameraQuad(quadHolder, vcam);
                    if (initialCamera != null)
                    {
                        var quadHolder2 = Instantiate(fogQuad.gameObject);
                        UpgradeCameraQuad(quadHolder2, initialCamera);
                    }

                    _fogQuadInitialized = true;
                    return;
                }
            }
            
            Log.LogInfo($"Can't find any fog quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// The template is the first CameraQuad found under RootsWind.instance, searched from the root
    /// object itself downwards.
    /// </summary>
    public static void InitializeWindStorm(VideoCamera? initialCamera = null)
    {
        if (!_windStormInitialized)
        {
            var rootsWind = RootsWind.instance;
            if (rootsWind is not null)
            {
                var cameraQuadTemplate = rootsWind.GetComponentInChildren<CameraQuad>();
                if (cameraQuadTemplate is not null)
                {
                    if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null &&
                        prefab.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                    {
                        var quadHolder = Instantiate(cameraQuadTemplate.gameObject);
                        UpgradeCameraQuad(quadHolder, vcam);
                        if (initialCamera != null)
                        {
                            var quadHolder2 = Instantiate(cameraQuadTemplate.gameObject);
                            UpgradeCameraQuad(quadHolder2, initialCamera);
                        }

                        _windStormInitialized = true;
                        return;
                    }
                }
            }
            
            Log.LogInfo($"Can't find any Wind quad. Waiting for any quads to exists before instantiating...");
        }
    }
    
    /// <summary>
    /// Copies GUIManager's antiSVFX object, upgrades it into a camera quad, and then converts its
    /// ScreenVFX into an AntiFXCloner. SetupCamera does not call this initializer.
    /// </summary>
    public static void InitializeAntiFX(VideoCamera? initialCamera = null)
    {
        if (!_antiFXInitialized)
        {
            var gui = GUIManager.instance;
            if (gui is not null)
            {
                var antiSVFX = GUIManager.instance.antiSVFX;
                if (antiSVFX is not null)
                {
                    if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null &&
                        prefab.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                    {
                        var quadHolder = Instantiate(antiSVFX.gameObject);
                        var cameraQuad = UpgradeCameraQuad(quadHolder, vcam);
                        UpgradeAntiFX(cameraQuad, gui);
                            
                        if (initialCamera != null)
                        {
                            var quadHolder2 = Instantiate(antiSVFX.gameObject);
                            var cameraQuad2 = UpgradeCameraQuad(quadHolder2, initialCamera);
                            UpgradeAntiFX(cameraQuad2, gui);
                        }

                        _antiFXInitialized = true;
                        return;
                    }
                }
            }
            
            Log.LogInfo($"Can't find any Wind quad. Waiting for any quads to exists before instantiating...");
        }
    }
    
    /// <summary>
    /// WindChillZone.instance counts only when its GameObject is named exactly RainStorm; any other
    /// zone is treated as not found and is retried on a later call.
    /// </summary>
    public static void InitializeRainStorm(VideoCamera? initialCamera = null)
    {
        if (!_rainStormInitialized)
        {
            var wc = WindChillZone.instance;
            if (wc is not null && wc.name == "RainStorm")
            {
                var cameraQuadTemplate = wc.GetComponentInChildren<CameraQuad>();
                if (cameraQuadTemplate is not null)
                {
                    if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var prefab) && prefab is not null &&
                        prefab.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                    {
                        var quadHolder = Instantiate(cameraQuadTemplate.gameObject);
                        UpgradeCameraQuad(quadHolder, vcam);
                        if (initialCamera != null)
                        {
                            var quadHolder2 = Instantiate(cameraQuadTemplate.gameObject);
                            UpgradeCameraQuad(quadHolder2, initialCamera);
                        }

                        _rainStormInitialized = true;
                        return;
                    }
                }
            }
            
            Log.LogInfo($"Can't find any rain quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// Uses the same slot replacement as the TV but carries no textures over. It then sets the
    /// video camera's volume trigger to its parent transform and copies the beep settings from
    /// VideoCamera into a BlipperController. Finally it wires three blip controllers reached by
    /// fixed child-index paths, which assume the CamcorderItem hierarchy layout; GetChild throws if
    /// an index is out of range.
    /// </summary>
    private void ReplaceCameraMaterials(GameObject camera)
    {
        var item = camera.GetComponent<Item>();
        var vidc = camera.GetComponent<VideoCamera>();
        
        Renderer[] renderers = camera.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            Material[] mats = renderer.materials;
            for (int i = 0, l = mats.Length; i < l; i++)
            {
                Material mat = mats[i];
                string cleanedName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(cleanedName, out Material newMat))
                {
                    mats[i] = Instantiate(newMat);
                }
                else
                {
                    Log.LogWarning($"Can't find material '{cleanedName}' in camera materials list. Skipping...");
                }
            }

            var newMats = new List<Material>(mats.Length);
            foreach (var m in mats)
            {
                newMats.Add(m);
            }
            renderer.SetMaterials(newMats);
        }

        var cameraData = vidc.m_camera.GetComponent<UniversalAdditionalCameraData>();
        cameraData.volumeTrigger = vidc.m_camera.transform.parent;
        
        var blipperController = camera.GetOrAddComponent<BlipperController>();
        blipperController.findMeLight = vidc.findMeLight;
        blipperController.findCameraSounds = vidc.findCameraSounds;
        blipperController.bleepInterval = vidc.bleepInterval;
        blipperController.dontBeepUntil = vidc.dontBeepUntil;
        blipperController.item = item;

        if (_newCameraMaterialList.TryGetValue("_ScreenMat", out Material screenMat))
        {
            // The child path 3/1/4/2 from the prefab root reaches the renderer that receives its
            // own instance of the _ScreenMat replacement.
            camera.transform
                .GetChild(3)
                .GetChild(1)
                .GetChild(4)
                .GetChild(2)
                .GetComponent<Renderer>().material = Instantiate(screenMat);
        }

        // Each blip controller sits on an object whose parent holds the Renderer it lights.
        // intensityAdjustments is computed from that renderer's material after the replacement
        // above.
        var screenBracket = camera.transform.GetChild(3).GetChild(1).GetChild(4).GetChild(0).GetChild(0).GetChild(0).gameObject.GetOrAddComponent<CameraBlipsController>();
        screenBracket.RendererToLightUp = screenBracket.transform.parent.GetComponent<Renderer>();
        screenBracket.intensityAdjustments = CalculateIntensityAdjustments(screenBracket.RendererToLightUp.material);
        
        var leftBracket = camera.transform.GetChild(3).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.GetOrAddComponent<CameraBlipsController>();
        leftBracket.RendererToLightUp = leftBracket.transform.parent.GetComponent<Renderer>();
        leftBracket.intensityAdjustments = CalculateIntensityAdjustments(leftBracket.RendererToLightUp.material);

        var leftBracketMeteor = camera.transform.GetChild(3).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(0).gameObject.GetOrAddComponent<FindMeBlipsController>();
        leftBracketMeteor.RendererToLightUp = leftBracketMeteor.transform.parent.GetComponent<Renderer>();
        // lightToCheck is the Light on the controller's own GameObject.
        leftBracketMeteor.lightToCheck = leftBracketMeteor.GetComponent<Light>();
        leftBracketMeteor.intensityAdjustments = CalculateIntensityAdjustments(leftBracket.RendererToLightUp.material);

        // Set only after every step above succeeds; an exception earlier leaves it false, so the
        // next scene or bundle load runs the whole patch again.
        _initialized = true;
    }

    /// <summary>
    /// Returns 1 plus how far the RGB length of _BaseColor falls short of 1, clamped at 0, so
    /// darker colours get a larger boost. For example, RGB (0.3, 0.4, 0) has length 0.5 and gives
    /// 1.5, while white has length about 1.73 and gives 1.
    /// </summary>
    private float CalculateIntensityAdjustments(Material mat)
    {
        var mainColor = mat.GetColor(Plugin.BaseColor).PToVec4();
        var colorMagnitude = new Vector3(mainColor.x, mainColor.y, mainColor.z).magnitude;
        var intensityAdjustments = Mathf.Max(1 - colorMagnitude, 0);
        return 1 + intensityAdjustments;
    }
    
    /// <summary>
    /// Rebinds the shader by looking up its name with Shader.Find, so the material uses the shader
    /// loaded in the running game rather than the one referenced in the bundle.
    /// </summary>
    private Material LoadMaterial(PeakBundle bundle, string matName)
    {
        var newMaterial = bundle.LoadAsset<Material>(matName);
        Log.LogInfo($"Loaded material {matName}.");
        newMaterial.shader = Shader.Find(newMaterial.shader.name);
        return newMaterial;
    }
}
