// Stands in for the UnityEditor assembly: the project only names the namespace.
namespace UnityEditor {
	internal static class EditorNamespace { }
}
