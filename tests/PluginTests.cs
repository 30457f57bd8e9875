/*
 * These checks cover what loading the plugin leaves in the shared World: the Harmony patches it
 * owns, its log lines, materials swapped into PeakThings' prefabs, the URP layer masks and item
 * optimisation. Reading World.Log first runs World's static constructor, which loads the plugins
 * and scenes before any global state is inspected.
 */
using System.Linq;
using Evaisa.PeakThings;
using HarmonyLib;
using Peak;
using PeakThingsCameraMaterialPatch;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class PluginTests
{
    static readonly int BaseTexture = Shader.PropertyToID("_BaseTexture");

    [Fact]
    public void AppliesEveryPatch()
    {
        _ = World.Log;
        var patched = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).Where(p => p.Owners.Contains(Plugin.Id)).ToList();
        // Eleven methods carry patches owned by Plugin.Id, with twelve prefixes and postfixes
        // between them, so one method carries two.
        Assert.Equal(11, patched.Count);
        Assert.Equal(12, patched.Sum(p => p.Prefixes.Count + p.Postfixes.Count));
    }

    [Fact]
    public void LogsItsLoadAndLoadsItsBundle()
    {
        var log = World.Log.ToString();
        Assert.Contains("Plugin PeakThingsCameraMaterialPatch is loaded!", log);
        // The plugin's own bundle yields 17 materials.
        Assert.Contains("Loaded 17 materials.", log);
    }

    [Fact]
    public void SwapsMaterialsWhenPeakThingsRegistersLater()
    {
        Assert.Contains("Waiting for the prefab to load...", World.Log.ToString());
        var camcorder = World.Prefab("CamcorderItem");
        // Every material under the camcorder model is a clone of one of the plugin's New…
        // materials.
        Assert.All(Host.Body(camcorder).parent.gameObject.GetComponentsInChildren<Renderer>().SelectMany(r => r.sharedMaterials),
            m => Assert.Matches("^New.*\\(Clone\\)$", m.name));
        Assert.Equal("NewCameraBody(Clone)", Host.Body(camcorder).GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal("NewCameraViewfinder(Clone)", Host.Viewfinder(camcorder).GetComponent<Renderer>().sharedMaterial.name);
        var pillow = World.Prefab("TVSet").transform.GetChild(0).GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(("NewPillow1(Clone)", "Pillow1Tex"), (pillow.name, pillow.GetTexture(BaseTexture).name));
        var reel = World.Prefab("TapeRecording").transform.GetChild(1).GetComponent<Renderer>().sharedMaterials;
        // The reel's two slots, Tape and Material.001 in PeakThings' bundle, both become NewTape
        // clones with different base textures, so each slot has its own clone.
        Assert.Equal(new[] { ("NewTape(Clone)", "TapeTex"), ("NewTape(Clone)", "OldTapeTex") }, reel.Select(m => (m.name, m.GetTexture(BaseTexture).name)));
    }

    [Fact]
    public void KeepsAMaterialNotInTheList()
    {
        Assert.Contains("Can't find material 'TV_Screen' in TV materials list. Skipping...", World.Log.ToString());
        // A name missing from the list is logged and skipped, and the screen slot keeps the
        // material PeakThings gave it.
        Assert.Equal("TV_Screen (Instance)", World.Prefab("TVSet").GetComponent<Renderer>().sharedMaterials[1].name);
    }

    [Fact]
    public void AddsLayers26And28ToEveryRendererOnSceneLoad()
    {
        _ = World.Log;
        var data = Resources.FindObjectsOfTypeAll<UniversalRendererData>().Single();
        const int layers = 1 << 26 | 1 << 28;
        // Each mask keeps its own bits and gains layers 26 and 28; for example, opaque goes from 1
        // to 1 | 1<<26 | 1<<28.
        Assert.Equal((1 | layers, 2 | layers, 1 << 27 | layers), ((int)data.opaqueLayerMask, (int)data.transparentLayerMask, (int)data.prepassLayerMask));
    }

    [Fact]
    public void OptimisesEveryItem()
    {
        var log = World.Log.ToString();
        foreach (var (name, prefab) in PeakThings.Instance.prefabs)
        {
            Assert.NotNull(prefab.GetComponent<PhotonCleanupHelper>());
            Assert.Same(prefab.GetComponent<Item>(), prefab.GetComponent<ItemOptimizer>().item);
            Assert.Contains($"Optimized {name}", log);
        }
        var camcorder = World.Prefab("CamcorderItem");
        var model = Host.Body(camcorder).parent.gameObject.GetComponentsInChildren<Renderer>();
        // The additional renderers are every renderer under the model except the body (the main
        // renderer) and the viewfinder, in GetComponentsInChildren order, since Assert.Equal
        // compares sequences in order.
        var left = model.Except([Host.Body(camcorder).GetComponent<Renderer>(), Host.Viewfinder(camcorder).GetComponent<Renderer>()]);
        Assert.Equal(left, camcorder.GetComponent<Item>().addtlRenderers);
    }

    [Fact]
    public void OptimiserLeavesOutHandsBlacklistedShadersAndUntintedMaterials()
    {
        _ = World.Log;
        // Besides the main Body, the radio has Hand, Knob, Glass and Display, and only Knob
        // remains. Hand shares Knob's RadioBody material, so Hand is left out for a reason other
        // than its material.
        Assert.Equal(["Knob"], World.Prefab("Radio").GetComponent<Item>().addtlRenderers.Select(r => r.name));
    }
}
