/*
 * Makes an item beep and flash a light while it lies on the ground. Each frame a timer moves the
 * light above the item's center. The light turns off halfway through each interval, and each full
 * interval plays a sound and turns it back on.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

public class BlipperController:ItemComponent
{
    public float bleepInterval=1f;
    private float timeSinceBeep  = 0f;
    public Light findMeLight;

    void Update()
    {
        DoFindMeBlipp();
    }

    private float timeSinceHeld;
    public float dontBeepUntil=2f;
    public SFX_Instance findCameraSounds;

    void DoFindMeBlipp()
    {
        timeSinceBeep += Time.deltaTime;

        var center=item.Center();
        findMeLight.transform.position = center+Vector3.up*upLength;
        
        // With the default interval of 1, the light goes off once more than 0.5 seconds have
        // passed since the last beep.
        if (timeSinceBeep > bleepInterval*0.5f)
        {
            findMeLight.enabled = false;
        }

        switch (item.itemState)
        {
            case ItemState.Ground:
            {
                timeSinceHeld += Time.deltaTime;
                // timeSinceHeld only grows in the Ground state, so dontBeepUntil delays beeping.
                if (timeSinceHeld >= dontBeepUntil)
                {
                    if (timeSinceBeep > bleepInterval)
                    {
                        timeSinceBeep = 0f;
                        findCameraSounds.Play(center);
                        findMeLight.enabled=true;
                    }
                }
            } break;
        }
    }

    public float upLength=0.2f;
    
    public override void OnInstanceDataSet()
    {
        return;
    }
}
