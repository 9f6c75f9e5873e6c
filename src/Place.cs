using UnityEngine;

/// <summary>
/// This class is used to trigger the game by reaching a certain position where it must contain this class.
/// The box collider of the object where the class is placed must be in trigger
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class Place : MonoBehaviour
{
    /// <summary>
    /// Sent verbatim to ReachPlace listeners, so it must match the names they compare against.
    /// </summary>
    public string namePlace;
/// <summary>
/// Make sure this object cant be triggers later by setting the box collider at the boll to true.
/// Then call reach place in miscEvent
/// </summary>
/// <param name="_namePlace">A string to know witch which place get triggered</param>
    private void ReachPlace(string _namePlace)
    {
        //Make sure it doesn't play twice.
        base.gameObject.GetComponent<BoxCollider>().isTrigger = true;
        // GameEventsManager.instance must exist before the player touches this collider. Listeners
        // should tolerate repeated names, because OnTriggerStay reaches here on every physics step
        // while the player stays inside.
        GameEventsManager.instance.miscEvents.ReachPlace(_namePlace);
    }

    ///Called when an object that has a collider of its own enters one of this class's box colliders.

    private void OnTriggerEnter(Collider otherCollider)
    {
        // Check if the other collider belongs to the player
        if (otherCollider.CompareTag("Player"))
        {
            // Call the ReachPlace function
            ReachPlace(namePlace);
        }
    }

    /// <summary>
    /// Called every frame for each collider that other that is already triggering one of this class's box collider.

    /// Needed for if the object spawned already triggers the box collider so it trigger the reach place
    /// </summary>
    /// <param name="other"></param>

    private void OnTriggerStay(Collider other)
    {
        // Check if the other collider belongs to the player
        if (other.CompareTag("Player"))
        {
            // Call the ReachPlace function
            ReachPlace(namePlace);
        }
    }
}
