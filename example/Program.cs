// The start: PEAK's part played on the stand-ins, then one line per job, read off the objects.
using System;
using System.Linq;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

// Runs one scripted session and prints a tagged line per check. Plugins load with PeakThings
// first, the prefabs' materials are listed, the "Peak" scene is built and three items are spawned.
// The camcorder lies on the ground for 175 frames while its beeps and find-me light are logged,
// then a skeleton holds it for 150 more. Afterwards the bracket lights are toggled, the camcorder
// camera renders while the skeleton's Showing float is watched, the TV is powered, and the effect
// copies under the camera are listed. Each Engine.Step moves Time.time by 0.02 s, so step order
// fixes every printed time.
int tint = Shader.PropertyToID("_Tint"), screenOn = Shader.PropertyToID("_ScreenOn"), mainTex = Shader.PropertyToID("_MainTex");
// Reads sharedMaterials because Renderer.materials would make per-renderer copies named with an "
// (Instance)" suffix; Distinct drops names repeated across renderers.
string Materials(GameObject g) => string.Join(", ", g.GetComponentsInChildren<Renderer>().SelectMany(r => r.sharedMaterials).Select(m => m.name).Distinct());
string Quads(GameObject g) => string.Join(", ", Host.Quads(g).Select(t => $"{t.name} (layer {t.gameObject.layer})"));

// PeakThings is added before Plugin, so it wakes first.
Host.LoadPlugins(peakThingsFirst: true);
var prefabs = PeakThings.Instance.prefabs;
Console.WriteLine($"[swap] camcorder body: {Host.Body(prefabs["CamcorderItem"]).GetComponent<Renderer>().sharedMaterial.name}; TV: {Materials(prefabs["TVSet"])}; tape: {Materials(prefabs["TapeRecording"])}");

Host.GameScene();
// Index 0 is the first live UniversalRendererData in creation order, the one GameScene makes
// unless another came before it.
var urp = Resources.FindObjectsOfTypeAll<UniversalRendererData>()[0];
// X8 prints eight hex digits: as GameScene built them, 1 << 27 would print 0x08000000.
Console.WriteLine($"[URP] opaque 0x{(int)urp.opaqueLayerMask:X8}, transparent 0x{(int)urp.transparentLayerMask:X8}, prepass 0x{(int)urp.prepassLayerMask:X8}");
Console.WriteLine($"[optimiser] addtlRenderers: {string.Join(", ", prefabs.Select(p => $"{p.Key} {p.Value.GetComponent<Item>().addtlRenderers.Length}"))}");

// Each Spawn steps one frame, so the three spawns add 0.06 s after this mark.
float spawned = Time.time;
var camcorder = Host.Spawn("CamcorderItem", new Vector3(0, 0, 5));
var tv = Host.Spawn("TVSet", new Vector3(3, 0, 5));
Host.Spawn("TapeRecording", new Vector3(-3, 0, 5));
var video = camcorder.GetComponent<VideoCamera>();
var item = camcorder.GetComponent<Item>();
var skeleton = Host.Skeleton();
Console.WriteLine($"[viewfinder] _MainTex {Host.Viewfinder(camcorder).GetComponent<Renderer>().sharedMaterial.GetTexture(mainTex).name}, camera's targetTexture {video.m_camera.targetTexture.name}");
Console.WriteLine($"[camera] layer 26 in culling mask: main camera {(MainCamera.instance.cam.cullingMask & 1 << 26) != 0}, video camera {(video.m_camera.cullingMask & 1 << 26) != 0}; occlusion culling {video.m_camera.useOcclusionCulling}; prefab volume trigger {prefabs["CamcorderItem"].GetComponent<VideoCamera>().m_camera.GetComponent<UniversalAdditionalCameraData>().volumeTrigger.name}");

