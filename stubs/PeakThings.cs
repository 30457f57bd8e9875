// Stand-in for the PeakThings mod (Evaisa.PeakThings): its plugin loads its placeholder bundle through PEAKLib, then registers its items, built in code with blank art.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Evaisa.PeakThings.MonoBehaviours;
using PEAKLib.Core;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Evaisa.PeakThings
{
    [BepInPlugin("evaisa.PeakThings", "PeakThings", "1.0.0")]
    public class PeakThings : BaseUnityPlugin
    {
        public static PeakThings Instance;
        public Dictionary<string, GameObject> prefabs = new();
        PeakBundle bundle;

        void Awake()
        {
            Instance = this;
            this.LoadBundleWithName("peakthings.peakbundle", Register);
        }

        // The items are assets: out of the scene until instantiated.
        void Register(PeakBundle loaded)
        {
            bundle = loaded;
            foreach (var g in GameObject.Build(() => { Camcorder(); TVSet(); Tape(); Radio(); }))
                if (!g.transform.parent) prefabs[g.name] = g;
        }

        GameObject Node(string name, GameObject parent, params string[] materials)
        {
            var g = new GameObject(name);
            if (parent) g.transform.SetParent(parent.transform, false);
            if (materials.Length > 0) g.AddComponent<MeshRenderer>().materials = materials.Select(m => bundle.LoadAsset<Material>(m + ".mat")).ToArray();
            return g;
        }

        Item NewItem(string name, params string[] materials) => Node(name, null, materials).AddComponent<Item>();

        void Camcorder()
        {
            var item = NewItem("CamcorderItem");
            var root = item.gameObject;
            var camera = Node("Camera", root).AddComponent<Camera>();
            camera.cullingMask = ~(1 << 26);
            camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            var culling = camera.gameObject.AddComponent<CameraCulling>();
            culling.targetCamera = camera;
            culling.itemRef = item;
            var flip = Node("FlipPos", root);
            flip.transform.localRotation = Quaternion.Euler(0, 180, 0);
            Node("Colliders", root);
            var model = Node("Model", root);
            Node("Lens", model, "Mat");
            var body = Node("Body", model, "Mat.3");
            Node("BracketLight", Node("LeftBracket", Node("LeftBracketMount", body), "Mat.2")).SetActive(false);
            var findMeLight = Node("FindMeLight", Node("MeteorBracket", Node("Meteor", body.transform.GetChild(0).gameObject), "Mat.2")).AddComponent<Light>();
            findMeLight.enabled = false;
            Node("Flash", body, "Mat.4");
            Node("RecordLight", body, "Mat.5");
            Node("FindMeBulb", body, "FindMeLight");
            var screen = Node("Screen", body);
            Node("BracketLight", Node("ScreenBracket", Node("ScreenBracketMount", screen), "Mat.2")).SetActive(false);
            Node("ScreenFrame", screen, "Mat.3");
            Node("Viewfinder", screen, "_ScreenMat");
            item.mainRenderer = body.GetComponent<Renderer>();
            root.AddComponent<FogShaderParams>();
            var video = root.AddComponent<VideoCamera>();
            video.m_camera = camera;
            video.flipPos = flip.transform;
            video.findMeLight = findMeLight;
            video.findCameraSounds = new SFX_Instance { name = "FindCamera" };
        }

        void TVSet()
        {
            var item = NewItem("TVSet", "TV_Body", "TV_Screen");
            item.mainRenderer = item.GetComponent<Renderer>();
            item.gameObject.AddComponent<TVController>();
            for (int i = 1; i <= 4; i++) Node("Pillow" + i, item.gameObject, "Pillow" + i);
        }

        void Tape()
        {
            var item = NewItem("TapeRecording");
            item.mainRenderer = Node("Box", item.gameObject, "Box").GetComponent<Renderer>();
            Node("Reel", item.gameObject, "Tape", "Material.001");
            Node("Label", item.gameObject, "decal");
            Node("HamisLabel", item.gameObject, "hamisdecal");
        }

        void Radio()
        {
            var item = NewItem("Radio");
            item.mainRenderer = Node("Body", item.gameObject, "RadioBody").GetComponent<Renderer>();
            foreach (var part in new[] { "Hand", "Knob" }) Node(part, item.gameObject, "RadioBody");
            Node("Glass", item.gameObject, "RadioGlass");
            Node("Display", item.gameObject, "RadioDisplay");
        }
    }
}

namespace Evaisa.PeakThings.MonoBehaviours
{
    public class VideoCamera : MonoBehaviour
    {
        public Camera m_camera;
        public Transform flipPos;
        public Light findMeLight;
        public SFX_Instance findCameraSounds;
        public float bleepInterval = 1, dontBeepUntil = 2;

        public void Start() => CreateRenderTexture();
        public void CreateRenderTexture() => m_camera.targetTexture = new RenderTexture(256, 256, 24) { name = name + " view" };
    }

    public class TVController : MonoBehaviour
    {
        public RenderTexture renderTexture;

        void Start() => CreateRenderTexture();
        public void CreateRenderTexture() => renderTexture = new RenderTexture(512, 512, 0) { name = name + " screen" };
        public void RPC_SetTVPower(bool on) { }
    }

    public class CameraCulling : MonoBehaviour
    {
        public Camera targetCamera;
        public Item itemRef;

        void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
            RenderPipelineManager.endCameraRendering += OnEndCameraRendering;
        }

        void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
            RenderPipelineManager.endCameraRendering -= OnEndCameraRendering;
        }

        public void OnBeginCameraRendering(ScriptableRenderContext ctx, Camera cam) { }
        public void OnEndCameraRendering(ScriptableRenderContext ctx, Camera cam) { }
    }
}
