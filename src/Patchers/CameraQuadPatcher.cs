/*
 * Harmony postfixes that run the plugin's setup methods once the GUI manager, the roots wind, the
 * rain storm wind zone and the fog shader have started. Another postfix removes bit 26 from the
 * main camera's culling mask.
 */
using System;
using DG.Tweening;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using Peak;
using PeakThingsCameraMaterialPatch.Behaviour;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PeakThingsCameraMaterialPatch.Patchers;
public static class CameraQuadPatcher
{
    [HarmonyPatch(typeof(GUIManager),nameof(GUIManager.Start))]
    [HarmonyPostfix]
    public static void StartPostfix(GUIManager __instance)
    {
        Plugin.InitializeAntiFX(null);
    }

    [HarmonyPatch(typeof(RootsWind),nameof(RootsWind.Awake))]
    [HarmonyPostfix]
    public static void AwakePostfix(RootsWind __instance)
    {
        Plugin.InitializeWindStorm(null);
    }
    [HarmonyPatch(typeof(WindChillZone),nameof(WindChillZone.Start))]
    [HarmonyPostfix]
    public static void StartPostfix(WindChillZone __instance)
    {
        // Only the wind zone named RainStorm triggers the rain setup; the others are ignored.
        if (__instance.name != "RainStorm") return;
        Plugin.InitializeRainStorm(null);
    }

    [HarmonyPatch(typeof(FogShaderParams),nameof(FogShaderParams.Start))]
    [HarmonyPostfix]
    public static void StartPostfix(FogShaderParams __instance)
    {
        Plugin.InitializeFogQuad(null);
    }

    [HarmonyPatch(typeof(MainCamera),nameof(MainCamera.Awake))]
    [HarmonyPostfix]
    public static void AwakePostfix(MainCamera __instance)
    {
        // Main camera do not have the camco mask, remove it
        if ((__instance?.cam?.cullingMask & (1 << 26)) != 0)
        {
            var cam = __instance?.cam;
            if (cam != null) cam.cullingMask &= ~(1 << 26);
        }
    }
}
