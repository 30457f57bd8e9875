/*
 * Harmony patches for the video camera, the TV and the fog. When the video camera or the TV
 * creates its render texture, a copy of the plugin's screen material takes that texture and goes
 * onto the viewfinder or the TV screen. TV power then tweens the screen value. Other patches share
 * the scene's fog texture with the camcorder prefab, add bit 26 to the video camera's culling
 * mask, and set a skeleton holder's body showing around the item camera's render.
 */
using System;
using DG.Tweening;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using Peak;
using PeakThingsCameraMaterialPatch.Behaviour;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeakThingsCameraMaterialPatch.Patchers;

public static class CameraPatcher
{
    static readonly int MainTex = Shader.PropertyToID("_MainTex");
    static readonly int ScreenOn = Shader.PropertyToID("_ScreenOn");
    static readonly int ScanLineDensity = Shader.PropertyToID("_ScanLineDensity");

    [HarmonyPatch(typeof(VideoCamera),nameof(VideoCamera.CreateRenderTexture))]
    [HarmonyPostfix]
    public static void ScanlineViewfinderPatchPostfix(VideoCamera __instance)
    {
        // Instantiate gives each camera its own material, so setting its texture leaves the shared
        // asset and other cameras unchanged.
        var viewfinderMaterial=UnityEngine.Object.Instantiate(Plugin.GetScreenMaterial);
        viewfinderMaterial.SetTexture(MainTex,__instance.m_camera.targetTexture);
        
        // Depends on the prefab's child order: it takes child 2 of child 4 of child 1 of child 3,
        // and GetChild throws if any index is out of range.
        var viewfinderMeshRenderer = __instance.transform.GetChild(3).GetChild(1).GetChild(4).GetChild(2).GetComponent<Renderer>();
        viewfinderMeshRenderer.material = viewfinderMaterial;
    }
    
    
    [HarmonyPatch(typeof(VideoCamera),nameof(VideoCamera.Start))]
    [HarmonyPostfix]
    public static void VideoCameraStartPostfix(VideoCamera __instance)
    {
        Plugin.SetupCamera(__instance);
        if ((__instance.m_camera.cullingMask & (1 << 26)) == 0)
        {
            // Layer 26 is missing from the culling mask
            __instance.m_camera.cullingMask |= (1<<26);
        }
    }
    /// <summary>
    /// As a prefix it runs before each FogShaderParams.Start and copies that instance's fog texture
    /// onto the fog component inside the camcorder prefab.
    /// </summary>
    [HarmonyPatch(typeof(FogShaderParams), nameof(FogShaderParams.Start))]
    [HarmonyPrefix]
    public static void FogShaderStartPrefix(FogShaderParams __instance)
    {
        // Does PeakThings have a prefab named CamcorderItem?
        if (!PeakThings.Instance.prefabs.TryGetValue("CamcorderItem",out var camcorderRef)) return;

        // Does PeakThings have a CamcorderItem?
        if(camcorderRef is null) return;
        
        var fogShaderInCamcorder = camcorderRef.GetComponentInChildren<FogShaderParams>();
        
        // Does PeakThings have a FogShaderParams in camcorder?
        if (fogShaderInCamcorder is null) return;

        // When the prefab's own component starts, it is skipped so that it does not copy onto
        // itself.
        if (fogShaderInCamcorder == __instance) return;
        fogShaderInCamcorder.fogTexture=__instance.fogTexture;

    }

    /// <summary>
    /// Before the item's camera renders, a skeleton holder's skeleton renderer is set to 0 through
    /// hideTheBody. Each missing link returns early.
    /// </summary>
    [HarmonyPatch(typeof(CameraCulling), nameof(CameraCulling.OnBeginCameraRendering))]
    [HarmonyPostfix]
    public static void BeginRenderingSkeletonFixPostFix(CameraCulling __instance,ScriptableRenderContext ctx, Camera cam)
    {
        if (cam != __instance.targetCamera) return;
        if (__instance.itemRef == null) return;
        var character=__instance.itemRef.holderCharacter;
        if (character is null) return;
        if (!character.data.isSkeleton) return;
        var hideTheBody=character.refs.hideTheBody;
        if(hideTheBody is null) return;
        
        hideTheBody.SetShowing(character.refs.customization.refs.skeletonRenderer, 0f);
    }
    
    /// <summary>
    /// After that camera renders, the value is taken from isShowing: 0 when showing, 1 when not.
    /// </summary>
    [HarmonyPatch(typeof(CameraCulling), nameof(CameraCulling.OnEndCameraRendering))]
    [HarmonyPostfix]
    public static void EndRenderingSkeletonFixPostFix(CameraCulling __instance, ScriptableRenderContext ctx, Camera cam)
    {
        if (cam != __instance.targetCamera) return;
        if (__instance.itemRef == null) return;
        var character=__instance.itemRef.holderCharacter;
        if (character is null) return;
        if (!character.data.isSkeleton) return;
        var hideTheBody=character.refs.hideTheBody;
        if(hideTheBody is null) return;
        
        hideTheBody.SetShowing(character.refs.customization.refs.skeletonRenderer, hideTheBody.isShowing ? 0 : 1f);
    }

    /// <summary>
    /// The TV keeps its first material and gets the screen copy in slot 1, with scanline density
    /// 300 and _ScreenOn at 0 until power changes.
    /// </summary>
    [HarmonyPatch(typeof(TVController),nameof(TVController.CreateRenderTexture))]
    [HarmonyPostfix]
    public static void ScanlineTVPatchPostfix(TVController __instance)
    {
        var scanLineMaterial=UnityEngine.Object.Instantiate(Plugin.GetScreenMaterial);
        scanLineMaterial.SetFloat(ScanLineDensity,300);
        scanLineMaterial.SetFloat(ScreenOn,0);
        scanLineMaterial.SetTexture(MainTex,__instance.renderTexture);
        
        if (__instance.TryGetComponent(out Renderer meshRenderer) && meshRenderer!=null && meshRenderer.materials.Length > 1)
        {
            meshRenderer.SetMaterials([meshRenderer.materials[0],scanLineMaterial]);
        }
        else
        {
            Debug.LogWarning("MeshRenderer or materials not found on TVController.");
        }
    }


    
    [HarmonyPatch(typeof(TVController),nameof(TVController.RPC_SetTVPower))]
    [HarmonyPostfix]
    public static void ScanlineTVPowerPost(TVController __instance, bool on)
    {
        if (__instance.TryGetComponent(out Renderer meshRenderer) && meshRenderer!=null && meshRenderer.materials.Length > 1)
        {
            // DOFloat tweens _ScreenOn on slot 1 to 1 or 0 over one second instead of switching it
            // at once.
            meshRenderer.materials[1].DOFloat(on?1:0, ScreenOn, 1f);
        }
        else
        {
            Plugin.Log.LogWarning("MeshRenderer or materials not found on TVController.");
        }
    }

    private static bool vignetteRenderingEnambled=false;


}
