/*
 * Camcorders spawned from the PeakThings prefab are checked for their viewfinder material, their
 * video camera's setup, the find-me beep and light while on the ground, the bracket tints and the
 * hiding of a skeleton holder. All tests share one World. Each test spawns at its own x so that
 * positions, and the sounds recorded at them, stay apart. Engine.Step advances the shared world by
 * the given number of steps.
 */
using System;
using System.Linq;
using Evaisa.PeakThings.MonoBehaviours;
using PeakThingsCameraMaterialPatch;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class CamcorderTests
{
    static readonly int MainTex = Shader.PropertyToID("_MainTex"), Tint = Shader.PropertyToID("_Tint"), BaseColor = Shader.PropertyToID("_BaseColor");

    [Fact]
    public void ViewfinderShowsTheCamerasTexture()
    {
        var camcorder = World.Spawn("CamcorderItem", 10);
        var screen = Host.Viewfinder(camcorder).GetComponent<Renderer>().sharedMaterial;
        // The viewfinder shows the camera's own target texture as _MainTex and uses the scanline
        // shader.
        Assert.Same(Host.Camera(camcorder).targetTexture, screen.GetTexture(MainTex));
        Assert.Equal("Screen_Scanline", screen.shader.name);
        // The spawned material is neither Plugin.GetScreenMaterial nor the prefab's viewfinder
        // material, so each camcorder owns its own screen material.
        Assert.DoesNotContain(screen, new[] { Plugin.GetScreenMaterial, Host.Viewfinder(World.Prefab("CamcorderItem")).GetComponent<Renderer>().sharedMaterial });
    }

    [Fact]
    public void VideoCameraTakesTheMainCamerasSetupAndLayer26()
    {
        var camera = Host.Camera(World.Spawn("CamcorderItem", 20));
        var main = MainCamera.instance.cam;
        var (data, mainData) = (camera.GetComponent<UniversalAdditionalCameraData>(), main.GetComponent<UniversalAdditionalCameraData>());
        // All seven settings must equal the main camera's: volume mask, volume stack, colour and
        // depth options and textures, and occlusion culling.
        Assert.Equal(((int)mainData.volumeLayerMask, mainData.volumeStack, mainData.requiresColorOption, mainData.requiresColorTexture, mainData.requiresDepthOption, mainData.requiresDepthTexture, main.useOcclusionCulling),
            ((int)data.volumeLayerMask, data.volumeStack, data.requiresColorOption, data.requiresColorTexture, data.requiresDepthOption, data.requiresDepthTexture, camera.useOcclusionCulling));
        // The prefab's camera starts with every layer but 26. Bit 26 being set here, and clear on
        // the main camera, shows the mask was changed for the camcorder alone.
        Assert.Equal((0, 1 << 26), (main.cullingMask & 1 << 26, camera.cullingMask & 1 << 26));
        var prefabCamera = Host.Camera(World.Prefab("CamcorderItem"));
        // On the prefab, the volume trigger is the camera's parent, the item root.
        Assert.Same(prefabCamera.transform.parent, prefabCamera.GetComponent<UniversalAdditionalCameraData>().volumeTrigger);
    }

    [Fact]
    public void CamcorderOnTheGroundBeepsAndBlinks()
    {
        var camcorder = World.Spawn("CamcorderItem", 30);
        var video = camcorder.GetComponent<VideoCamera>();
        var center = camcorder.GetComponent<Item>().Center();
        // Only plays at this camcorder's centre count, because playedAt can also hold plays made
        // at other positions.
        int Beeps() => video.findCameraSounds.playedAt.Count(p => p.Equals(center));
        // There is no beep after 95 steps, and exactly one by 105, so the first beep falls between
        // them.
        Engine.Step(95);
        Assert.Equal(0, Beeps());
        Engine.Step(10);
        Assert.Equal(1, Beeps());
        Assert.True(video.findMeLight.enabled);
        // The find-me light is moved to 0.2 above the item's centre when it blinks.
        Assert.True(Vector3.Distance(center + Vector3.up * 0.2f, video.findMeLight.transform.position) < 1e-4f);
        Engine.Step(35);
        Assert.False(video.findMeLight.enabled);
        // The light is off 35 steps after the first beep, and a second beep has come 25 steps
        // later, 165 steps in all.
        Engine.Step(25);
        Assert.Equal(2, Beeps());
    }

    [Fact]
    public void HeldCamcorderStaysDarkAndSilent()
    {
        var camcorder = World.Spawn("CamcorderItem", 40);
        var item = camcorder.GetComponent<Item>();
        item.itemState = ItemState.Held;
        Engine.Step(200);
        var video = camcorder.GetComponent<VideoCamera>();
        Assert.DoesNotContain(item.Center(), video.findCameraSounds.playedAt);
        Assert.False(video.findMeLight.enabled);
        // The meteor bracket's tint stays plain white while the item is held.
        Assert.Equal(Color.white, Host.MeteorLight(camcorder).parent.GetComponent<Renderer>().material.GetColor(Tint));
    }

    // Lit: white × intensity × 20, intensity = 1 + max(1 − |rgb of _BaseColor|, 0); unlit: white.
    static void AssertLit(Renderer bracket, bool lit)
    {
        // Only the red channel is compared, to 4 decimal places. For example, _BaseColor (0.6, 0,
        // 0.8) has length 1, so the intensity is 1 and red is 20; a black base gives intensity 2
        // and red 40.
        var c = bracket.material.GetColor(BaseColor);
        float intensity = 1 + Math.Max(1 - (float)Math.Sqrt(c.r * c.r + c.g * c.g + c.b * c.b), 0);
        Assert.Equal(lit ? intensity * 20 : 1, bracket.material.GetColor(Tint).r, 4);
    }

    [Fact]
    public void BracketsLightUpWithTheirLights()
    {
        var camcorder = World.Spawn("CamcorderItem", 50);
        foreach (var light in new[] { Host.ScreenBracketLight(camcorder), Host.LeftBracketLight(camcorder) })
        {
            // No step runs between toggling the light and checking, so the tint must follow the
            // light's object the moment it is activated or deactivated.
            light.gameObject.SetActive(true);
            AssertLit(light.parent.GetComponent<Renderer>(), true);
            light.gameObject.SetActive(false);
            AssertLit(light.parent.GetComponent<Renderer>(), false);
        }
        var meteor = Host.MeteorLight(camcorder);
        // This uses the same timing as the beep test: lit by step 105, unlit again 35 steps later.
        Engine.Step(105);
        Assert.True(meteor.GetComponent<Light>().enabled);
        AssertLit(meteor.parent.GetComponent<Renderer>(), true);
        Engine.Step(35);
        AssertLit(meteor.parent.GetComponent<Renderer>(), false);
    }

    static (Camera, Character) HeldBySkeleton(float x)
    {
        var camcorder = World.Spawn("CamcorderItem", x);
        var item = camcorder.GetComponent<Item>();
        item.holderCharacter = Host.Skeleton();
        item.itemState = ItemState.Held;
        return (Host.Camera(camcorder), item.holderCharacter);
    }

    /// <summary>
    /// HideTheBody.SetShowing writes _Showing to this renderer's material, so reading it back shows
    /// what the camcorder set.
    /// </summary>
    static float Showing(Character c) => c.refs.customization.refs.skeletonRenderer.material.GetFloat(HideTheBody.Showing);

    [Fact]
    public void SkeletonHolderIsHiddenWhileTheCamcorderRenders()
    {
        var (camera, skeleton) = HeldBySkeleton(60);
        // The value starts at -1, so a Watch that never ran fails the first comparison.
        float during = -1;
        void Watch(ScriptableRenderContext ctx, Camera cam) => during = Showing(skeleton);
        // Watch is subscribed after the camcorder spawned, and multicast handlers run in
        // subscription order, so it sees the value already set for this render.
        RenderPipelineManager.beginCameraRendering += Watch;
        camera.Render();
        RenderPipelineManager.beginCameraRendering -= Watch;
        // The body is hidden (0) during the camcorder's render and showing (1) again after it.
        Assert.Equal((0f, 1f), (during, Showing(skeleton)));
    }

    [Fact]
    public void OtherCamerasAndHoldersLeaveTheBodyAlone()
    {
        var (camera, holder) = HeldBySkeleton(70);
        // 0.5 is a marker: neither a main-camera render nor a camcorder render with a non-skeleton
        // holder may change it.
        holder.refs.hideTheBody.SetShowing(holder.refs.customization.refs.skeletonRenderer, 0.5f);
        MainCamera.instance.cam.Render();
        holder.data.isSkeleton = false;
        camera.Render();
        Assert.Equal(0.5f, Showing(holder));
    }
}
