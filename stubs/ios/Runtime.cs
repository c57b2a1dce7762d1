// Plain stand-in for the ObjCRuntime namespace (iOS can't be built here): Belbero.iOS.cs imports it
// and uses nothing in it; the namespace only exists through a type, so it holds this empty one.
namespace ObjCRuntime;

internal static class Runtime;
