// The world the tests share, built by the example's Host: the plugin keeps static state, so it is loaded once per run.
using System;
using System.IO;
using System.Linq;
using Evaisa.PeakThings;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    public static readonly StringWriter Log = new();
    public static readonly GameObject AirportCamcorder;
    public static readonly string[] PrefabQuadsInAirport;

    // The plugin loads before PeakThings here, so its items are patched when PeakThings' bundle loads;
    // a first scene has only a fog quad and a zone of another name when a camcorder starts; then the game's scene.
    static World()
    {
        // Console output lands in Log so tests can search it.
        Console.SetOut(Log);
        Host.LoadPlugins(peakThingsFirst: false);
        Host.LoadScene("Airport", () => { Host.MainCam(); Host.FogQuad(); Host.WindZone("Snow"); });
        // Spawned at x -100, away from the tests' own spawns, while wind and rain are still
        // missing.
        AirportCamcorder = Spawn("CamcorderItem", -100);
        // This snapshot is taken before the game scene adds the wind and rain quads.
        PrefabQuadsInAirport = Quads(Prefab("CamcorderItem"));
        Host.GameScene();
    }

    public static GameObject Prefab(string name) => PeakThings.Instance.prefabs[name];

    public static GameObject Spawn(string item, float x) => Host.Spawn(item, new Vector3(x, 0, 0));

    public static string[] Quads(GameObject camcorder) => Host.Quads(camcorder).Select(t => t.name).ToArray();

    public static Renderer Quad(GameObject camcorder, string name) => Host.Quads(camcorder).First(t => t.name == name).GetComponent<Renderer>();
}
