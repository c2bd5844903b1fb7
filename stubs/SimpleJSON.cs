// Stand-in for SimpleJSON, the JSON library: SDK.cs only imports its namespace.
namespace SimpleJSON
{
}
