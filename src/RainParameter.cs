/*
 * Each frame, even in the editor, copies this object's position and local scale into the assigned
 * visual effect's vector properties.
 */
using UnityEngine;
using UnityEngine.VFX;

[ExecuteInEditMode]
public class RainParameter : MonoBehaviour
{
    [SerializeField] private VisualEffect vfx;
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(vfx != null)
        {
            vfx.SetVector3("PositionVFX", transform.position);
            vfx.SetVector3("ScaleVFX", transform.localScale);
        }
    }
}
