// Part of the Revit stand-in (not the real Revit API): posted commands and the family editor,
// used by the 2D com robots.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        // Stand-in: a new family document (title = family name), open in the same application.
        public Document EditFamily(Family family) =>
            new Document(family.Name, Application) { IsFamilyDocument = true };
    }
}

namespace Autodesk.Revit.UI
{
    public enum PostableCommand { ManageViewTemplates, TypeProperties }

    public partial class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }
        public string Name { get; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command.ToString());
    }

    public partial class UIApplication
    {
        // Stand-in: the commands posted, in order (Revit runs each one after the API call returns).
        public List<RevitCommandId> PostedCommands { get; } = new List<RevitCommandId>();
        public void PostCommand(RevitCommandId commandId) => PostedCommands.Add(commandId);
    }
}
