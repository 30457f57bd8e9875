/*
 * Sizes and places a quad just in front of a camera so that it covers the view. Start measures the
 * size at the camera's normal pose and again at the video camera's flip pose, then puts the camera
 * back. LateUpdate sets the scale and snaps the quad to the camera's position and rotation,
 * running after the video camera because of the execution order.
 */
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// Make sure this executes always after the VideoCamera instance
/// </summary>
[DefaultExecutionOrder(100000)]
public class VideoCameraQuad : MonoBehaviour
{
    public Camera cam;
    private Vector3 flippedPoint1;
    private Vector3 flippedPoint2;
    private Vector3 flippedPoint3;
    private Vector3 worldPoint1;
    private Vector3 worldPoint2;
    private Vector3 worldPoint3;

    private Vector3 basePos;
    
    public float distance = 0.01f; // How far in front of the camera you want the billboard

    public Evaisa.PeakThings.MonoBehaviours.VideoCamera vcam;
    private float prevFieldOfView;

    public void Start()
    {
        // The camera is searched for among the parent's children when it is not assigned.
        if(cam is null) cam=transform.parent.GetComponentInChildren<Camera>();
    // The depth is just past the near plane: with a near plane of 0.01 and the default distance of
    // 0.01, the points sit 0.02 units out.
    float distanceFromCam = cam.nearClipPlane + distance;

            // The points at viewport 0 and 3 on each axis, at that depth, give width and height as
            // distances between them.
            worldPoint1 = cam.ViewportToWorldPoint(new Vector3(0, 0, distanceFromCam));
            worldPoint2 = cam.ViewportToWorldPoint(new Vector3(0, 3, distanceFromCam));
            worldPoint3 = cam.ViewportToWorldPoint(new Vector3(3, 0, distanceFromCam));
        
            // The camera is moved to the flip pose to measure, so its local position is saved
            // first and restored afterwards, and its local rotation is reset to identity.
            basePos = cam.transform.localPosition;

            cam.transform.position = vcam.flipPos.position;
            cam.transform.rotation = vcam.flipPos.rotation;
        
            flippedPoint1 = cam.ViewportToWorldPoint(new Vector3(0, 0, distanceFromCam));
            flippedPoint2 = cam.ViewportToWorldPoint(new Vector3(0, 3, distanceFromCam));
            flippedPoint3 = cam.ViewportToWorldPoint(new Vector3(3, 0, distanceFromCam));
        
            cam.transform.localPosition = basePos;
            cam.transform.localRotation = Quaternion.identity;
    }

    public void LateUpdate()
    {
        if (cam is null)
        {
            
            cam=transform.parent.GetComponentInChildren<Camera>();
        }
        // Any local rotation other than identity counts as flipped.
        bool isFlipped = cam.transform.localRotation != Quaternion.identity;

        float height;
        if (isFlipped)
        {
            height = Vector3.Distance(flippedPoint1, flippedPoint2);
            transform.localScale = new Vector3(Vector3.Distance(flippedPoint1, flippedPoint3), height, 1f);
        }

        height = Vector3.Distance(worldPoint1, worldPoint2);
        transform.localScale = new Vector3(Vector3.Distance(worldPoint1, worldPoint3), height, 1f);
        
        float distanceFromCamera = cam.nearClipPlane + distance;
        
        transform.SetPositionAndRotation(cam.transform.position+cam.transform.forward*distanceFromCamera,cam.transform.rotation);
    }
}
