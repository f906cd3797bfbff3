// Part of the stand-in for the RalteFen engine: the workspaces it keeps in a directory, their
// streams, tools and sample databases. Nothing is learned: processing an image gives a sample whose
// views carry no results, and a summary only counts the views and labels a database holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace RalteFen.Engine
{
    /// <summary>
    /// Workspaces kept as XML files in one directory. A training store ("*.vws") holds the changes
    /// in memory until a save writes them; an auto-save writes a "*.vws.autosave" copy beside the
    /// file. A runtime store ("*.vrws") takes archives exported for runtime and writes them at once.
    /// A workspace document is &lt;workspace&gt; with &lt;stream name&gt; elements, each holding its
    /// &lt;tool name type channel_format&gt; chain and its &lt;sample name width height&gt; database:
    /// an &lt;image&gt; (base64) and a &lt;view tool index x y width height train&gt; per tool, whose
    /// &lt;label&gt; children (class, tag or feature) are the user's markings.
    /// </summary>
    public sealed class WorkspaceStore
    {
        private sealed class Entry
        {
            public XmlDocument Document;
            public bool Open;
            public bool ReadOnly;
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
                entries[Path.GetFileNameWithoutExtension(file)] = new Entry { Document = Load(file), Open = runtime };
            }
        }

        public string Directory { get; }

        private string Extension => runtime ? ".vrws" : ".vws";

        /// <summary>
        /// &lt;workspaces&gt; with a &lt;workspace name open modified modified_since_autosave&gt; each.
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
                    element.SetAttribute("open", Text(pair.Value.Open));
                    element.SetAttribute("modified", Text(pair.Value.Modified));
                    element.SetAttribute("modified_since_autosave", Text(pair.Value.ModifiedSinceAutoSave));
                    root.AppendChild(element);
                }
                return document.OuterXml;
            }
        }

        /// <summary>
        /// Adds a workspace from an archive, open: a training archive to a training store, a runtime one to a runtime store.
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
                if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                {
                    throw new ArgumentException($"Invalid workspace name '{name}'.");
                }
                if (entries.ContainsKey(name))
                {
                    throw new InvalidOperationException($"A workspace '{name}' already exists.");
                }
                var entry = new Entry { Document = document, Open = true, Modified = true, ModifiedSinceAutoSave = true };
                entries[name] = entry;
                if (runtime)
                {
                    Write(name, entry, false);
                }
                Library.Log(Library.Info, $"workspace '{name}' added");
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

        public void Open(string name, bool readOnly)
        {
            lock (sync)
            {
                var entry = Get(name);
                entry.Open = true;
                entry.ReadOnly = readOnly;
            }
        }

        /// <summary>
        /// Closes the workspace; unsaved changes are refused unless discarded, and a workspace never saved is then gone.
        /// </summary>
        public void Close(string name, bool discardChanges)
        {
            lock (sync)
            {
                var entry = Get(name);
                if (entry.Modified && !discardChanges)
                {
                    throw new InvalidOperationException($"The workspace '{name}' has unsaved changes.");
                }
                if (!File.Exists(FileName(name)))
                {
                    entries.Remove(name);
                    return;
                }
                entries[name] = new Entry { Document = Load(FileName(name)) };
            }
        }

        /// <summary>
        /// Writes the workspace: an auto-save writes the copy beside the file and clears only the auto-save flag.
        /// </summary>
        public void Save(string name, bool autoSave)
        {
            lock (sync)
            {
                var entry = Get(name);
                if (entry.ReadOnly)
                {
                    throw new InvalidOperationException($"The workspace '{name}' is open read-only.");
                }
                Write(name, entry, autoSave);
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
                    RemoveAll(document, "//image");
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
                RemoveAll(document, "//sample");
                document.DocumentElement.SetAttribute("runtime", "true");
                return ToStream(document);
            }
        }

        /// <summary>
        /// &lt;streams&gt; with each &lt;stream name ready&gt; and its tools; a stream is ready once it has a tool.
        /// </summary>
        public string ListStreams(string name)
        {
            lock (sync)
            {
                var document = new XmlDocument();
                var root = document.AppendChild(document.CreateElement("streams"));
                foreach (XmlElement stream in GetOpen(name).SelectNodes("stream"))
                {
                    var copy = (XmlElement)root.AppendChild(document.ImportNode(stream, true));
                    RemoveAll(copy, "sample");
                    copy.SetAttribute("ready", Text(copy.HasChildNodes));
                }
                return document.OuterXml;
            }
        }

        /// <summary>
        /// Runs the stream on an image: a &lt;sample&gt; with a view per tool over the whole image, with no results.
        /// </summary>
        public string Process(string name, string stream, byte[] image, int width, int height)
        {
            lock (sync)
            {
                var document = new XmlDocument();
                var sample = (XmlElement)document.AppendChild(document.CreateElement("sample"));
                sample.SetAttribute("width", width.ToString(CultureInfo.InvariantCulture));
                sample.SetAttribute("height", height.ToString(CultureInfo.InvariantCulture));
                foreach (XmlElement tool in GetStream(name, stream).SelectNodes("tool"))
                {
                    var view = (XmlElement)sample.AppendChild(document.CreateElement("view"));
                    view.SetAttribute("tool", tool.GetAttribute("name"));
                    view.SetAttribute("index", "0");
                    view.SetAttribute("width", sample.GetAttribute("width"));
                    view.SetAttribute("height", sample.GetAttribute("height"));
                }
                Library.Log(Library.Debug, $"processed an image of {width}x{height} in stream '{stream}'");
                return document.OuterXml;
            }
        }

        /// <summary>
        /// &lt;views&gt; with a &lt;view sample index&gt; per view of the tool (per sample with no tool) whose sample name contains the filter,
        /// sorted by "name" (sample name, then index) or by "labeled" (labeled views first).
        /// </summary>
        public string ListViews(string name, string stream, string tool, string filter, string sortCriteria, bool ascending)
        {
            lock (sync)
            {
                var views = Views(name, stream, tool)
                    .Where(v => ((XmlElement)v.ParentNode).GetAttribute("name").Contains(filter ?? ""))
                    .OrderBy(v => sortCriteria == "labeled" ? (v.HasChildNodes ? 0 : 1) : 0)
                    .ThenBy(v => ((XmlElement)v.ParentNode).GetAttribute("name"), StringComparer.Ordinal)
                    .ThenBy(v => int.Parse(v.GetAttribute("index"), CultureInfo.InvariantCulture))
                    .Select(v => $"<view sample=\"{Escape(((XmlElement)v.ParentNode).GetAttribute("name"))}\" index=\"{v.GetAttribute("index")}\"/>");
                return "<views>" + string.Concat(ascending ? views : views.Reverse()) + "</views>";
            }
        }

        /// <summary>
        /// The encoded image of a sample, as it was added.
        /// </summary>
        public byte[] SampleImage(string name, string stream, string sample)
        {
            lock (sync)
            {
                return Convert.FromBase64String(GetSample(name, stream, sample)["image"]?.InnerText ?? throw new InvalidOperationException($"The sample '{sample}' has no image."));
            }
        }

        /// <summary>
        /// &lt;marking width height&gt; with the tool's views of a sample and their labels.
        /// </summary>
        public string Marking(string name, string stream, string tool, string sample)
        {
            lock (sync)
            {
                var element = GetSample(name, stream, sample);
                var views = element.SelectNodes("view").Cast<XmlElement>().Where(v => v.GetAttribute("tool") == tool);
                return $"<marking width=\"{element.GetAttribute("width")}\" height=\"{element.GetAttribute("height")}\">" + string.Concat(views.Select(v => v.OuterXml)) + "</marking>";
            }
        }

        /// <summary>
        /// What the tool's database holds: &lt;database_summary&gt; with &lt;counts views trained labeled&gt;, then by tool
        /// type the classes (Red), features (Blue) or tags (Green) its labels name, counted; nothing is found
        /// or predicted, since nothing is learned.
        /// </summary>
        public string Summary(string name, string stream, string tool)
        {
            lock (sync)
            {
                var views = Views(name, stream, tool).ToList();
                var type = GetStream(name, stream).SelectNodes("tool").Cast<XmlElement>().First(t => t.GetAttribute("name") == tool).GetAttribute("type");
                var labels = views.SelectMany(v => v.SelectNodes("label").Cast<XmlElement>().Select(l => new { View = v, Label = l })).ToList();
                Func<string, string, string> counts = (element, attribute) => string.Concat(labels
                    .Select(l => l.Label.GetAttribute(attribute)).Where(n => n != "").Distinct().OrderBy(n => n, StringComparer.Ordinal)
                    .Select(n => $"<{element} name=\"{Escape(n)}\" found=\"0\" trained=\"{labels.Count(l => l.Label.GetAttribute(attribute) == n && l.View.GetAttribute("train") == "true")}\" labeled=\"{labels.Count(l => l.Label.GetAttribute(attribute) == n)}\" recall=\"\" precision=\"\" not_classified=\"\" f-score=\"\"/>"));
                var total = $"<total found=\"0\" trained=\"{views.Count(v => v.GetAttribute("train") == "true")}\" labeled=\"{views.Count(v => v.HasChildNodes)}\" recall=\"\" precision=\"\" not_classified=\"\" f-score=\"\"/>";
                string body;
                switch (type)
                {
                    case "Red":
                        body = "<all><views>" + string.Concat(new[] { "good", "bad" }.Select(c => $"<class id=\"{c}\" count=\"{labels.Count(l => l.Label.GetAttribute("class") == c)}\" pred_good=\"0\" pred_inter=\"0\" pred_bad=\"0\"/>")) + "</views></all>";
                        break;
                    case "Blue":
                        body = "<feature_metrics>" + counts("feature", "feature") + total + "</feature_metrics>";
                        break;
                    default:
                        body = "<tags>" + counts("tag", "tag") + total + "</tags>";
                        break;
                }
                return $"<database_summary><counts views=\"{views.Count}\" trained=\"{views.Count(v => v.GetAttribute("train") == "true")}\" labeled=\"{views.Count(v => v.HasChildNodes)}\"/>{body}</database_summary>";
            }
        }

        /// <summary>
        /// The tool's views; with no tool, the samples of the stream, each as a view of index -1.
        /// </summary>
        private IEnumerable<XmlElement> Views(string name, string stream, string tool)
        {
            if (string.IsNullOrEmpty(tool))
            {
                return GetStream(name, stream).SelectNodes("sample").Cast<XmlElement>().Select(s =>
                {
                    var view = s.OwnerDocument.CreateElement("view");
                    view.SetAttribute("index", "-1");
                    return (XmlElement)s.CloneNode(false).AppendChild(view);
                });
            }
            return GetStream(name, stream).SelectNodes("sample/view").Cast<XmlElement>().Where(v => v.GetAttribute("tool") == tool);
        }

        private XmlElement GetSample(string name, string stream, string sample)
        {
            return GetStream(name, stream).SelectNodes("sample").Cast<XmlElement>().FirstOrDefault(s => s.GetAttribute("name") == sample)
                ?? throw new ArgumentException($"Unknown sample '{sample}'.");
        }

        private XmlElement GetStream(string name, string stream)
        {
            return GetOpen(name).SelectNodes("stream").Cast<XmlElement>().FirstOrDefault(s => s.GetAttribute("name") == stream)
                ?? throw new ArgumentException($"Unknown stream '{stream}'.");
        }

        private XmlElement GetOpen(string name)
        {
            var entry = Get(name);
            if (!entry.Open)
            {
                throw new InvalidOperationException($"The workspace '{name}' is not open.");
            }
            return entry.Document.DocumentElement;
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
            if (!autoSave)
            {
                entry.Modified = false;
                File.Delete(FileName(name) + ".autosave");
            }
            Library.Log(Library.Debug, $"workspace '{name}' {(autoSave ? "auto-saved" : "saved")}");
        }

        private string FileName(string name) => Path.Combine(Directory, name + Extension);

        private static XmlDocument Load(string file)
        {
            var document = new XmlDocument();
            document.Load(file);
            return document;
        }

        private static void RemoveAll(XmlNode node, string xpath)
        {
            foreach (var child in node.SelectNodes(xpath).Cast<XmlNode>().ToList())
            {
                child.ParentNode.RemoveChild(child);
            }
        }

        private static string Text(bool value) => value ? "true" : "false";

        private static string Escape(string text) => System.Security.SecurityElement.Escape(text);

        private static Stream ToStream(XmlDocument document)
        {
            var stream = new MemoryStream();
            document.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
