/*
 * Keeps this object above the local networked player every frame, copying its X and Z and fixing
 * height at 1500.
 */
using UnityEngine;
using Mirror;

public class PlayerFollower : MonoBehaviour
{
    
    Transform transf;
    void Start()
    {

    }

    void Update()
    {
        if(NetworkClient.active && NetworkClient.localPlayer != null)
        {
            transf = NetworkClient.localPlayer.transform;

            transform.position = new Vector3(transf.position.x, 1500, transf.position.z);
        }
        
    }
}
