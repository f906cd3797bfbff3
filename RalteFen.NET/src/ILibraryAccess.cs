using System;
using System.IO;

namespace BeldeVia
{
    /// <summary>
    /// The flat call layer of the library: plain arguments in, XML texts or streams out. Implemented
    /// on the engine (<see cref="Local.LibraryAccess"/>) and by the remote clients, so the object
    /// model written over it works locally and through the service.
    /// </summary>
    public interface ILibraryAccess : IDisposable
    {
        /// <summary>
        /// The engine's version: &lt;version major minor build revision&gt;.
        /// </summary>
        string LibraryVersion(ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;devices&gt; with a &lt;device id selected&gt; each.
        /// </summary>
        string ListComputeDevices(ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;license&gt; with a &lt;feature name granted&gt; each.
        /// </summary>
        string License(ILibraryAccessContext context = null);

        /// <summary>
        /// Applies a licence update (the text of a ".vlicu" file).
        /// </summary>
        void ApplyLicenseUpdate(string update, ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;log start&gt; with a &lt;rec level time&gt; each, time an "h:m:s" offset from start.
        /// </summary>
        string LogMessages(ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;workspaces&gt; with a &lt;workspace name open modified modified_since_autosave&gt; each.
        /// </summary>
        string ListWorkspaces(ILibraryAccessContext context = null);

        /// <summary>
        /// Adds a workspace from its archive.
        /// </summary>
        void AddWorkspace(WorkspaceName workspace, Stream archive, ILibraryAccessContext context = null);

        /// <summary>
        /// The archive a runtime library takes.
        /// </summary>
        Stream ExportRuntimeWorkspaceToMemory(WorkspaceName workspace, ILibraryAccessContext context = null);
    }

    /// <summary>
    /// What a caller hands on with a call, beside its arguments.
    /// </summary>
    public interface ILibraryAccessContext
    {
    }

    /// <summary>
    /// The unique name of a workspace in a library.
    /// </summary>
    public sealed class WorkspaceName
    {
        public WorkspaceName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
