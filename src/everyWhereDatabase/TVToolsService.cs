// The namespace part 10 of TVToolsEveryWhereDatabase imports; nothing in the project needs a type from it.
namespace TVToolsService
{
}
