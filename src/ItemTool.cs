using Mirror;
using UnityEngine;

// Tool's base class, Data is still in ItemData though can be specified in inherited classes.
public class ItemTool : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnParentChanged))]
    private uint parentNetId;

    public override void OnStartServer()
    {
        if (transform.root != null)
        {
            // The root's NetworkIdentity, such as the object holding the tool, becomes the synced
            // parent.
            NetworkIdentity rootIdentity = transform.root.GetComponent<NetworkIdentity>();
            if (rootIdentity != null)
            {
                parentNetId = rootIdentity.netId;
            }
        }
    }
    public override void OnStartClient()
    {
        // client récupère le SyncVar déjà synchronisé lors du spawn
        if (parentNetId != 0)
            OnParentChanged(0, parentNetId);
    }
    private void OnParentChanged(uint oldId, uint newId)
    {
        if (newId == 0)
        {
            transform.SetParent(null);
            return;
        }
        // If the parent is not spawned on this client yet, the tool is left as it is.
        if (NetworkClient.spawned.TryGetValue(newId, out NetworkIdentity newParent))
        {
            SwitchItem playerHand = newParent.gameObject.GetComponent<SwitchItem>();
            if (playerHand != null)
            {
                // Clients always parent to the SwitchItem hand with its local pose, whatever
                // transform the server passed.
                transform.SetParent(playerHand.handTransform, false);
            }
            return;
        }
    }
    [Server]
    // So Client will move the item to the Transform passed and change its parent via SyncVar Hook
    public void SetNetworkParent(Transform newParent, bool keepWorldPos)
    {
        if (newParent == null)
        {
            transform.SetParent(null);
            parentNetId = 0;
            return;
        }

        // A parent without a NetworkIdentity is ignored: neither the local parent nor parentNetId
        // changes.
        NetworkIdentity parentIdentity = newParent.gameObject.GetComponent<NetworkIdentity>();
        if (parentIdentity != null)
        {
            transform.SetParent(newParent, keepWorldPos);
            parentNetId = parentIdentity.netId;
        }
    }

    public virtual void OnUnequip()
    {
    }
}
