using System;
using System.IO;
using System.Xml.Schema;

namespace XmlEditor
{
    /// <summary>
    /// One schema of a schema entry, with its parent and source location.
    /// </summary>
    public class SchemaSource
    {
        /// <summary>
        /// The compiled schema.
        /// </summary>
        public XmlSchema Schema;
        /// <summary>
        /// The schema that includes or imports this one; null for a top-level schema.
        /// </summary>
        public SchemaSource Parent;
        /// <summary>
        /// The document this schema was found for (the file that referred to it), or the file it
        /// was loaded from when the user added it.
        /// </summary>
        public string ReferringDocument;
        /// <summary>
        /// The entry the source belongs to; set when it is added to an entry.
        /// </summary>
        public SchemaEntry Entry;
        /// <summary>
        /// Whether the schema takes part in validation; the check box of its tree node.
        /// </summary>
        public bool IsEnabled;
        /// <summary>
        /// Set while the tree node of the source is being expanded or collapsed.
        /// </summary>
        public bool IsBusy;

        public SchemaSource(XmlSchema schema, SchemaSource parent, string sourceUri)
        {
            Schema = schema;
            Parent = parent;
            ReferringDocument = sourceUri;
            IsEnabled = true;
        }

        /// <summary>
        /// Where the schema was read from, as the schema records it; empty for a schema written
        /// inline in a document.
        /// </summary>
        public string SourceUri
        {
            get
            {
                return (Schema != null && Schema.SourceUri != null) ? Schema.SourceUri : "";
            }
        }

        /// <summary>
        /// The local path of a file source, otherwise the source URI; what the schema is loaded
        /// from again.
        /// </summary>
        public string Location
        {
            get
            {
                Uri address;
                if (Uri.TryCreate(SourceUri, UriKind.Absolute, out address) && address.IsFile)
                {
                    return address.LocalPath;
                }
                return SourceUri;
            }
        }

        /// <summary>
        /// The file name of the source, or its target namespace when it has no location.
        /// </summary>
        public string Name
        {
            get
            {
                string uri = SourceUri;
                if (uri.Length > 0)
                {
                    int slash = Math.Max(uri.LastIndexOf('/'), uri.LastIndexOf('\\'));
                    return uri.Substring(slash + 1);
                }
                return (Schema != null && Schema.TargetNamespace != null) ? Schema.TargetNamespace : "";
            }
        }

        public bool IsTopLevel
        {
            get
            {
                return Parent == null;
            }
        }

        /// <summary>
        /// Read from a local file.
        /// </summary>
        public bool IsFileSource
        {
            get
            {
                Uri address;
                return Uri.TryCreate(SourceUri, UriKind.Absolute, out address) && address.IsFile;
            }
        }

        /// <summary>
        /// Written inline in the document, so it has no location of its own.
        /// </summary>
        public bool IsEmbedded
        {
            get
            {
                return SourceUri.Length == 0;
            }
        }

        /// <summary>
        /// Read from the network (any absolute location that is not a file).
        /// </summary>
        public bool IsRemote
        {
            get
            {
                Uri address;
                return Uri.TryCreate(SourceUri, UriKind.Absolute, out address) && !address.IsFile;
            }
        }

        /// <summary>
        /// Added by the user rather than found in a document.
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return Entry != null && Entry.IsAutoDetected;
            }
        }

        /// <summary>
        /// Whether the source's file has gone from disk.
        /// </summary>
        public bool IsMissing
        {
            get
            {
                return IsFileSource && !File.Exists(Location);
            }
        }

        /// <summary>
        /// The text of the tree node: the name, with the target namespace when there is one.
        /// </summary>
        public string DisplayText
        {
            get
            {
                string text = Name;
                if (Schema != null && !string.IsNullOrEmpty(Schema.TargetNamespace) && Schema.TargetNamespace != text)
                {
                    text += " {" + Schema.TargetNamespace + "}";
                }
                if (!IsEnabled)
                {
                    text += " (disabled)";
                }
                return text;
            }
        }

        /// <summary>
        /// The tool tip of the tree node: the location and the target namespace.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string text = SourceUri.Length > 0 ? SourceUri : "(embedded)";
                if (Schema != null && !string.IsNullOrEmpty(Schema.TargetNamespace))
                {
                    text += Environment.NewLine + Schema.TargetNamespace;
                }
                return text;
            }
        }

        /// <summary>
        /// Whether both stand for the same schema: the same location, or for embedded schemas the
        /// same target namespace.
        /// </summary>
        public bool Matches(SchemaSource other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (SourceUri.Length > 0 || other.SourceUri.Length > 0)
            {
                return string.Equals(SourceUri, other.SourceUri, StringComparison.OrdinalIgnoreCase);
            }
            string ns = (Schema != null && Schema.TargetNamespace != null) ? Schema.TargetNamespace : "";
            string otherNs = (other.Schema != null && other.Schema.TargetNamespace != null) ? other.Schema.TargetNamespace : "";
            return ns == otherNs;
        }
    }
}
