using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace XmlEditor
{
    /// <summary>
    /// A loaded schema file with its sources.
    /// </summary>
    public class SchemaEntry
    {
        /// <summary>
        /// The schemas of the entry: the top-level ones first, then those they include or import.
        /// </summary>
        public List<SchemaSource> Sources = new List<SchemaSource>();
        /// <summary>
        /// An entry of the user's schema list (the status bar model) rather than one found in a
        /// document: validation adds these to the schema set, reloads them and keeps them in step
        /// with that list.
        /// </summary>
        public bool IsAutoDetected;
        /// <summary>
        /// Set during validation when the entry's schemas must not be added to the schema set.
        /// </summary>
        public bool IsBlocked;
        /// <summary>
        /// Write times of the file sources when they were loaded, by location.
        /// </summary>
        readonly Dictionary<string, DateTime> loadTimes = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Enabled state of an entry without sources.
        /// </summary>
        bool isEnabled = true;

        public SchemaEntry()
        {
        }

        /// <summary>
        /// A copy of source sharing its schemas, with its own enabled and auto-detected state.
        /// </summary>
        public SchemaEntry(SchemaEntry source, bool isEnabled, bool isAutoDetected)
        {
            foreach (SchemaSource schemaSource in source.Sources)
            {
                SchemaSource copy = new SchemaSource(schemaSource.Schema, null, schemaSource.ReferringDocument);
                AddSource(copy);
            }
            // parents are looked up again among the copies
            for (int i = 0; i < source.Sources.Count; i++)
            {
                int parentIndex = source.Sources.IndexOf(source.Sources[i].Parent);
                if (parentIndex >= 0)
                {
                    Sources[i].Parent = Sources[parentIndex];
                }
            }
            foreach (KeyValuePair<string, DateTime> time in source.loadTimes)
            {
                loadTimes[time.Key] = time.Value;
            }
            IsAutoDetected = isAutoDetected;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Whether the entry takes part in validation: the state of its first source. Setting it
        /// enables or disables every source.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return Sources.Count > 0 ? Sources[0].IsEnabled : isEnabled;
            }
            set
            {
                isEnabled = value;
                foreach (SchemaSource source in Sources)
                {
                    source.IsEnabled = value;
                }
            }
        }

        public void AddSource(SchemaSource source)
        {
            source.Entry = this;
            Sources.Add(source);
            if (source.IsFileSource && File.Exists(source.Location))
            {
                loadTimes[source.Location] = File.GetLastWriteTimeUtc(source.Location);
            }
        }

        /// <summary>
        /// Whether the entry can be read again from a file.
        /// </summary>
        public bool IsReloadable
        {
            get
            {
                return Sources.Count > 0 && Sources[0].IsFileSource && File.Exists(Sources[0].Location);
            }
        }

        /// <summary>
        /// Whether the entry holds a single top-level schema, so it can be swapped for another
        /// without losing schemas.
        /// </summary>
        public bool IsReplaceable
        {
            get
            {
                int topLevel = 0;
                foreach (SchemaSource source in Sources)
                {
                    if (source.IsTopLevel)
                    {
                        topLevel++;
                    }
                }
                return topLevel <= 1;
            }
        }

        /// <summary>
        /// Whether every file the entry was read from has gone.
        /// </summary>
        public bool IsObsolete
        {
            get
            {
                if (loadTimes.Count == 0)
                {
                    return false;
                }
                foreach (string location in loadTimes.Keys)
                {
                    if (File.Exists(location))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Whether a file of the entry was written since it was loaded.
        /// </summary>
        public bool IsOutdated()
        {
            foreach (KeyValuePair<string, DateTime> time in loadTimes)
            {
                if (File.Exists(time.Key) && File.GetLastWriteTimeUtc(time.Key) != time.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a source of the entry was found for the given document.
        /// </summary>
        public bool RefersTo(string documentPath)
        {
            foreach (SchemaSource source in Sources)
            {
                if (!string.IsNullOrEmpty(source.ReferringDocument) && string.Equals(source.ReferringDocument, documentPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether both entries hold the same schemas in the same enabled state, so a document's
        /// copy of a list entry the user enabled or disabled no longer counts as that entry.
        /// </summary>
        public bool HasSameSources(SchemaEntry other)
        {
            if (other == null || other.Sources.Count != Sources.Count || other.IsEnabled != IsEnabled)
            {
                return false;
            }
            for (int i = 0; i < Sources.Count; i++)
            {
                if (!Sources[i].Matches(other.Sources[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the schema file at path with the schemas it includes or imports. Returns null
        /// and the reason in error when it cannot be read or compiled.
        /// </summary>
        public static SchemaEntry Load(string path, out Exception error)
        {
            error = null;
            try
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                XmlSchema schema;
                using (XmlReader reader = XmlReader.Create(path, UiHelper.CreateReaderSettings()))
                {
                    schema = XmlSchema.Read(reader, null);
                }
                schemaSet.Add(schema);
                schemaSet.Compile();
                SchemaEntry entry = new SchemaEntry();
                SchemaSource top = new SchemaSource(schema, null, path);
                entry.AddSource(top);
                entry.AddExternals(top, path);
                return entry;
            }
            catch (Exception e)
            {
                error = e;
                return null;
            }
        }

        /// <summary>
        /// Adds the schemas that parent includes, imports or redefines, each once.
        /// </summary>
        void AddExternals(SchemaSource parent, string path)
        {
            foreach (XmlSchemaObject item in parent.Schema.Includes)
            {
                XmlSchemaExternal external = item as XmlSchemaExternal;
                if (external == null || external.Schema == null)
                {
                    continue;
                }
                SchemaSource child = new SchemaSource(external.Schema, parent, path);
                bool known = false;
                foreach (SchemaSource source in Sources)
                {
                    if (source.Matches(child))
                    {
                        known = true;
                        break;
                    }
                }
                if (!known)
                {
                    AddSource(child);
                    AddExternals(child, path);
                }
            }
        }
    }
}
