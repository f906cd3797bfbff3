using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace BeldeVia.Runtime
{
    /// <summary>
    /// A runtime library, local or through the service.
    /// </summary>
    public interface IControl : IDisposable
    {
        WorkspaceList Workspaces { get; }
    }

    /// <summary>
    /// A runtime workspace: its unique name is the name it was added under.
    /// </summary>
    public interface IWorkspace : BeldeVia.IWorkspace
    {
        string UniqueName { get; }
    }

    /// <summary>
    /// A runtime workspace as the library listed it.
    /// </summary>
    public class Workspace : IWorkspace
    {
        private readonly ILibraryAccess access;

        internal Workspace(ILibraryAccess access, string name)
        {
            this.access = access;
            UniqueName = name;
        }

        public string DisplayName => UniqueName;

        public string UniqueName { get; }

        /// <summary>
        /// Runtime workspaces are always loaded.
        /// </summary>
        public bool IsOpen => true;

        public Stream ExportRuntimeWorkspace() => access.ExportRuntimeWorkspaceToMemory(new WorkspaceName(UniqueName));
    }

    /// <summary>
    /// The workspaces of a runtime library.
    /// </summary>
    public class WorkspaceList : IEnumerable<IWorkspace>, INameList<IWorkspace>
    {
        private readonly ILibraryAccess access;

        public WorkspaceList(ILibraryAccess access)
        {
            this.access = access;
        }

        public IEnumerable<string> Names => BeldeVia.Control.ListWorkspaces(access).Select(w => w.GetAttribute("name")).ToList();

        /// <summary>
        /// Adds a runtime workspace from the archive a training workspace exported for runtime.
        /// </summary>
        public void Add(string displayName, Stream archive)
        {
            access.AddWorkspace(new WorkspaceName(displayName), archive);
        }

        public void Remove(string uniqueName)
        {
            access.RemoveWorkspace(new WorkspaceName(uniqueName));
        }

        public IEnumerator<IWorkspace> GetEnumerator() => Names.Select(n => (IWorkspace)new Workspace(access, n)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
