/*
 * Brightens a renderer's tint while this component is enabled and puts back the plain color when
 * it is disabled.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class CameraBlipsController : MonoBehaviour {
    public Color color = Color.white;
    public Renderer RendererToLightUp;
    public float intensityAdjustments;
    private static readonly int Tint = Shader.PropertyToID("_Tint");

    private void OnEnable()
    {
        // Called when enabling light
        RendererToLightUp.material.SetColor(Tint,color*intensityAdjustments*20);
    }

    private void OnDisable()
    {
        // Restore emission back
        RendererToLightUp.material.SetColor(Tint, color);
    }
}
