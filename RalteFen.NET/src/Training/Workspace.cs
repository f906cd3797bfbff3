/*
 * Represents one training workspace as a thin handle that keeps only the access, its name and the
 * image factory, and asks the library again on every read. The open and modified flags come from
 * the library's workspace list, matched by name. Streams are parsed from ListStreams each time the
 * property is read. Save, Export and stream processing go through Run, which counts running calls
 * so IsBusy and IsReady reflect them; Open and Close are not counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A training workspace, read from the library at each call.
    /// </summary>
    public class Workspace : IWorkspace
    {
        private readonly ILibraryAccess access;
        /// <summary>
        /// Count of calls in progress. It changes only through Interlocked in Run, so calls from
        /// several threads keep it exact.
        /// </summary>
        private int calls;

        public Workspace(ILibraryAccess access, WorkspaceName name, IImageFactory imageFactory)
        {
            this.access = access;
            Name = name;
            ImageFactory = imageFactory;
        }

        internal WorkspaceName Name { get; }

        internal ILibraryAccess Access => access;

        internal IImageFactory ImageFactory { get; }

        public string DisplayName => Name.Name;

        public bool IsOpen => Info.GetAttribute("open") == "true";

        public bool IsModified => Info.GetAttribute("modified") == "true";

        public bool IsModifiedSinceAutoSave => Info.GetAttribute("modified_since_autosave") == "true";

        public bool IsBusy => calls > 0;

        public bool IsReady => !IsBusy && IsOpen;

        public IReadOnlyList<IStream> Streams => Control.Parse(access.ListStreams(Name)).ChildNodes.Cast<XmlElement>().Select(s => (IStream)new WorkspaceStream(this, s)).ToList();

        public void Open(bool readOnly)
        {
            access.OpenWorkspace(Name, readOnly);
        }

        public void Save(bool autoSave)
        {
            Run(() => access.SaveWorkspace(Name, autoSave));
        }

        public void Close(bool discardChanges, bool save)
        {
            if (save)
            {
                // A full save, not an auto-save, is done before the close request.
                Save(false);
            }
            access.CloseWorkspace(Name, discardChanges);
        }

        public Stream Export(bool withImages) => Run(() => access.ExportWorkspaceToMemory(Name, withImages));

        public Stream ExportRuntimeWorkspace() => Run(() => access.ExportRuntimeWorkspaceToMemory(Name));

        /// <summary>
        /// Runs a call on the workspace, busy meanwhile.
        /// </summary>
        internal T Run<T>(Func<T> call)
        {
            Interlocked.Increment(ref calls);
            try
            {
                return call();
            }
            finally
            {
                Interlocked.Decrement(ref calls);
            }
        }

        private void Run(Action call) => Run(() => { call(); return 0; });

        /// <summary>
        /// Once the library no longer lists this workspace, every flag property throws instead of
        /// returning false.
        /// </summary>
        private XmlElement Info => Control.ListWorkspaces(access).FirstOrDefault(w => w.GetAttribute("name") == Name.Name)
            ?? throw new InvalidArgumentException($"Unknown workspace '{Name}'.");
    }
}
