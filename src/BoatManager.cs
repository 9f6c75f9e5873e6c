/*
 * Creates the single networked boat on the server from a prefab, placed at this object's pose. Its
 * network identity is shared with clients through a synced field, so any peer can reach the Boat
 * through GetBoat. Spawning again first destroys the current boat and every child of the FakeBoat
 * object.
 */
using Mirror;
using UnityEngine;

public class BoatManager : NetworkBehaviour
{
    public GameObject boatPrefab;
    [SyncVar(hook = nameof(OnIDChanged))]
    public NetworkIdentity boatID;
    private FakeBoat fakeBoat;

    private void Start()
    {
        fakeBoat = FindAnyObjectByType<FakeBoat>(FindObjectsInactive.Include);

        if (!boatPrefab)
        {
            Debug.LogError("No prefab in boat manager");
        }

        if (isServer)
        {
            SpawnBoat(boatPrefab);
        }
    }

    public void SpawnBoat(GameObject _boatPrefab)
    {
        if (boatID != null)
        {
            NetworkServer.Destroy(boatID.gameObject);
            Destroy(boatID.gameObject);
            boatID = null;

            // Expects each child of FakeBoat to carry a NetworkIdentity.
            foreach (Transform child in fakeBoat.transform)
            {
                NetworkServer.Destroy(child.GetComponent<NetworkIdentity>().gameObject);
                Destroy(child.gameObject);
            }
        }

        Debug.Log("Create " + _boatPrefab.name);

        GameObject boatObject = Instantiate(_boatPrefab, this.transform.position, this.transform.rotation);
        NetworkServer.Spawn(boatObject);
        boatID = boatObject.GetComponent<NetworkIdentity>();
        boatObject.GetComponent<Boat>().SetupBuild();
    }

    public Boat GetBoat()
    {
        // Returns null until the server has spawned a boat and its identity has synced.
        if (!boatID) return null;
        return boatID.GetComponent<Boat>();
    }

    void OnIDChanged(NetworkIdentity oldID, NetworkIdentity newID)
    {
        Debug.Log("Got new ID " + newID);
    }
}
