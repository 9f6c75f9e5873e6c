// Stand-in for the networking library's attributes. Server and client are one process here, so
// [Command], [ClientRpc] and [TargetRpc] methods run as plain calls; SyncVars are watched by NetworkBehaviour.
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute { public int channel; public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { public int channel; public bool includeOwner = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientAttribute : Attribute { }
}
