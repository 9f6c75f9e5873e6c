// Stand-in for the networking library's NetworkTransform: the object is shared by server and client in one
// process, so there is nothing to interpolate; a teleport moves it.
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkTransformBase : NetworkBehaviour
    {
        public Transform target;

        [Command]
        public void CmdTeleport(Vector3 destination)
        {
            var t = target != null ? target : transform;
            t.position = destination;
            if (t.TryGetComponent(out Rigidbody rb)) rb.position = destination;
        }
    }

    public class NetworkTransform : NetworkTransformBase { }
}
