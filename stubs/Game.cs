// Stand-in for PEAK's own code (the host game): the global namespace, Zorro.Core, pworld.Scripts.Extensions and Peak, with the members the plugin calls and the example host sets.
using System.Collections.Generic;
using UnityEngine;

public enum ItemState { Ground, Held, InBackpack }

public class Item : MonoBehaviour
{
    public Renderer mainRenderer;
    public Renderer[] addtlRenderers;
    public ItemState itemState;
    public Character holderCharacter;
    public Vector3 Center() => transform.position;
}

public abstract class ItemComponent : MonoBehaviour
{
    public Item item;
    public abstract void OnInstanceDataSet();
}

// The game's sound is a device: this only records where it played.
public class SFX_Instance : ScriptableObject
{
    public readonly List<Vector3> playedAt = new();
    public void Play(Vector3 position) => playedAt.Add(position);
}

public class ScreenVFX : MonoBehaviour
{
    public Renderer renderer;
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public ScreenVFX antiSVFX;
    void Awake() => instance = this;
    public void Start() { }
}

public class OrbFogHandler : Zorro.Core.Singleton<OrbFogHandler>
{
    public FogSphere sphere;
}

public class FogSphere : MonoBehaviour
{
    public MaterialPropertyBlock mpb;
}

public class CameraQuad : MonoBehaviour
{
    public float distance;
}

public class FogShaderParams : MonoBehaviour
{
    public Texture fogTexture;
    public void Start() { }
}

public class RootsWind : MonoBehaviour
{
    public static RootsWind instance;
    public void Awake() => instance = this;
}

public class WindChillZone : MonoBehaviour
{
    public static WindChillZone instance;
    void Awake() => instance = this;
    public void Start() { }
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    public Camera cam;

    public void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
}

public class Character : MonoBehaviour
{
    public CharacterData data = new();
    public CharacterRefs refs = new();
}

public class CharacterData
{
    public bool isSkeleton;
}

public class CharacterRefs
{
    public HideTheBody hideTheBody;
    public CharacterCustomization customization = new();
}

public class CharacterCustomization
{
    public CustomizationRefs refs = new();
}

public class CustomizationRefs
{
    public Renderer skeletonRenderer;
}

// Keeps the showing value on the renderer's material, where it can be read back.
public class HideTheBody : MonoBehaviour
{
    public static readonly int Showing = Shader.PropertyToID("_Showing");
    public bool isShowing;
    public void SetShowing(Renderer renderer, float showing) => renderer.material.SetFloat(Showing, showing);
}

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance;
        void Awake() => Instance = (T)this;
    }

    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component, new() =>
            gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }
}

namespace pworld.Scripts.Extensions
{
    public static class Extensions
    {
        public static void SetLayerRecursivly(this GameObject gameObject, int layer)
        {
            foreach (var t in gameObject.GetComponentsInChildren<Transform>()) t.gameObject.layer = layer;
        }

        public static Vector4 PToVec4(this Color c) => new(c.r, c.g, c.b, c.a);
    }
}

namespace Peak
{
    public class ItemOptimizer : MonoBehaviour
    {
        public Item item;
    }

    public class PhotonCleanupHelper : MonoBehaviour { }
}
