// Stand-in for the SimpleJSON library: only `using SimpleJSON;` lines refer to it, so an empty namespace is enough.
// Compiled into the game project.
namespace SimpleJSON
{
}