var sounds = video.findCameraSounds;
var beepTimes = new System.Collections.Generic.List<string>();
string meteorLit = "never";
var meteor = Host.MeteorLight(camcorder).parent.GetComponent<Renderer>();
// 175 frames of 0.02 s is 3.5 s on the ground.
for (int frame = 0; frame < 175; frame++)
{
    int before = sounds.playedAt.Count;
    Engine.Step();
    // A beep is counted when playedAt grows across one step, so two plays in one frame give a
    // single time.
    if (sounds.playedAt.Count > before) beepTimes.Add($"{Time.time - spawned:F2} s");
    // Keeps the tint from the first frame the find-me light is on; it stays "never" if the light
    // never comes on.
    if (video.findMeLight.enabled && meteorLit == "never") meteorLit = meteor.material.GetColor(tint).ToString();
}
Console.WriteLine($"[beeper] on the ground for {Time.time - spawned:F2} s: beeps at {string.Join(", ", beepTimes)} after the spawn, played at {sounds.playedAt.Last()}; find-me light at {video.findMeLight.transform.position}");
item.holderCharacter = skeleton;
item.itemState = ItemState.Held;
int beeps = sounds.playedAt.Count;
Engine.Step(150);
Console.WriteLine($"[beeper] held for 3 s: {sounds.playedAt.Count - beeps} beeps, find-me light on {video.findMeLight.enabled}");

foreach (var light in new[] { Host.ScreenBracketLight(camcorder), Host.LeftBracketLight(camcorder) })
{
    var bracket = light.parent.GetComponent<Renderer>();
    // SetActive sends OnEnable and OnDisable at once, so each tint is read without stepping a
    // frame.
    light.gameObject.SetActive(true);
    var lit = bracket.material.GetColor(tint);
    light.gameObject.SetActive(false);
    Console.WriteLine($"[brackets] {bracket.name}: {lit} while its light is on, {bracket.material.GetColor(tint)} off");
}
Console.WriteLine($"[brackets] MeteorBracket: {meteorLit} while the find-me light is on, {meteor.material.GetColor(tint)} off");

var skeletonRenderer = skeleton.refs.customization.refs.skeletonRenderer;
float during = -1;
void Watch(ScriptableRenderContext ctx, Camera cam) => during = skeletonRenderer.material.GetFloat(HideTheBody.Showing);
// Watch runs after handlers subscribed earlier, and Render raises beginCameraRendering before
// endCameraRendering, so during holds the mid-render value; -1 means Watch never ran.
RenderPipelineManager.beginCameraRendering += Watch;
video.m_camera.Render();
RenderPipelineManager.beginCameraRendering -= Watch;
Console.WriteLine($"[skeleton] showing {during} while the camcorder renders, {skeletonRenderer.material.GetFloat(HideTheBody.Showing)} after");

var screen = tv.GetComponent<Renderer>().sharedMaterials[1];
Console.WriteLine($"[TV] second material {screen.name}: _ScanLineDensity {screen.GetFloat(Shader.PropertyToID("_ScanLineDensity"))}, _MainTex {screen.GetTexture(mainTex).name} (TV's renderTexture {tv.GetComponent<TVController>().renderTexture.name})");
tv.GetComponent<TVController>().RPC_SetTVPower(true);
// 25 frames of 0.02 s is 0.5 s, half the second the line below reports.
Engine.Step(25);
float halfway = screen.GetFloat(screenOn);
Engine.Step(25);
Console.WriteLine($"[TV] power on: _ScreenOn {halfway:F2} half-way through the second, {screen.GetFloat(screenOn):F2} at its end");

var camera = video.m_camera;
Console.WriteLine($"[effects] prefab camera holds: {Quads(prefabs["CamcorderItem"])}");
Console.WriteLine($"[effects] spawned camcorder camera holds: {Quads(camcorder)}");
var fogQuad = camera.transform.GetChild(0);
Console.WriteLine($"[effects] {fogQuad.name} at {fogQuad.position}, scale {fogQuad.localScale}; camera at {camera.transform.position}, fov {camera.fieldOfView}, aspect {camera.aspect:F2}");
var block = new MaterialPropertyBlock();
Renderer Copy(string name) => Host.Quads(camcorder).First(t => t.name == name).GetComponent<Renderer>();
Copy("FogSphere(Clone)").GetPropertyBlock(block);
Console.WriteLine($"[effects] sphere copy's _FogDensity {block.GetFloat(Host.FogDensity)}");
var antiFx = Copy("AntiFX(Clone)");
bool shown = antiFx.enabled;
GUIManager.instance.antiSVFX.gameObject.SetActive(false);
// One step lets any Update that follows the GUI's anti-FX run before the copy's enabled flag is
// read again.
Engine.Step();
Console.WriteLine($"[effects] anti-FX copy shows {shown} with the GUI's anti-FX on, {antiFx.enabled} with it off; material {antiFx.sharedMaterial.name}");
Console.WriteLine($"[effects] camcorder prefab's fog texture: {prefabs["CamcorderItem"].GetComponent<FogShaderParams>().fogTexture.name}");
