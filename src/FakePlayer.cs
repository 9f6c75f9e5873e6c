using UnityEngine;


/// <summary>
/// Has no behaviour; its Rigidbody is read by GroundSounds as the walking speed while on a boat.
/// </summary>
public class FakePlayer : MonoBehaviour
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
