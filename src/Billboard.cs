/*
 * Keeps the object facing the main camera each late frame, turned half a turn about its vertical
 * axis.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    // Update is called once per frame
    void LateUpdate()
    {
        if (Camera.main == null) return;
        var cameraTransform = Camera.main.transform;
        transform.rotation = Quaternion.LookRotation(cameraTransform.position - transform.position) * Quaternion.Euler(0f, 180f, 0f);
    }
}
