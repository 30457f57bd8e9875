// Plays the host's part on the stand-ins in stubs/: BepInEx loading the plugins as PEAK starts, the game loading its scene, and items put into play.
using System;
using System.Linq;
using Evaisa.PeakThings.MonoBehaviours;
using Evaisa.PeakThings;
using PEAKLib.Core;
using PeakThingsCameraMaterialPatch;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the game's side of a run through the Engine frame loop. LoadPlugins puts PeakThings and
/// Plugin on one manager object in a chosen order, then steps frames until BundleLoader has no load
/// pending. GameScene builds the "Peak" scene, and Spawn copies a PeakThings prefab into play, so
/// it needs LoadPlugins to have run first. Each screen effect comes from Quad as an object with a
/// CameraQuad and one material named after it. The camcorder accessors walk fixed child indices.
/// </summary>
public static class Host
{
    public static readonly Texture FogTexture = new() { name = "FogTexture" };
    /// <summary>
    /// Shared with Program, which reads this id back from the sphere copy's property block;
    /// PropertyToID gives one id per name on every call.
    /// </summary>
    public static readonly int FogDensity = Shader.PropertyToID("_FogDensity");

    // As BepInEx does: each plugin a component of its manager object, then frames until PEAKLib's loads are done.
    public static void LoadPlugins(bool peakThingsFirst)
    {
        var manager = new GameObject("BepInEx_Manager");
        // AddComponent on this live, parentless object runs Awake and OnEnable at once, so the
        // flag decides which plugin wakes first; Start waits for a later Engine.Step.
        if (peakThingsFirst) manager.AddComponent<PeakThings>();
        manager.AddComponent<Plugin>();
        if (!peakThingsFirst) manager.AddComponent<PeakThings>();
        while (BundleLoader.Loading) Engine.Step();
    }

    // Builds a scene, then steps a frame for its Starts.
    public static void LoadScene(string name, Action build)
    {
        SceneManager.LoadScene(name, build);
        // Start runs only inside Engine.Step, so this frame starts the new scene's behaviours
        // before the caller reads them.
        Engine.Step();
    }

    public static void GameScene() => LoadScene("Peak", () =>
    {
        MainCam();
        // Kept only by the object registry its base constructor joins, which is how Program finds
        // it; masks 1, 2 and 1 << 27 select layers 0, 1 and 27.
        new UniversalRendererData { opaqueLayerMask = 1, transparentLayerMask = 2, prepassLayerMask = 1 << 27 };
        var gui = new GameObject("GUIManager").AddComponent<GUIManager>();
        var antiFx = Quad("AntiFX", gui.gameObject, "NickPost/Anti", 0.01f);
        gui.antiSVFX = antiFx.AddComponent<ScreenVFX>();
        gui.antiSVFX.renderer = antiFx.GetComponent<Renderer>();
        var orbFog = new GameObject("OrbFogHandler").AddComponent<OrbFogHandler>();
        orbFog.sphere = Quad("FogSphere", orbFog.gameObject, "GD/SphereFog", 0.1f).AddComponent<FogSphere>();
        orbFog.sphere.mpb = new MaterialPropertyBlock();
        // Program prints the _FogDensity found on the sphere's copy under the camcorder camera, to
        // set beside this 0.35.
        orbFog.sphere.mpb.SetFloat(FogDensity, 0.35f);
        FogQuad();
        Quad("WindQuad", new GameObject("RootsWind").AddComponent<RootsWind>().gameObject, "Peak/Wind", 0.15f);
        WindZone("RainStorm");
    });

    public static Camera MainCam()
    {
        var cam = new GameObject("MainCamera").AddComponent<Camera>();
        // ~0 sets all 32 bits, so layer 26, which Program tests, is included.
        cam.cullingMask = ~0;
        cam.fieldOfView = 70;
        cam.aspect = 16 / 9f;
        cam.useOcclusionCulling = false;
        var data = cam.gameObject.AddComponent<UniversalAdditionalCameraData>();
        data.volumeLayerMask = 1 << 6;
        data.volumeStack = new VolumeStack();
        data.requiresColorOption = data.requiresDepthOption = CameraOverrideOption.On;
        data.requiresColorTexture = data.requiresDepthTexture = true;
        cam.gameObject.AddComponent<MainCamera>();
        return cam;
    }

    public static void FogQuad() => Quad("FogQuad", null, "GD/ScreenFog", 0.05f).AddComponent<FogShaderParams>().fogTexture = FogTexture;

    public static void WindZone(string name) => Quad("RainQuad", new GameObject(name).AddComponent<WindChillZone>().gameObject, "Peak/Rain", 0.2f);

    // A screen effect of the game's: a CameraQuad and its renderer.
    static GameObject Quad(string name, GameObject parent, string shader, float distance)
    {
        var quad = new GameObject(name);
        // A null or destroyed parent leaves the quad at the scene root; false keeps its local
        // position at the origin.
        if (parent) quad.transform.SetParent(parent.transform, false);
        quad.AddComponent<CameraQuad>().distance = distance;
        // The material is named after the quad, not its shader, and Shader.Find makes the shader
        // on first ask.
        quad.AddComponent<MeshRenderer>().materials = [new Material(Shader.Find(shader)) { name = name }];
        return quad;
    }

    public static GameObject Spawn(string item, Vector3 at)
    {
        var spawned = UnityEngine.Object.Instantiate(PeakThings.Instance.prefabs[item]);
        // Instantiate already woke the copy at the prefab's position; Start, run by the step
        // below, sees this new position.
        spawned.transform.position = at;
        Engine.Step();
        return spawned;
    }

    public static Character Skeleton()
    {
        var character = new GameObject("Skeleton").AddComponent<Character>();
        character.data.isSkeleton = true;
        character.refs.hideTheBody = character.gameObject.AddComponent<HideTheBody>();
        var skeleton = character.gameObject.AddComponent<SkinnedMeshRenderer>();
        skeleton.materials = [new Material(Shader.Find("Peak/Skeleton")) { name = "Skeleton" }];
        character.refs.customization.refs.skeletonRenderer = skeleton;
        return character;
    }

    public static Camera Camera(GameObject camcorder) => camcorder.GetComponent<VideoCamera>().m_camera;

    // The effect copies under a camcorder's camera.
    public static Transform[] Quads(GameObject camcorder) => Camera(camcorder).gameObject.GetComponentsInChildren<Transform>().Skip(1).ToArray();

    // Camcorder parts by PeakThings' layout: Model/Body and below.
    public static Transform Body(GameObject camcorder) => camcorder.transform.GetChild(3).GetChild(1);
    /// <summary>
    /// Child 4 of the body also heads ScreenBracketLight's path; an index out of range throws
    /// ArgumentOutOfRangeException from GetChild.
    /// </summary>
    public static Transform Viewfinder(GameObject camcorder) => Body(camcorder).GetChild(4).GetChild(2);
    public static Transform ScreenBracketLight(GameObject camcorder) => Body(camcorder).GetChild(4).GetChild(0).GetChild(0).GetChild(0);
    public static Transform LeftBracketLight(GameObject camcorder) => Body(camcorder).GetChild(0).GetChild(0).GetChild(0);
    /// <summary>
    /// Program takes this light's parent as the meteor bracket's renderer.
    /// </summary>
    public static Transform MeteorLight(GameObject camcorder) => Body(camcorder).GetChild(0).GetChild(1).GetChild(0).GetChild(0);
}
