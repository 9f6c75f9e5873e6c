using Mirror;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class BoatTrigger : MonoBehaviour
{

    void OnTriggerEnter(Collider other)
    {
        // If i am not the porent stop.
        if (!GetComponentInParent<Boat>()) return;

        // check if have my follower
        var follower = other.GetComponent<PlayerBoatFollower>();

        Debug.Log("Enter in boat!");
        // isLocalPlayer is true on only one client, so each client reparents only its own player.
        if (follower != null && follower.isLocalPlayer)
        {
            // Runs only when the trigger sits under a Boat.
            follower.SetBoatParent();
        }
    }

    void OnTriggerExit(Collider other)
    {
        // If i am not the porent stop.
        if (!GetComponentInParent<FakeBoat>()) return;

        Debug.Log("Exit boat!");
        var player = other.gameObject.GetComponent<FakePlayer>();
        var localPlayer = NetworkClient.localPlayer;

        if (player != null)
        {
            localPlayer.GetComponent<PlayerBoatFollower>().ClearBoatParent();
        }
    }

}
