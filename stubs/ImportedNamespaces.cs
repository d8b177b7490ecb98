// Stand-in for namespaces the scripts only import (the engine's editor API and its UI event system): not the
// engine; one internal type each so the `using` directives compile.
namespace UnityEditor
{
	internal class EditorImport
	{
	}
}

namespace UnityEngine.EventSystems
{
	internal class EventSystemsImport
	{
	}
}
