/*
 * Sets the rudder object's local yaw to the given angle in degrees, and removes itself at Start
 * when under a FakeBoat.
 */
using Mirror;
using UnityEngine.InputSystem;
using UnityEngine;

public class Rudder : MonoBehaviour
{
    [SerializeField] GameObject rudder;

    void Start()
    {
        if (GetComponentInParent<FakeBoat>())
        {
            Destroy(this);
            return;
        }
    }

    public void UpdateRotation(float _rotation)
    {
        Quaternion eulerRotation = Quaternion.Euler(new Vector3(0.0f, _rotation, 0.0f));
        rudder.transform.localRotation = eulerRotation;
    }
}
