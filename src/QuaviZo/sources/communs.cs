// The namespace TVToolsLocalDatabase.RensWindowsConnectOptionsCE.cs imports; nothing in the project needs a type from it.
namespace QuaviZo.communs
{
}
