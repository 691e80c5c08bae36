using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// The list of schema entries of the status bar and the validator.
    /// </summary>
    public class SchemaEntryList
    {
        public List<SchemaEntry> Entries = new List<SchemaEntry>();

        public int Count
        {
            get
            {
                return Entries.Count;
            }
        }

        public void Add(SchemaEntry entry)
        {
            Entries.Add(entry);
        }

        /// <summary>
        /// Adds entry, or a copy of it when copy is set, with the given enabled state. With
        /// skipDuplicates an entry holding the same schemas as one already listed is not added.
        /// added tells whether the list grew.
        /// </summary>
        public void Add(SchemaEntry entry, bool copy, bool isEnabled, bool skipDuplicates, out bool added)
        {
            added = false;
            if (entry == null)
            {
                return;
            }
            if (skipDuplicates && IndexOf(entry, true, true) >= 0)
            {
                return;
            }
            if (copy)
            {
                entry = new SchemaEntry(entry, isEnabled, entry.IsAutoDetected);
            }
            else
            {
                entry.IsEnabled = isEnabled;
            }
            Entries.Add(entry);
            added = true;
        }

        /// <summary>
        /// The index of entry. With matchSources an entry holding the same schemas counts as
        /// well; without includeSelf the entry itself is passed over, so only another entry with
        /// its schemas is found. -1 when there is none.
        /// </summary>
        public int IndexOf(SchemaEntry entry, bool includeSelf, bool matchSources)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                if (ReferenceEquals(Entries[i], entry))
                {
                    if (includeSelf)
                    {
                        return i;
                    }
                }
                else if (matchSources && Entries[i].HasSameSources(entry))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The index of the entry that holds source (with matchLocation, a source for the same
        /// schema), or -1.
        /// </summary>
        public int IndexOf(SchemaSource source, bool matchLocation)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                foreach (SchemaSource entrySource in Entries[i].Sources)
                {
                    if (ReferenceEquals(entrySource, source) || (matchLocation && entrySource.Matches(source)))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The source in this list that stands for the same schema as source, or null.
        /// </summary>
        public SchemaSource FindMatch(SchemaSource source)
        {
            int index = IndexOf(source, true);
            if (index < 0)
            {
                return null;
            }
            foreach (SchemaSource entrySource in Entries[index].Sources)
            {
                if (entrySource.Matches(source))
                {
                    return entrySource;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the entry that holds source.
        /// </summary>
        public void RemoveSource(SchemaSource source)
        {
            int index = IndexOf(source, true);
            if (index >= 0)
            {
                Entries.RemoveAt(index);
            }
        }

        /// <summary>
        /// Whether the document of editor is one of the schema files of the list, so that its
        /// validation belongs to the documents validated with these schemas.
        /// </summary>
        public bool Contains(XmlGridEditor editor)
        {
            if (editor == null || string.IsNullOrEmpty(editor.DocumentText))
            {
                return false;
            }
            foreach (SchemaEntry entry in Entries)
            {
                foreach (SchemaSource source in entry.Sources)
                {
                    if (source.IsFileSource && string.Equals(source.Location, editor.DocumentText, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether no entry has a file written since it was loaded; with includeDisabled the
        /// disabled entries are checked too.
        /// </summary>
        public bool IsUpToDate(bool includeDisabled)
        {
            foreach (SchemaEntry entry in Entries)
            {
                if ((includeDisabled || entry.IsEnabled) && entry.IsOutdated())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Drops the entries that hold no schema any more.
        /// </summary>
        public void Refresh()
        {
            for (int i = Entries.Count - 1; i >= 0; i--)
            {
                if (Entries[i].Sources.Count == 0)
                {
                    Entries.RemoveAt(i);
                }
            }
        }
    }
}
