using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace RalleVan.Localization
{
    /// <summary>
    /// Reads a language file of the form
    /// &lt;Dictionary Culture="en-US"&gt;&lt;Value Id="128" Text="Register" Content="Register"/&gt;&lt;/Dictionary&gt;:
    /// one Value element per id, one attribute per target (Text, Content, ...).
    /// </summary>
    public class XmlLanguageDictionary : LanguageDictionary
    {
        readonly string path;
        // Replaced as a whole by Load and Unload, so readers on other threads never see a
        // half-filled table.
        volatile Dictionary<string, Dictionary<string, string>> entries;

        /// <summary>
        /// The file is not touched until Load.
        /// </summary>
        public XmlLanguageDictionary(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads every Value element of the file. A missing or unreadable file leaves the table
        /// empty, so every lookup falls back.
        /// </summary>
        public override void Load()
        {
            Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>();
            // App builds the path with backslashes; other systems need their own separator.
            string file = File.Exists(path) ? path : (path ?? "").Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(file))
            {
                try
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(file);
                    foreach (XmlElement value in document.SelectNodes("/Dictionary/Value"))
                    {
                        string id = value.GetAttribute("Id");
                        if (id == "")
                            continue;
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        foreach (XmlAttribute attribute in value.Attributes)
                        {
                            if (attribute.Name != "Id")
                                attributes[attribute.Name] = attribute.Value;
                        }
                        table[id] = attributes;
                    }
                }
                catch (Exception ex)
                {
                    TraceTool.TTrace.Error.Send(string.Format("Could not read language file {0}: {1}", file, ex.Message));
                }
            }
            entries = table;
        }

        /// <summary>
        /// Frees the entries; lookups fall back until the next Load.
        /// </summary>
        public override void Unload()
        {
            entries = null;
        }

        protected override string GetText(string uid, string attribute)
        {
            Dictionary<string, Dictionary<string, string>> table = entries;
            Dictionary<string, string> attributes;
            string text;
            if (table != null && uid != null && attribute != null
                && table.TryGetValue(uid, out attributes) && attributes.TryGetValue(attribute, out text))
                return text;
            return null;
        }
    }
}
