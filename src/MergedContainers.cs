using UnityEngine;

/// <summary>
/// Added to the merge container when it is created.
/// </summary>
public class MergedContainers : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
