/*
 * Keeps one Workspace object per name the library lists, so repeated enumerations hand out the
 * same instances. Each enumeration asks the library for the current names, creates objects for new
 * names under a lock, and returns a snapshot list in the library's order. Names that have
 * disappeared keep their cached object but are not returned. Add announces the new workspace
 * through CollectionChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// The workspaces of a training library, one object each.
    /// </summary>
    public class WorkspaceList : IEnumerable<IWorkspace>, INotifyCollectionChanged
    {
        private readonly ILibraryAccess access;
        private readonly IImageFactory imageFactory;
        private readonly Dictionary<string, Workspace> workspaces = new Dictionary<string, Workspace>();

        public WorkspaceList(ILibraryAccess access, IImageFactory imageFactory)
        {
            this.access = access;
            this.imageFactory = imageFactory;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Adds a workspace from its archive (".vwsa"); it is open.
        /// </summary>
        public IWorkspace Add(string name, Stream archive)
        {
            access.AddWorkspace(new WorkspaceName(name), archive);
            // The added workspace is found by enumerating again, which also caches its object;
            // First throws if the library does not list the name afterwards.
            var workspace = this.First(w => w.DisplayName == name);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, workspace));
            return workspace;
        }

        public IEnumerator<IWorkspace> GetEnumerator()
        {
            var names = Control.ListWorkspaces(access).Select(w => w.GetAttribute("name")).ToList();
            lock (workspaces)
            {
                foreach (var name in names.Where(n => !workspaces.ContainsKey(n)))
                {
                    workspaces[name] = new Workspace(access, new WorkspaceName(name), imageFactory);
                }
                return names.Select(n => (IWorkspace)workspaces[n]).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
