// Stand-in for the networking library's NetworkIdentity and NetworkBehaviour: one process is server and client,
// so both sides share each object; SyncVars are compared after each frame and their changes travel to the
// client side as EntityStateMessages through the writers and readers, which then call the hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [DisallowMultipleComponent]
    public class NetworkIdentity : MonoBehaviour
    {
        public uint assetId;
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isOwned { get; internal set; }
        public bool isLocalPlayer => NetworkClient.localPlayer == this;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer => isClient ? NetworkClient.connection : null;

        NetworkBehaviour[] behaviours;
        public NetworkBehaviour[] NetworkBehaviours =>
            behaviours ??= GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.netIdentity == this).ToArray();

        public static NetworkIdentity Find(uint netId)
        {
            if (netId == 0) return null;
            if (NetworkClient.spawned.TryGetValue(netId, out var identity) && identity != null) return identity;
            return NetworkServer.spawned.TryGetValue(netId, out identity) ? identity : null;
        }

        // A clone starts unspawned, whatever the state of what it was cloned from.
        void Awake()
        {
            netId = 0;
            isServer = isClient = isOwned = false;
            connectionToClient = null;
            behaviours = null;
        }

        void OnDestroy()
        {
            if (netId == 0) return;
            if (isClient) NetworkClient.Forget(this);
            if (isServer) NetworkServer.Forget(this);
        }

        internal void ForEach(Action<NetworkBehaviour> action)
        {
            foreach (var b in NetworkBehaviours)
            {
                try { action(b); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity;
        public NetworkIdentity netIdentity => identity ??= GetComponentInParent<NetworkIdentity>(true);
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool isOwned => netIdentity != null && netIdentity.isOwned;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
        public NetworkConnection connectionToServer => netIdentity?.connectionToServer;
        public byte ComponentIndex => (byte)Array.IndexOf(netIdentity.NetworkBehaviours, this);

        /// <summary>
        /// The library's NetworkBehaviour also offers OnSerialize and OnDeserialize overrides and
        /// SyncList-style sync objects; neither exists here, so only [SyncVar] fields are synced.
        /// </summary>
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }

        // ---- SyncVars: a field of each [SyncVar], its hook, and the value last sent.
        sealed class SyncVarField
        {
            public FieldInfo field;
            public MethodInfo hook;
            public Delegate write, read;
        }
        static readonly Dictionary<Type, SyncVarField[]> syncVarFields = new Dictionary<Type, SyncVarField[]>();
        byte[][] sentBytes;
        object[] sentValues;

        SyncVarField[] SyncVars
        {
            get
            {
                var type = GetType();
                if (syncVarFields.TryGetValue(type, out var fields)) return fields;
                var list = new List<SyncVarField>();
                for (var t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = f.GetCustomAttribute<SyncVarAttribute>();
                        if (attr == null) continue;
                        list.Add(new SyncVarField
                        {
                            field = f,
                            hook = attr.hook == null ? null : type.GetMethod(attr.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { f.FieldType, f.FieldType }, null)
                                                               ?? f.DeclaringType.GetMethod(attr.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                            write = (Delegate)typeof(Writer<>).MakeGenericType(f.FieldType).GetField("write").GetValue(null),
                            read = (Delegate)typeof(Reader<>).MakeGenericType(f.FieldType).GetField("read").GetValue(null),
                        });
                    }
                return syncVarFields[type] = list.ToArray();
            }
        }

        byte[] Serialize(SyncVarField f, object value)
        {
            if (f.write == null) return null;
            var writer = new NetworkWriter();
            f.write.DynamicInvoke(writer, value);
            return writer.ToArray();
        }

        // Taken when the object spawns: later changes are what gets synced, and what the hooks see.
        internal void CaptureSyncVars()
        {
            var fields = SyncVars;
            sentBytes = new byte[fields.Length][];
            sentValues = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                sentValues[i] = fields[i].field.GetValue(this);
                sentBytes[i] = Serialize(fields[i], sentValues[i]);
            }
            appliedValues = (object[])sentValues.Clone();
        }
        object[] appliedValues;

        // Server side, after each frame: every changed SyncVar goes to the clients.
        internal void SendChangedSyncVars()
        {
            // The library sends at most once per syncInterval, 0.1 seconds by default, and packs
            // all of an object's dirty state in one message; here each changed SyncVar gets its
            // own message after every frame.
            if (sentBytes == null) return;
            var fields = SyncVars;
            for (int i = 0; i < fields.Length; i++)
            {
                var value = fields[i].field.GetValue(this);
                var bytes = Serialize(fields[i], value);
                bool changed = bytes != null ? !bytes.SequenceEqual(sentBytes[i] ?? Array.Empty<byte>()) : !Equals(value, sentValues[i]);
                if (!changed) continue;
                sentValues[i] = value;
                sentBytes[i] = bytes;
                var payload = new NetworkWriter();
                payload.WriteByte(ComponentIndex);
                payload.WriteByte((byte)i);
                payload.WriteArraySegmentAndSize(new ArraySegment<byte>(bytes ?? Array.Empty<byte>()));
                NetworkServer.SendToObservers(netIdentity, new EntityStateMessage { netId = netId, payload = payload.ToArraySegment() });
            }
        }

        // The spawn payload: every SyncVar as it is now.
        internal void SerializeAll(NetworkWriter writer)
        {
            foreach (var f in SyncVars)
                writer.WriteArraySegmentAndSize(new ArraySegment<byte>(Serialize(f, f.field.GetValue(this)) ?? Array.Empty<byte>()));
        }

        // Client side of a spawn: a value that differs from what the client has seen is applied.
        internal void DeserializeAll(NetworkReader reader)
        {
            var fields = SyncVars;
            for (int i = 0; i < fields.Length; i++)
            {
                var bytes = reader.ReadArraySegmentAndSize();
                var seen = Serialize(fields[i], appliedValues[i]) ?? Array.Empty<byte>();
                if (!bytes.SequenceEqual(seen)) ApplySyncVar(i, new NetworkReader(bytes));
            }
        }

        // Client side: the value is read back and set, and the hook gets (old, new).
        internal void ApplySyncVar(int index, NetworkReader reader)
        {
            var f = SyncVars[index];
            var value = f.read != null && reader.Remaining > 0 ? f.read.DynamicInvoke(reader) : f.field.GetValue(this);
            var old = appliedValues[index];
            appliedValues[index] = value;
            f.field.SetValue(this, value);
            // On a host the library runs the hook as soon as the field is assigned; here it runs
            // only once the change comes back as a state message.
            if (f.hook == null) return;
            try { f.hook.Invoke(this, new[] { old, value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
