// The namespace part 36 of TVToolsLocalDatabase imports; nothing in the project needs a type from it.
namespace QuaviZo.communs
{
}
