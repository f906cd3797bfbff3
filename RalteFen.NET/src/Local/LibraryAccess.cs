using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RalteFen.Engine;

namespace BeldeVia.Local
{
    /// <summary>
    /// The library's calls on the engine in this process, with the workspaces of one directory.
    /// </summary>
    public abstract class LibraryAccess : ILibraryAccess
    {
        protected LibraryAccess(IWorkspaceManager workspaceManager, bool runtime)
        {
            Store = Call(() => new WorkspaceStore(workspaceManager.Path, runtime));
        }

        protected WorkspaceStore Store { get; }

        /// <summary>
        /// The engine library the user chose among several found (null: the one beside the program).
        /// The engine stand-in is linked with the program, so the choice is only logged.
        /// </summary>
        public static string LibraryPath
        {
            get { return libraryPath; }
            set
            {
                libraryPath = value;
                Library.GlobalConfig("library_path=" + value);
            }
        }

        private static string libraryPath;

        /// <summary>
        /// The version of this suite with the engine's version as its &lt;library&gt; child.
        /// </summary>
        public static string Version()
        {
            var document = new XmlDocument();
            var suite = new BeldeVia.Version();
            var root = document.AppendChild(document.CreateElement("version"));
            root.InnerXml = Library.Version().Replace("<version ", "<library ");
            ((XmlElement)root).SetAttribute("major", suite.Major.ToString());
            ((XmlElement)root).SetAttribute("minor", suite.Minor.ToString());
            ((XmlElement)root).SetAttribute("build", suite.Build.ToString());
            ((XmlElement)root).SetAttribute("revision", suite.Revision.ToString());
            return document.OuterXml;
        }

        /// <summary>
        /// Sets how much debug output the engine writes.
        /// </summary>
        public static void DebugInfos(DebugSink sink, string file)
        {
            Library.DebugInfos(sink.ToString(), file);
        }

        public string LibraryVersion(ILibraryAccessContext context = null) => Library.Version();

        public string ListComputeDevices(ILibraryAccessContext context = null) => Library.ListComputeDevices();

        public string License(ILibraryAccessContext context = null) => Library.License();

        public void ApplyLicenseUpdate(string update, ILibraryAccessContext context = null)
        {
            Call(() => Library.ApplyLicenseUpdate(update));
        }

        public string LogMessages(ILibraryAccessContext context = null) => Library.LogMessages();

        public string ListWorkspaces(ILibraryAccessContext context = null) => Store.List();

        public Stream ExportRuntimeWorkspaceToMemory(WorkspaceName workspace, ILibraryAccessContext context = null)
        {
            return Call(() => Store.ExportRuntime(workspace.Name));
        }

        public void AddWorkspace(WorkspaceName workspace, Stream archive, ILibraryAccessContext context = null)
        {
            Call(() => Store.Add(workspace.Name, archive));
        }

        /// <summary>
        /// Sets one "key=value" setting of the engine.
        /// </summary>
        public void GlobalConfig(string setting)
        {
            Call(() => Library.GlobalConfig(setting));
        }

        public void InitializeComputeDevices(GpuMode mode, List<string> devices)
        {
            Call(() => Library.InitializeComputeDevices(mode.ToString(), devices));
        }

        public void OptimizedGpuMemory(ulong bytes)
        {
            Call(() => Library.OptimizedGpuMemory(bytes));
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Runs an engine call, turning its errors into the library's exceptions.
        /// </summary>
        protected static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (ArgumentException ex)
            {
                throw new InvalidArgumentException(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                throw new LogicException(ex.Message);
            }
            catch (IOException ex)
            {
                throw new LogicException(ex.Message);
            }
        }

        protected static void Call(Action call)
        {
            Call(() => { call(); return 0; });
        }
    }
}
