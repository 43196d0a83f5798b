// The namespace TVToolsEveryWhereDatabase.DevicesCompaniesCommands.cs imports; nothing in the project needs a type from it.
namespace TVToolsService
{
}
