// Stand-in for the JetBrains code annotations: the scripts import the namespace and use none of its attributes.
namespace JetBrains.Annotations
{
    // A namespace with no types is invisible to other assemblies; this keeps it there.
    internal static class NamespaceHolder { }
}
