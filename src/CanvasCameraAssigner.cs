/*
 * Polls every 0.2 seconds for an object named "Main Camera" that has a Camera, then renders this
 * object's Canvas in screen-space-camera mode through that camera, one unit in front.
 */
using UnityEngine;
using System.Collections;

public class CanvasCameraAssigner : MonoBehaviour
{
    Canvas _canvas;

    void Start()
    {
        _canvas = GetComponent<Canvas>();
        StartCoroutine(FindCameraUntilFound());
    }

    IEnumerator FindCameraUntilFound()
    {
        Camera cam = null;

        while (cam == null)
        {
            var cameraObject = GameObject.Find("Main Camera");
            cam = cameraObject?.GetComponent<Camera>();
            // This wait also runs after a successful find, so the canvas is assigned 0.2 seconds
            // after the camera appears.
            yield return new WaitForSeconds(0.2f);
        }

        _canvas.renderMode  = RenderMode.ScreenSpaceCamera;
        _canvas.worldCamera = cam;
        _canvas.planeDistance = 1f;

        Debug.Log("Canvas camera assignée : " + cam.name);
    }
}
