/*
 * Marker component; Tiller, Rudder and RotateButton under it remove themselves at Start.
 */
using UnityEngine;

public class FakeBoat : MonoBehaviour
{
}
