/*
 * Hooks the render pipeline's per-camera begin and end callbacks while enabled, and reacts only to
 * targetCamera.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class VideoCameraFogQuadCulling : MonoBehaviour
{
    public Camera targetCamera;

    public VideoCameraQuad quadToCull;

    void OnEnable()
    {
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
        RenderPipelineManager.endCameraRendering += OnEndCameraRendering;
    }
    
    void OnEndCameraRendering(ScriptableRenderContext ctx, Camera cam)
    {
        if (cam != targetCamera) return;
        
    }

    void OnBeginCameraRendering(ScriptableRenderContext ctx, Camera cam)
    {
        if (cam != targetCamera) return;
        
    }


    /// <summary>
    /// Unsubscribing pairs with OnEnable; without it the static events would keep calling a
    /// disabled or destroyed component.
    /// </summary>
    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        RenderPipelineManager.endCameraRendering -= OnEndCameraRendering;
    }
}
