/*
 * Keeps this renderer showing the same material as the GUI's screen effect: Start fills in missing
 * references, then LateUpdate copies the effect's material and visibility again every frame.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class AntiFXCloner : MonoBehaviour
{
    public Renderer rend;
    public ScreenVFX antiSVFX;

    void Start()
    {
        if(antiSVFX is null)antiSVFX = GUIManager.instance.antiSVFX;
        if(rend is null)rend = GetComponent<Renderer>();
        if(antiSVFX!=null)rend.material = antiSVFX.renderer.sharedMaterial;
    }
    
    void LateUpdate()
    {
        if (!rend) return;
        if (!antiSVFX)
        {
            if(antiSVFX is null)antiSVFX = GUIManager.instance.antiSVFX;
        }
        rend.material = antiSVFX.renderer.sharedMaterial;
        // Uses activeSelf, so only the effect object's own flag counts, not whether its parents
        // are active.
        rend.enabled = antiSVFX.gameObject.activeSelf;
    }
}
