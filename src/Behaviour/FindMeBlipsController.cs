/*
 * Polls a light each frame and tints a renderer to match: bright while the light is on, the base
 * color while it is off.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class FindMeBlipsController : MonoBehaviour {
    public Color color = Color.white;
    public Light lightToCheck;
    public Renderer RendererToLightUp;
    public float intensityAdjustments;
    private bool isActive;
    static readonly int Tint = Shader.PropertyToID("_Tint");

    void Update() {
        // isActive caches the last seen state, so the material is only written when the light
        // toggles.
        if (lightToCheck.enabled != isActive) {
            RendererToLightUp.material.SetColor(Tint,color*(lightToCheck.enabled?intensityAdjustments*20:1f));
            isActive = lightToCheck.enabled;
        }
    }
}
