using System.Linq;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A training workspace, read from the library at each call.
    /// </summary>
    public class Workspace : IWorkspace
    {
        private readonly ILibraryAccess access;
        private readonly WorkspaceName name;

        public Workspace(ILibraryAccess access, WorkspaceName name)
        {
            this.access = access;
            this.name = name;
        }

        public string DisplayName => name.Name;

        public bool IsModified => Info.GetAttribute("modified") == "true";

        public bool IsModifiedSinceAutoSave => Info.GetAttribute("modified_since_autosave") == "true";

        public void Save(bool autoSave)
        {
            access.SaveWorkspace(name, autoSave);
        }

        private XmlElement Info => Control.Parse(access.ListWorkspaces()).ChildNodes.Cast<XmlElement>().FirstOrDefault(w => w.GetAttribute("name") == name.Name)
            ?? throw new InvalidArgumentException($"Unknown workspace '{name}'.");
    }
}
