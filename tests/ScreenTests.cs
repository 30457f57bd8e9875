/*
 * These tests cover the screens and screen effects the plugin adds: the TV's scanline screen and
 * its power fade, a TV with too few materials, and the copies of the game's camera quads under
 * each camcorder camera. They also cover how those copies are placed, follow the game's fog sphere
 * and anti-FX, and are added later when the effects were missing at start. The effects come from
 * the shared World, whose Airport scene lacks most of them.
 */
using System.Linq;
using Evaisa.PeakThings.MonoBehaviours;
using PeakThingsCameraMaterialPatch;
using PeakThingsCameraMaterialPatch.Behaviour;
using UnityEngine;
using Xunit;

public class ScreenTests
{
    static readonly int MainTex = Shader.PropertyToID("_MainTex"), ScreenOn = Shader.PropertyToID("_ScreenOn"), ScanLineDensity = Shader.PropertyToID("_ScanLineDensity");
    /// <summary>
    /// The names are sorted, as the tests order quad names before comparing.
    /// </summary>
    static readonly string[] Copies = ["AntiFX(Clone)", "FogQuad(Clone)", "FogSphere(Clone)", "RainQuad(Clone)", "WindQuad(Clone)"];

    [Fact]
    public void TvGetsAScanlineScreen()
    {
        var tv = World.Spawn("TVSet", 80);
        var materials = tv.GetComponent<Renderer>().sharedMaterials;
        // The body slot becomes a clone of the plugin's NewTVBody material.
        Assert.Equal("NewTVBody(Clone) (Instance)", materials[0].name);
        // The screen slot gets the scanline shader with density 300 and starts switched off
        // (_ScreenOn 0).
        Assert.Equal(("Screen_Scanline", 300f, 0f), (materials[1].shader.name, materials[1].GetFloat(ScanLineDensity), materials[1].GetFloat(ScreenOn)));
        Assert.Same(tv.GetComponent<TVController>().renderTexture, materials[1].GetTexture(MainTex));
    }

    [Fact]
    public void TvPowerFadesTheScreen()
    {
        var tv = World.Spawn("TVSet", 90);
        var screen = tv.GetComponent<Renderer>().sharedMaterials[1];
        tv.GetComponent<TVController>().RPC_SetTVPower(true);
        Engine.Step(25);
        Assert.InRange(screen.GetFloat(ScreenOn), 0.4f, 0.6f);
        Engine.Step(26);
        Assert.Equal(1f, screen.GetFloat(ScreenOn));
        tv.GetComponent<TVController>().RPC_SetTVPower(false);
        Engine.Step(51);
        Assert.Equal(0f, screen.GetFloat(ScreenOn));
    }

    [Fact]
    public void TvWithOneMaterialKeepsItAndWarns()
    {
        _ = World.Log;
        var tv = new GameObject("OneMaterialTV");
        tv.AddComponent<MeshRenderer>().materials = [new Material(Shader.Find("Peak/Lit")) { name = "Body" }];
        var controller = tv.AddComponent<TVController>();
        // One step runs before power is turned on, as it would for a TV already in the world.
        Engine.Step();
        controller.RPC_SetTVPower(true);
        // Names are compared after Plugin.CleanedName; the single body material is kept unchanged.
        Assert.Equal(["Body"], tv.GetComponent<Renderer>().sharedMaterials.Select(m => Plugin.CleanedName(m.name)));
        var log = World.Log.ToString();
        Assert.Contains("[Warning: Unity Log] MeshRenderer or materials not found on TVController.", log);
        // The warning is logged twice, through Unity's log and through the plugin's own logger.
        Assert.Contains("[Warning:PeakThingsCameraMaterialPatch] MeshRenderer or materials not found on TVController.", log);
    }

