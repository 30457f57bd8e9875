/*
 * Copies the fog sphere's material property block onto this renderer in every LateUpdate, so it
 * draws with the same fog values. When no sphere is assigned, it is taken from the fog handler
 * singleton.
 */
using DG.Tweening;
using Evaisa.PeakThings.MonoBehaviours;
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class FogSphereCloner : MonoBehaviour
{
    public Renderer rend;
    public FogSphere toClone;

    void Start()
    {
        if(toClone is null)toClone = Zorro.Core.Singleton<OrbFogHandler>.Instance.sphere;
        if (rend is null) rend = GetComponent<Renderer>();
    }

    public void LateUpdate()
    {
        if (!toClone)
        {
            if(toClone is null)toClone = Zorro.Core.Singleton<OrbFogHandler>.Instance.sphere;
        }

        // While no sphere is found, the block applied last stays on the renderer.
        if (toClone)
        {
            rend.SetPropertyBlock(toClone.mpb);
        }
    }
}
