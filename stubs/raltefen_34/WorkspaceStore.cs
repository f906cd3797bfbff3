// Part of the stand-in for the RalteFen engine: the workspaces it keeps in a directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace RalteFen.Engine
{
    /// <summary>
    /// Workspaces kept as XML files in one directory. A training store ("*.vws") holds the changes
    /// in memory until a save writes them; an auto-save writes a "*.vws.autosave" copy beside the
    /// file. A runtime store ("*.vrws") takes archives exported for runtime and writes them at once.
    /// </summary>
    public sealed class WorkspaceStore
    {
        private sealed class Entry
        {
            public XmlDocument Document;
            public bool Modified;
            public bool ModifiedSinceAutoSave;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private readonly bool runtime;

        public WorkspaceStore(string directory, bool runtime)
        {
            Directory = directory;
            this.runtime = runtime;
            System.IO.Directory.CreateDirectory(directory);
            foreach (var file in System.IO.Directory.GetFiles(directory, "*" + Extension))
            {
                var document = new XmlDocument();
                document.Load(file);
                entries[Path.GetFileNameWithoutExtension(file)] = new Entry { Document = document };
            }
        }

        public string Directory { get; }

        private string Extension => runtime ? ".vrws" : ".vws";

        /// <summary>
        /// &lt;workspaces&gt; with a &lt;workspace name modified modified_since_autosave&gt; each.
        /// </summary>
        public string List()
        {
            lock (sync)
            {
                var document = new XmlDocument();
                var root = document.AppendChild(document.CreateElement("workspaces"));
                foreach (var pair in entries.OrderBy(p => p.Key, StringComparer.Ordinal))
                {
                    var element = document.CreateElement("workspace");
                    element.SetAttribute("name", pair.Key);
                    element.SetAttribute("modified", pair.Value.Modified ? "true" : "false");
                    element.SetAttribute("modified_since_autosave", pair.Value.ModifiedSinceAutoSave ? "true" : "false");
                    root.AppendChild(element);
                }
                return document.OuterXml;
            }
        }

        /// <summary>
        /// Adds a workspace from an archive: a training archive to a training store, a runtime one to a runtime store.
        /// </summary>
        public void Add(string name, Stream archive)
        {
            var document = new XmlDocument();
            try
            {
                document.Load(archive);
            }
            catch (XmlException)
            {
                throw new ArgumentException("The archive is no workspace archive.");
            }
            if (document.DocumentElement.Name != "workspace" || (document.DocumentElement.GetAttribute("runtime") == "true") != runtime)
            {
                throw new ArgumentException(runtime ? "The archive is no runtime workspace." : "The archive is no training workspace.");
            }
            lock (sync)
            {
                CheckName(name);
                if (entries.ContainsKey(name))
                {
                    throw new InvalidOperationException($"A workspace '{name}' already exists.");
                }
                var entry = new Entry { Document = document, Modified = true, ModifiedSinceAutoSave = true };
                entries[name] = entry;
                if (runtime)
                {
                    Write(name, entry, false);
                }
                Library.Log("info", $"workspace '{name}' added");
            }
        }

        public void Remove(string name)
        {
            lock (sync)
            {
                Get(name);
                entries.Remove(name);
                File.Delete(FileName(name));
                File.Delete(FileName(name) + ".autosave");
            }
        }

        /// <summary>
        /// Writes the workspace: an auto-save writes the copy beside the file and clears only the auto-save flag.
        /// </summary>
        public void Save(string name, bool autoSave)
        {
            lock (sync)
            {
                Write(name, Get(name), autoSave);
            }
        }

        /// <summary>
        /// The archive of a workspace; without images the &lt;image&gt; elements are left out.
        /// </summary>
        public Stream Export(string name, bool withImages)
        {
            lock (sync)
            {
                var document = (XmlDocument)Get(name).Document.CloneNode(true);
                if (!withImages)
                {
                    foreach (var image in document.SelectNodes("//image").Cast<XmlNode>().ToList())
                    {
                        image.ParentNode.RemoveChild(image);
                    }
                }
                return ToStream(document);
            }
        }

        /// <summary>
        /// The archive a runtime store takes: the workspace without its samples.
        /// </summary>
        public Stream ExportRuntime(string name)
        {
            lock (sync)
            {
                var document = (XmlDocument)Get(name).Document.CloneNode(true);
                foreach (var sample in document.SelectNodes("//sample").Cast<XmlNode>().ToList())
                {
                    sample.ParentNode.RemoveChild(sample);
                }
                document.DocumentElement.SetAttribute("runtime", "true");
                return ToStream(document);
            }
        }

        private Entry Get(string name)
        {
            if (name == null || !entries.TryGetValue(name, out var entry))
            {
                throw new ArgumentException($"Unknown workspace '{name}'.");
            }
            return entry;
        }

        private void Write(string name, Entry entry, bool autoSave)
        {
            entry.Document.Save(FileName(name) + (autoSave ? ".autosave" : ""));
            entry.ModifiedSinceAutoSave = false;
            Library.Log("debug", $"workspace '{name}' {(autoSave ? "auto-saved" : "saved")}");
            if (!autoSave)
            {
                entry.Modified = false;
                File.Delete(FileName(name) + ".autosave");
            }
        }

        private string FileName(string name) => Path.Combine(Directory, name + Extension);

        private static void CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
            {
                throw new ArgumentException($"Invalid workspace name '{name}'.");
            }
        }

        private static Stream ToStream(XmlDocument document)
        {
            var stream = new MemoryStream();
            document.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