    [Fact]
    public void CamcorderCamerasGetTheGamesScreenEffects()
    {
        var camcorder = World.Spawn("CamcorderItem", 100);
        Assert.Equal(Copies, World.Quads(World.Prefab("CamcorderItem")).OrderBy(n => n));
        // The prefab and each spawned camcorder both carry all five copies.
        Assert.Equal(Copies, World.Quads(camcorder).OrderBy(n => n));
        var sources = Resources.FindObjectsOfTypeAll<CameraQuad>();
        foreach (var quad in Host.Camera(camcorder).gameObject.GetComponentsInChildren<VideoCameraQuad>())
        {
            // Layer 26 is the layer only the camcorder camera renders, so the main camera never
            // shows these copies.
            Assert.Equal(26, quad.gameObject.layer);
            Assert.Null(quad.GetComponent<CameraQuad>());
            // Each copy keeps the distance of the game's CameraQuad of the same name, without the
            // CameraQuad component itself.
            Assert.Equal(sources.First(s => s.name + "(Clone)" == quad.name).distance, quad.distance);
        }
        var sphere = World.Quad(camcorder, "FogSphere(Clone)");
        // The fog sphere and anti-FX copies carry cloners in place of the game's FogSphere and
        // ScreenVFX components.
        Assert.Equal((true, false), (sphere.GetComponent<FogSphereCloner>() != null, sphere.GetComponent<FogSphere>() != null));
        var antiFx = World.Quad(camcorder, "AntiFX(Clone)");
        Assert.Equal((true, false), (antiFx.GetComponent<AntiFXCloner>() != null, antiFx.GetComponent<ScreenVFX>() != null));
    }

    [Fact]
    public void QuadsSitInFrontOfTheCameraAndSpanThreeViewports()
    {
        var camera = Host.Camera(World.Spawn("CamcorderItem", 110));
        foreach (var quad in camera.gameObject.GetComponentsInChildren<VideoCameraQuad>())
        {
            // z is the depth of the quad in front of the camera, and height is the view's height
            // at that depth. For example, with a 60° field of view and z = 1, height is about
            // 1.1547.
            float z = camera.nearClipPlane + quad.distance, height = 2 * z * (float)System.Math.Tan(camera.fieldOfView * System.Math.PI / 360);
            Assert.True(Vector3.Distance(new Vector3(110, 0, z), quad.transform.position) < 1e-4f);
            // The scale spans three viewports each way: 3 × height × aspect wide and 3 × height
            // tall, with z scale 1.
            Assert.True(Vector3.Distance(new Vector3(3 * height * camera.aspect, 3 * height, 1), quad.transform.localScale) < 1e-4f);
            Assert.True(quad.transform.rotation == camera.transform.rotation);
        }
    }

    [Fact]
    public void ClonersFollowTheGamesFogSphereAndAntiFx()
    {
        var camcorder = World.Spawn("CamcorderItem", 120);
        OrbFogHandler.Instance.sphere.mpb.SetFloat(Host.FogDensity, 0.8f);
        Engine.Step();
        var block = new MaterialPropertyBlock();
        World.Quad(camcorder, "FogSphere(Clone)").GetPropertyBlock(block);
        // One step after the game's fog sphere block changes, the copy's block carries the same
        // density.
        Assert.Equal(0.8f, block.GetFloat(Host.FogDensity));
        var antiFx = World.Quad(camcorder, "AntiFX(Clone)");
        var gui = GUIManager.instance.antiSVFX;
        // The anti-FX copy uses the GUI effect's own material and is enabled while that effect is
        // active.
        Assert.Equal((gui.renderer.sharedMaterial, true), (antiFx.sharedMaterial, antiFx.enabled));
        gui.gameObject.SetActive(false);
        Engine.Step();
        Assert.False(antiFx.enabled);
        // Reactivated because the GUI effect lives in the World that later tests share.
        gui.gameObject.SetActive(true);
    }

    [Fact]
    public void CamcorderSharesTheScenesFogTexture()
    {
        _ = World.Log;
        // The camcorder prefab holds the very texture object the scene's fog uses.
        Assert.Same(Host.FogTexture, World.Prefab("CamcorderItem").GetComponent<FogShaderParams>().fogTexture);
    }

    [Fact]
    public void EffectsMissingWhenACamcorderStartsAreMadeWhenTheyAppear()
    {
        var log = World.Log.ToString();
        Assert.Contains("Can't find any fog spheres. Waiting", log);
        Assert.Contains("Can't find any Wind quad. Waiting", log);
        // In the Airport scene the prefab had no wind quad. It gains one once the game scene
        // brings the effect.
        Assert.DoesNotContain("WindQuad(Clone)", World.PrefabQuadsInAirport);
        Assert.Contains("WindQuad(Clone)", World.Quads(World.Prefab("CamcorderItem")));
        // The camcorder spawned in the Airport scene keeps only its fog quad.
        Assert.Equal(["FogQuad(Clone)"], World.Quads(World.AirportCamcorder));
    }

    [Fact]
    public void WindChillZoneOfAnotherNameAddsNothing()
    {
        Assert.Contains("Can't find any rain quad. Waiting", World.Log.ToString());
        // The Airport zone, named Snow, added neither a wind nor a rain quad to the prefab.
        Assert.Equal(["FogQuad(Clone)"], World.PrefabQuadsInAirport);
    }
}
