// Stand-in for Unity's UI Toolkit namespace: the scripts import it and use none of its types.
namespace UnityEngine.UIElements
{
    // A namespace with no types is invisible to other assemblies; this keeps it there.
    internal static class NamespaceHolder { }
}
