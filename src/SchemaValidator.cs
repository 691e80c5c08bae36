/*
 * Validates the editor's XML text against the schemas it references or that SchemaEntries lists,
 * stores each error and warning as a row in parallel lists, and maps each row to a tree node so
 * the grid can mark and list it. ValidateSchema drives a run: it reads the text, reconciles schema
 * entries with the status bar model, and reads the text through a validating XmlReader whose
 * events pass through OnValidationEvent, GetErrorMessage and AddResult; it then calls
 * ResolveResultNodes and ComputeNodeClosure. The same text and schema entries feed
 * CollectCompletions, which walks an XmlSchemaValidator down a path to list expected elements,
 * attributes and values. Public row numbers are translated through the optional filter that
 * ApplyTextFilter builds. Shared lists are guarded by a ReferenceTracker that locks each
 * collection object separately.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Windows.Forms;

namespace XmlEditor
{
    public class SchemaValidator
    {
        /// <summary>
        /// Name and depth of each element start seen during the validating read, kept as two
        /// parallel lists in document order. BuildPath walks them backwards to turn the reader's
        /// current depth into an XPath. Both lists are cleared when the read ends or is cancelled.
        /// </summary>
        private List<string> elementNames;
        private List<int> elementDepths;

        /// <summary>
        /// Tree node of each result row, stored at the same index as the other result lists by
        /// ResolveResultNodes; null for rows that have no node.
        /// </summary>
        private List<XmlTreeNode> errorNodes;

        /// <summary>
        /// Distinct non-null nodes that carry at least one result row; ResolveResultNodes replaces
        /// the set and AttachDocument adds to it.
        /// </summary>
        public HashSet<XmlTreeNode> ActiveNodes;
        /// <summary>
        /// Result nodes that are in a group, plus the ancestors of all result nodes, as built by
        /// ComputeNodeClosure.
        /// </summary>
        public HashSet<XmlTreeNode> NodeClosure;

        internal SchemaEntryList SchemaEntries;

        /// <summary>
        /// Six parallel lists with one entry per result row: XPath, line, position, message, source
        /// and flag byte. Line and position are stored 0-based because GetErrorMessage decrements
        /// them. AddResult appends to all six together, so a row index is valid in each list, and
        /// errorSources.Count is the row count.
        /// </summary>
        private List<string> errorPaths;
        private List<int> errorLines;
        private List<int> errorPositions;
        private List<string> errorMessages;
        private List<string> errorSources;
        private List<byte> errorFlags;
        /// <summary>
        /// Indexes of the rows that pass the text filter, in row order; null means no filter and
        /// every row is shown. Row numbers passed to the public getters are mapped through this
        /// list whenever it is set.
        /// </summary>
        private List<int> filteredRows;
        /// <summary>
        /// Names of nodes whose validation events were recorded before their XPath is known:
        /// attribute names carry a leading '@', and events without a reader add an empty string.
        /// The read loop fills in the paths of the matching last rows at the next element start or
        /// end, then clears the list.
        /// </summary>
        private List<string> pendingNames;

        /// <summary>
        /// Text of the last validation run; CollectCompletions returns null while it is empty, and
        /// ResolveResultNodes and GetErrorPath locate results in it.
        /// </summary>
        private string sourceText;
        /// <summary>
        /// Prefix of the document up to the '&gt;' after the last schemaLocation or
        /// noNamespaceSchemaLocation, with its length kept separately (-1 when none was found).
        /// Comparing a new prefix with this one tells ValidateSchema whether the schema references
        /// changed.
        /// </summary>
        private string schemaHeader;
        /// <summary>
        /// When set, the next ValidateSchema call does not reload schemas; it is cleared after a
        /// read pass that ends without an uncaught exception.
        /// </summary>
        private bool skipSchemaReload;
        internal bool SkipSchemaReload
        {
            get { return skipSchemaReload; }
            set { skipSchemaReload = value; }
        }

        /// <summary>
        /// Set by OnCompletionValidation on any validation event while CollectCompletions builds
        /// its schema set or walks the path; when set, the walk returns null.
        /// </summary>
        private bool completionFailed;
        private bool hasErrors;
        public bool HasErrors { get { return hasErrors; } set { hasErrors = value; } }

        private bool hasWarnings;
        public bool HasWarnings { get { return hasWarnings; } set { hasWarnings = value; } }

        /// <summary>
        /// Checked between the steps of ValidateSchema and once per node of the validating read.
        /// When set, the run returns early and restores the current directory if it has already
        /// been changed.
        /// </summary>
        private bool cancelRequested;
        public bool CancelRequested { get { return cancelRequested; } set { cancelRequested = value; } }

        private int schemaHeaderLength;

        /// <summary>
        /// Counts all result rows, including warnings and the overflow notice row, not only errors.
        /// </summary>
        public int ErrorCount
        {
            get { return errorSources.Count; }
        }

        internal XmlGridEditor Document;

        /// <summary>
        /// Hands out a lock id for each collection object; every EnterRead or EnterWrite is paired
        /// with ExitRead or ExitWrite on the returned id.
        /// </summary>
        private ReferenceTracker tracker;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="document">Document that is validated</param>
        public SchemaValidator(XmlGridEditor document)
        {
            // Starts with empty result lists, no known schema header (length -1), no filter and
            // empty source text, so CollectCompletions returns null until a validation has run.
            Document = document;
            elementNames = new List<string>();
            elementDepths = new List<int>();
            errorNodes = new List<XmlTreeNode>();
            errorPaths = new List<string>();
            errorLines = new List<int>();
            errorPositions = new List<int>();
            errorMessages = new List<string>();
            errorSources = new List<string>();
            errorFlags = new List<byte>();
            schemaHeaderLength = -1;
            schemaHeader = null;
            SchemaEntries = new SchemaEntryList();
            pendingNames = new List<string>();
            ActiveNodes = new HashSet<XmlTreeNode>();
            NodeClosure = new HashSet<XmlTreeNode>();
            filteredRows = null; // all errors are shown
            tracker = new ReferenceTracker();
            sourceText = "";
            SkipSchemaReload = false;
        }
        /// <summary>
        /// Destructor of the class.
        /// </summary>
        ~SchemaValidator()
        {
            // Runs when the object is finalized: empties the result lists and drops the references
            // to the schema entries, the tracker and the document.
            ClearResults();
            SchemaEntries = null;
            tracker = null;
            Document = null;
        }
        /// <summary>
        /// Clear results.
        /// </summary>
        private void ClearResults()
        {
            // Empties every per-run list and drops the filter. ValidateSchema calls it after the
            // schema header check, so row numbers and filter indexes never point past the rows of
            // the current run.
            elementNames.Clear();
            elementDepths.Clear();
            errorNodes.Clear();
            errorPaths.Clear();
            errorLines.Clear();
            errorPositions.Clear();
            errorMessages.Clear();
            errorSources.Clear();
            errorFlags.Clear();
            pendingNames.Clear();
            ActiveNodes.Clear();
            NodeClosure.Clear();
            if (filteredRows != null)
            {
                filteredRows.Clear();
            }
            filteredRows = null;
        }

        /// <summary>
        /// The xml document must conform to the schemas that are specified by xsi:schemaLocation or xsi:noNamespaceSchemaLocation attribute in the document.
        /// </summary>
        /// <param name="useBuffer">if true, then the text is read from the editor buffer.</param>
        /// <param name="reloadSchemas">whether we need to re-collect which schemas are blocked.</param>
        /// <param name="reportWarnings">whether validation warnings are reported.</param>
        public void ValidateSchema(bool useBuffer, bool reloadSchemas, bool reportWarnings)
        {
            // Both flags are reset before any early return, so a cancelled or skipped run reports
            // neither errors nor warnings.
            MainForm form = Document.HostForm;
            HasWarnings = false;
            HasErrors = false;
            // Validation is skipped when IsJsonMode is set. HasErrors and HasWarnings were
            // already reset, so they read false.
            if (Document.IsJsonMode) return;
            // SkipSchemaReload overrides the caller's request. A reload is also dropped when there
            // are no entries, or when SchemaEntries.IsUpToDate(false) reports that they are
            // current.
            if (SkipSchemaReload)
                reloadSchemas = false;

            if (reloadSchemas)
            {
                if (SchemaEntries.Count == 0)
                    reloadSchemas = false;
                else
                {
                    if (SchemaEntries.IsUpToDate(false))
                        reloadSchemas = false;
                }
            }

            // The text is read under a render cache read lock, either serialized from the document
            // through SaveStripped or copied from the editor buffer. The lock is released before
            // every return, including the one on cancellation.
            int lockId;
            if (!useBuffer)
            {
                lockId = form.RenderCache.EnterRead(Document);
                if (CancelRequested)
                {
                    form.RenderCache.ExitRead(lockId);
                    return;
                }
                sourceText = "";
                if (!Document.IsJsonMode)
                {
                    Document.SaveStripped(out Exception saveError, ref sourceText, false);
                }
                form.RenderCache.ExitRead(lockId);
            }
            else
            {
                lockId = form.RenderCache.EnterRead(Document.Buffer);
                if (CancelRequested)
                {
                    form.RenderCache.ExitRead(lockId);
                    return;
                }
                Document.Buffer.ReadAllText(ref sourceText);
                form.RenderCache.ExitRead(lockId);
            }
            if (CancelRequested)
                return;

            bool headerChanged = false;

            int locationEnd;
            int noNamespaceEnd;
            int headerEnd;

            // The header is searched only when reloading or when no header is known, and only in
            // texts of at most 30,000,000 characters. For example, if the last 'schemaLocation' is
            // followed by a '>' at offset 120, headerEnd is 120 and the first 120 characters
            // become the header; a different length or different text marks the header as changed.
            if ((reloadSchemas || schemaHeader == null) && sourceText.Length <= 30000000) // larger text => skip search
            {
                locationEnd = sourceText.LastIndexOf("schemaLocation", StringComparison.Ordinal);
                if (locationEnd >= 0)
                {
                    locationEnd = sourceText.IndexOf('>', locationEnd);
                }
                if (CancelRequested) return;
                noNamespaceEnd = sourceText.LastIndexOf("noNamespaceSchemaLocation", StringComparison.Ordinal);
                if (noNamespaceEnd >= 0)
                {
                    noNamespaceEnd = sourceText.IndexOf('>', noNamespaceEnd);
                }
                // Math.Max takes whichever of the two attributes closes later; -1 from both means
                // the text declares no schema location.
                headerEnd = Math.Max(locationEnd, noNamespaceEnd);
                if (headerEnd != schemaHeaderLength)
                {
                    headerChanged = true;
                }
                else
                {
                    // Equal lengths still need a text comparison, because the references can
                    // change without moving the closing '>'.
                    if (headerEnd >= 0 && schemaHeader != sourceText.Substring(0, headerEnd))
                        headerChanged = true;
                }

                if (headerChanged)
                {
                    schemaHeaderLength = headerEnd;
                    if (headerEnd >= 0)
                        schemaHeader = sourceText.Substring(0, headerEnd);
                    else
                        schemaHeader = "";
                }
            }
            else
            {
                // In every other case the stored header is reset to none and counted as changed,
                // which also cancels a reload below.
                schemaHeaderLength = -1;
                schemaHeader = "";
                headerChanged = true;
            }

            // A changed header means the references in the text differ. The explicit reload path,
            // which removes ProcessSchemaLocation, is then not taken, so the reader follows the
            // locations named in the text.
            if (headerChanged)
                reloadSchemas = false;

            // Relative schema locations are resolved from the current directory, so it is moved to
            // the document's folder, or to the settings folder when that folder does not exist.
            // Every later return restores previousDirectory.
            string previousDirectory = Directory.GetCurrentDirectory();
            string documentDirectory = Path.GetDirectoryName(Document.DocumentText);
            if (Directory.Exists(documentDirectory))
                Directory.SetCurrentDirectory(documentDirectory);
            else
                Directory.SetCurrentDirectory(Document.Options.SettingsFolder);

            // Old rows are dropped only here, after the text is read, so errors raised while
            // reloading entries below already go into the new result list.
            ClearResults();

            // The entries are copied under a read lock so the loop can load files without holding
            // it; the write lock is taken only to store a reloaded entry at the same index.
            lockId = tracker.EnterRead(SchemaEntries);
            int entryCount;
            List<SchemaEntry> entries = new List<SchemaEntry>(SchemaEntries.Entries);
            entryCount = SchemaEntries.Count;
            tracker.ExitRead(lockId);
            for (int index = 0; index < entryCount; index++)
            {
                SchemaEntry entry = entries[index];
                // Only enabled, auto-detected, reloadable entries whose source is outdated are
                // loaded again, from the location of their first source. The loaded entry replaces
                // the status bar model's entry at the matching index, or is added there if none
                // matches. A load error becomes a row with flags 160, which include the error bit
                // 32.
                if (entry.IsEnabled && entry.IsAutoDetected && entry.IsReloadable && entry.IsOutdated())
                {
                    SchemaEntry reloaded = SchemaEntry.Load(entry.Sources[0].Location, out Exception error);
                    if (reloaded != null)
                    {
                        reloaded.IsAutoDetected = true;
                        lockId = tracker.EnterWrite(SchemaEntries);
                        SchemaEntries.Entries[index] = reloaded;
                        tracker.ExitWrite(lockId);
                        int statusIndex = form.StatusBarModel.IndexOf(entry, true, true);
                        if (statusIndex >= 0)
                        {
                            SchemaEntry statusEntry = new SchemaEntry(reloaded, entry.IsEnabled, true);
                            form.StatusBarModel.Entries[statusIndex] = statusEntry;
                        }
                        else
                        {
                            form.StatusBarModel.Add(reloaded, true, entry.IsEnabled, true, out _);
                        }
                    }

                    if (error != null)
                    {
                        GetErrorMessage(error, 160);
                    }
                }
                if (CancelRequested)
                {
                    Directory.SetCurrentDirectory(previousDirectory);
                    return;
                }
            }
            // Auto-detected entries that the status bar model no longer lists are removed, walking
            // backwards so RemoveAt does not shift indexes still to be visited. Then every status
            // bar entry is added with its enabled state.
            lockId = tracker.EnterRead(SchemaEntries);
            entryCount = SchemaEntries.Count;
            for (int index = entryCount - 1; index >= 0; index--)
            {
                SchemaEntry entry = SchemaEntries.Entries[index];
                if (entry.IsAutoDetected)
                {
                    if (form.StatusBarModel.IndexOf(entry, true, true) < 0)
                    {
                        SchemaEntries.Entries.RemoveAt(index);
                    }
                }
            }
            foreach (SchemaEntry statusEntry in form.StatusBarModel.Entries)
            {
                SchemaEntries.Add(statusEntry, true, statusEntry.IsEnabled, true, out _);
            }
            tracker.ExitRead(lockId);

            {
                // The validating reader processes inline schemas, schema location hints and
                // identity constraints, and allows xml: attributes. Events from both the reader
                // and its schema set go to OnValidationEvent.
                XmlReaderSettings settings = UiHelper.CreateReaderSettings();
                settings.ValidationEventHandler += OnValidationEvent;
                settings.Schemas.ValidationEventHandler += OnValidationEvent;
                settings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema |
                                           XmlSchemaValidationFlags.ProcessSchemaLocation |
                                           XmlSchemaValidationFlags.ProcessIdentityConstraints |
                                           XmlSchemaValidationFlags.AllowXmlAttributes;

                lockId = tracker.EnterRead(SchemaEntries);
                // Enabled auto-detected entries add their schemas unless
                // SchemaEntries.IndexOf(entry, false, true) finds them, in which case they are
                // marked blocked. Disabled auto-detected entries are always marked blocked. The
                // blocked mark is read again after the pass, when the schemas the reader found are
                // merged.
                foreach (SchemaEntry entry in SchemaEntries.Entries)
                {
                    entry.IsBlocked = false; // not blocked by default

                    if (entry.IsEnabled && entry.IsAutoDetected)
                    {
                        if (SchemaEntries.IndexOf(entry, false, true) < 0)
                        {
                            foreach (SchemaSource source in entry.Sources)
                            {
                                settings.Schemas.Add(source.Schema);
                            }
                        }
                        else
                        {
                            entry.IsBlocked = true;
                        }
                    }
                    if (!entry.IsEnabled && entry.IsAutoDetected)
                    {
                        entry.IsBlocked = true;
                    }
                }
                tracker.ExitRead(lockId);

                // On an explicit reload, obsolete entries and entries that refer to the document
                // itself are removed, and every enabled custom source is added.
                // ProcessSchemaLocation is then cleared, so the location hints in the text are not
                // followed.
                if (reloadSchemas)
                {
                    lockId = tracker.EnterRead(SchemaEntries);
                    entryCount = SchemaEntries.Entries.Count;
                    for (int index = entryCount - 1; index >= 0; index--)
                        if (SchemaEntries.Entries[index].IsObsolete || SchemaEntries.Entries[index].RefersTo(Document.DocumentText))
                            SchemaEntries.Entries.RemoveAt(index);

                    foreach (SchemaEntry entry in SchemaEntries.Entries)
                    {
                        foreach (SchemaSource source in entry.Sources)
                        {
                            if (source.IsEnabled && source.IsCustom)
                            {
                                settings.Schemas.Add(source.Schema);
                            }
                        }
                    }
                    tracker.ExitRead(lockId);

                    settings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema |
                                               XmlSchemaValidationFlags.ProcessIdentityConstraints |
                                               XmlSchemaValidationFlags.AllowXmlAttributes;
                }

                if (CancelRequested)
                {
                    Directory.SetCurrentDirectory(previousDirectory);
                    return;
                }

                // Cloned before the warning flag can be set, so the later warning check starts
                // from the same schemas and flags but without ReportValidationWarnings.
                XmlReaderSettings warningSettings = settings.Clone();

                // Warnings become rows only when they were asked for and the document is not in
                // editing mode.
                if (reportWarnings && !Document.IsEditing)
                    settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

                try
                {
                    using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(sourceText), settings))
                    {
                        try
                        {
                            // Each Read can raise validation events for the node the reader is on;
                            // the events land in OnValidationEvent before the checks below run for
                            // that node.
                            while (reader.Read())
                            {
                                // On cancellation the reader is closed, the directory restored and
                                // the element records cleared before returning; rows already
                                // collected stay.
                                if (CancelRequested)
                                {
                                    reader.Close();
                                    Directory.SetCurrentDirectory(previousDirectory);
                                    elementNames.Clear();
                                    elementDepths.Clear();
                                    return;
                                }
                                XmlNodeType nodeType = reader.NodeType;
                                if (nodeType == XmlNodeType.Element)
                                {
                                    // Recorded before pending names are resolved, so the path
                                    // built below ends with this element.
                                    elementNames.Add(reader.Name);
                                    elementDepths.Add(reader.Depth);
                                }

                                // collect the xpath of found errors
                                if (pendingNames.Count > 0)
                                {
                                    // The newest pending name belongs to the newest row, so names
                                    // and rows are walked backwards together. For example, a
                                    // pending '@id' while the reader is on the second item under
                                    // root gives '/root/item[2]/@id', and an element name gives
                                    // '/root/item[2]'.
                                    if (nodeType == XmlNodeType.Element || nodeType == XmlNodeType.EndElement)
                                    {
                                        int lastPending = pendingNames.Count - 1;
                                        int row = errorPaths.Count - 1;
                                        string path = BuildPath(reader.Depth);
                                        int pathLock = tracker.EnterWrite(errorPaths);
                                        for (int i = lastPending; i >= 0; i--)
                                        {
                                            // Only rows whose source is this document get a path
                                            // here; rows from other sources keep an empty path,
                                            // which AttachDocument can fill in later.
                                            if (Document.DocumentText == errorSources[row])
                                            {
                                                string pendingName = pendingNames[i];
                                                if (pendingName.StartsWith("@", StringComparison.Ordinal))
                                                {
                                                    errorPaths[row] = path + "/" + pendingName;
                                                }
                                                else
                                                {
                                                    errorPaths[row] = path;
                                                }
                                            }
                                            row--;
                                        }
                                        tracker.ExitWrite(pathLock);
                                        // The list is cleared only at an element start or end, so
                                        // names from events on other node kinds wait for the next
                                        // element boundary.
                                        pendingNames.Clear();
                                    }
                                }
                            }
                        }
                        catch (Exception readError)
                        {
                            // A read or well-formedness failure ends the pass and becomes an error
                            // row with flags 160.
                            GetErrorMessage(readError, 160);
                        }

                        reader.Close();
                        elementNames.Clear();
                        elementDepths.Clear();

                        try
                        {
                            // After the read, each schema in the reader's set, including those
                            // loaded from location hints, is matched against SchemaEntries.
                            // Unknown schemas and schemas of blocked entries are gathered into one
                            // new entry that is added at the end. An auto-detected, replaceable
                            // entry is swapped for a fresh entry built from the loaded schema, and
                            // its status bar entry is replaced while keeping the old enabled
                            // state.
                            lockId = tracker.EnterWrite(SchemaEntries);
                            SchemaEntries.Refresh();
                            List<SchemaEntry> currentEntries = new List<SchemaEntry>(SchemaEntries.Entries);
                            tracker.ExitWrite(lockId);
                            SchemaEntry foundSchemas = new SchemaEntry();
                            foreach (object item in reader.Settings.Schemas.Schemas())
                            {
                                if (item is XmlSchema schema)
                                {
                                    SchemaSource source = new SchemaSource(schema, null, Document.DocumentText);
                                    lockId = tracker.EnterRead(SchemaEntries);
                                    int found = SchemaEntries.IndexOf(source, true);
                                    tracker.ExitRead(lockId);
                                    if (found < 0)
                                    {
                                        foundSchemas.AddSource(source);
                                    }
                                    else
                                    {
                                        // found is an index into SchemaEntries after Refresh, and
                                        // currentEntries was copied right after that Refresh, so
                                        // the same index names the same entry.
                                        var oldEntry = currentEntries[found];
                                        if (oldEntry.IsBlocked)
                                        {
                                            foundSchemas.AddSource(source);
                                        }
                                        else if (oldEntry.IsAutoDetected && oldEntry.IsReplaceable)
                                        {
                                            SchemaEntry newEntry = new SchemaEntry();
                                            newEntry.AddSource(source);
                                            newEntry.IsAutoDetected = true;
                                            lockId = tracker.EnterWrite(SchemaEntries);
                                            SchemaEntries.Entries[found] = newEntry;
                                            tracker.ExitWrite(lockId);

                                            int statusIndex = form.StatusBarModel.IndexOf(oldEntry, true, true); // get the old entry
                                            if (statusIndex >= 0)
                                            {
                                                int statusLock = form.RenderCache.EnterWrite(form.StatusBarModel);
                                                form.StatusBarModel.Entries[statusIndex] = new SchemaEntry(newEntry,
                                                                                oldEntry.IsEnabled,
                                                                                true);
                                                form.RenderCache.ExitWrite(statusLock);
                                            }
                                        }
                                    }
                                }
                            }
                            lockId = tracker.EnterWrite(SchemaEntries);
                            SchemaEntries.Add(foundSchemas);
                            tracker.ExitWrite(lockId);
                        }
                        catch (Exception schemaError)
                        {
                            GetErrorMessage(schemaError, 160);
                        }
                        reader.Close();
                    }

                    // Reached only when no exception left the reader, so a failed pass keeps the
                    // skip flag for the next call.
                    SkipSchemaReload = false;
                }
                catch (Exception validationError)
                {
                    // A failure while creating or closing the reader becomes an error row with
                    // flags 32.
                    GetErrorMessage(validationError, 32);
                }

                // validation done - resolve the result nodes
                int firstRow = ErrorCount;
                {
                    // In editing mode the text is also loaded as a schema, and errors from that
                    // load are added after firstRow. ResolveResultNodes takes the paths of those
                    // rows from their line and position, but only when the load succeeded, added
                    // rows, and the text did not come from the buffer. Otherwise firstRow becomes
                    // Int32.MaxValue and no row is located that way.
                    bool schemaRead;
                    if (Document.IsEditing)
                    {
                        schemaRead = true;

                        settings.ValidationFlags = XmlSchemaValidationFlags.ProcessIdentityConstraints |
                                                   XmlSchemaValidationFlags.AllowXmlAttributes;
                        XmlSchemaSet localSchemas = new XmlSchemaSet();
                        localSchemas.ValidationEventHandler += OnValidationEvent;
                        try
                        {
                            using (XmlReader localReader = XmlReader.Create(new System.IO.StringReader(sourceText), settings))
                                localSchemas.Add(null, localReader);
                        }
                        catch (Exception localError)
                        {
                            schemaRead = false;
                            GetErrorMessage(localError, 32);
                        }
                        if (!schemaRead || ErrorCount <= firstRow || useBuffer)
                            firstRow = Int32.MaxValue;
                    }

                    // look for warnings
                    if (ErrorCount == 0 && (!reportWarnings))
                    {
                        // When no rows were produced and warnings were not requested, a second
                        // read runs only to learn whether any warning exists. The handlers are
                        // swapped so that this pass sets HasWarnings through OnWarningCheck
                        // instead of adding rows. The loop stops at the first warning, and
                        // exceptions in this pass are ignored.
                        warningSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                        warningSettings.ValidationEventHandler -= OnValidationEvent;
                        warningSettings.Schemas.ValidationEventHandler -= OnValidationEvent;
                        warningSettings.ValidationEventHandler += OnWarningCheck;
                        warningSettings.Schemas.ValidationEventHandler += OnWarningCheck;
                        try
                        {
                            using (XmlReader warningReader = XmlReader.Create(new System.IO.StringReader(sourceText), warningSettings))
                            {
                                try
                                {
                                    while (warningReader.Read())
                                    {
                                        if (HasWarnings)
                                        {
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                                warningReader.Close();
                            }
                        }
                        catch
                        {
                        }
                    }

                    // The directory is restored before nodes are resolved; the node lookup then
                    // runs under a render cache read lock on the document.
                    Directory.SetCurrentDirectory(previousDirectory);

                    int nodeLock = form.RenderCache.EnterRead(Document);
                    ResolveResultNodes(firstRow, useBuffer);
                    form.RenderCache.ExitRead(nodeLock);
                    Document.IsLocked = true;
                }
            }
        }

        private void OnWarningCheck(object sender, ValidationEventArgs args)
        {
            // Only warnings count here. This handler is attached only to the check pass, which
            // runs after the main pass produced no rows.
            if (args.Severity == XmlSeverityType.Warning)
            {
                HasWarnings = true;
            }
        }

        private void OnValidationEvent(object sender, ValidationEventArgs args)
        {
            // HasErrors is set even when the event adds no row, for example past the row cap or on
            // a node that is neither an element nor an attribute.
            if (args.Severity == XmlSeverityType.Error)
            {
                HasErrors = true;
            }
            // Rows are capped at 100. The first event past the cap adds one notice row with flags
            // 0, and because that last row's flags are 0, every later event adds nothing.
            if (ErrorCount >= 100)
            {
                if (errorFlags[ErrorCount - 1] != 0)
                    AddResult("", (byte)0, "There are more than 100 errors or warnings", null, -1, -1);
                return;
            }
            System.Reflection.PropertyInfo property;
            byte flags = 0;
            string[] arguments = null;
            int argumentCount = -1;
            System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Instance |
                                                          System.Reflection.BindingFlags.NonPublic;
            // The exception's non-public GetRes and Args properties are read by reflection when
            // they exist. A missing property leaves resourceName empty (null when there is no
            // exception) and argumentCount -1, so the flag rules below fall through to their
            // defaults.
            XmlSchemaException schemaException = args.Exception;
            string resourceName = null;
            if (schemaException != null)
            {
                property = schemaException.GetType().GetProperty("GetRes", bindingFlags);
                if (property != null)
                {
                    resourceName = property.GetValue(schemaException, null) as string;
                }

                if (resourceName == null)
                {
                    resourceName = "";
                }

                property = schemaException.GetType().GetProperty("Args", bindingFlags);
                if (property != null)
                {
                    arguments = property.GetValue(schemaException, null) as string[];
                    if (arguments != null)
                    {
                        argumentCount = arguments.Length;
                    }
                }
            }
            XmlReader reader = sender as XmlReader;
            if (reader != null)
            {
                flags = 0;
                // Attribute events get bit 2. Several arguments add bit 4, which AdjustResultNode
                // turns into a move to the parent node. A single argument that names another node
                // adds bit 8.
                if (reader.NodeType == XmlNodeType.Attribute)
                {
                    flags = 2;
                    if (argumentCount > 1)
                    {
                        flags |= 4;
                    }
                    else
                    {
                        if (argumentCount > 0 && arguments[0] != reader.Name)
                        {
                            flags |= 8; // not for this node
                        }
                    }
                    pendingNames.Add("@" + reader.Name);
                }
                // Element and end-element events get bit 1, and four or more arguments add bit 4.
                // Two arguments whose second names another node, or the expecting-content
                // resource, add bit 8. With one argument that names another node, or the
                // missing-required-attribute resource, the row becomes an attribute row: XOR
                // clears bit 1 and bits 2 and 8 are set, which gives 10 before severity.
                if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
                {
                    flags = 1;
                    if (argumentCount >= 4)
                    {
                        flags |= 4;
                    }
                    else
                    {
                        if (argumentCount == 2 && arguments[1] != reader.Name ||
                            resourceName == "Sch_InvalidElementContentExpecting")
                        {
                            flags |= 8; // not for this node
                        }
                        if (argumentCount == 1)
                        {
                            if ((!string.IsNullOrEmpty(arguments[0]) && arguments[0] != reader.Name) ||
                                resourceName == "Sch_MissRequiredAttribute")
                            {
                                flags ^= 1;
                                flags |= 2; // this is attribute
                                flags |= 8; // not for this node
                            }
                        }
                    }
                    pendingNames.Add(reader.Name);
                }
            }
            else
            {
                // Events whose sender is not an XmlReader get flag 64 and an empty pending name,
                // so that pending names and rows stay matched by position.
                flags = 64; // some other object
                pendingNames.Add("");
            }

            // Severity adds bit 32 for errors and bit 16 for warnings; for example, an element
            // error to which no argument rule applied ends as 1 | 32 = 33. Flags of 0 mean the
            // reader was on some other node kind, and nothing is recorded.
            if (flags != 0)
            {
                flags |= (byte)((args.Severity == XmlSeverityType.Error) ? 32 : 16);
                GetErrorMessage(args.Exception, flags);

                // AddResult can skip a row as a duplicate, so pending names beyond the number of
                // stored messages are dropped.
                int surplus = pendingNames.Count - errorMessages.Count; // do not keep names that were not added to the results
                if (surplus > 0)
                    pendingNames.RemoveRange(errorMessages.Count, surplus);
            }
        }

        /// <summary>
        /// Get error message from the exception and add it to the results.
        /// </summary>
        /// <param name="exception">exception</param>
        /// <param name="flags">result flags, -1 - do not add to the result list</param>
        /// <returns>Error message</returns>
        private string GetErrorMessage(Exception exception, int flags)
        {
            // Flags of -1 only format the message. Any other value adds a row, and a file URI
            // source is first turned into a local path.
            string source;
            int line, position;
            string message = GetErrorMessage(exception, out source, out line, out position);
            if (flags != -1)
            {
                if (Uri.TryCreate(source, UriKind.Absolute, out Uri uri))
                {
                    if (uri.IsFile)
                        source = UiHelper.GetLocalPath(uri);
                }
                AddResult("", (byte)flags, message, source, line, position);
            }

            return message;
        }

        /// <summary>
        /// Build the error message from the exception.
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="source">Source of the error</param>
        /// <param name="line">Line number</param>
        /// <param name="position">Position no</param>
        /// <returns>Error message</returns>
        private string GetErrorMessage(Exception exception, out string source, out int line, out int position)
        {
            // Inner exception types take precedence: the validation, schema and XML exceptions are
            // looked up on the inner exception first, and on the outer exception only when the
            // inner one is neither a schema nor an XML exception.
            XmlException xmlException = null;
            XmlSchemaException schemaException = null;
            XmlSchemaValidationException validationException = null;

            string message = exception.Message;
            string innerMessage = message;
            if (exception.InnerException != null)
            {
                innerMessage = exception.InnerException.Message;
                validationException = exception.InnerException as XmlSchemaValidationException;
                schemaException = exception.InnerException as XmlSchemaException;
                xmlException = exception.InnerException as XmlException;
            }
            if (validationException == null)
                validationException = exception as XmlSchemaValidationException;

            if (schemaException == null && xmlException == null)
            {
                validationException = exception as XmlSchemaValidationException;
                schemaException = exception as XmlSchemaException;
                xmlException = exception as XmlException;
            }

            // The inner message is appended in parentheses unless the outer message already
            // contains it. Without an inner exception, innerMessage equals message and nothing is
            // appended.
            if (!string.IsNullOrEmpty(innerMessage) && !message.Contains(innerMessage))
                message += " (" + innerMessage + ")";

            string sourceUri = null;
            source = null;
            line = -1;
            position = -1;
            // The location comes from the first of the validation, XML or schema exception that
            // was found; when none was found, line and position stay -1.
            if (validationException != null)
            {
                source = validationException.Source;
                sourceUri = validationException.SourceUri;
                line = validationException.LineNumber;
                position = validationException.LinePosition;
            }
            else if (xmlException != null)
            {
                source = xmlException.Source;
                sourceUri = xmlException.SourceUri;
                line = xmlException.LineNumber;
                position = xmlException.LinePosition;
            }
            else if (schemaException != null)
            {
                source = schemaException.Source;
                sourceUri = schemaException.SourceUri;
                line = schemaException.LineNumber;
                position = schemaException.LinePosition;
            }
            // Without a source URI, the source falls back from the exception's Source to the
            // document text and then to the table name, keeping the first value that parses as an
            // absolute URI. A non-file URI that UiHelper.IsReachable rejects is dropped, so the
            // message gets no location suffix.
            if (string.IsNullOrEmpty(sourceUri))
            {
                if (string.IsNullOrEmpty(source))
                {
                    source = Document.DocumentText;
                }

                if (!string.IsNullOrEmpty(source))
                {
                    if (!Uri.TryCreate(source, UriKind.Absolute, out Uri uri))
                    {
                        source = Document.DocumentText;
                        if (!Uri.TryCreate(source, UriKind.Absolute, out uri))
                        {
                            source = Document.TableName;
                            if (!Uri.TryCreate(source, UriKind.Absolute, out uri))
                            {
                                source = null;
                                uri = null;
                            }
                        }
                    }
                    if (uri != null && !uri.IsFile && !UiHelper.IsReachable(source))
                    {
                        source = null;
                    }
                }
            }
            else
            {
                source = sourceUri;
            }

            if (!string.IsNullOrEmpty(source))
            {
                message += " ['" + source + "', Line: " + (line).ToString() + ", Position: " + (position).ToString() + "]";
            }
            // The decrement makes stored lines and positions 0-based; callers add 1 again before
            // calling ComputePath.
            line--;
            position--;
            return message;
        }

        /// <summary>
        /// Add errors and warnings to the results.
        /// </summary>
        /// <param name="path">XPath of the node.</param>
        /// <param name="flags">Flags that are used in showing:
        /// 1 - element, 2 - attribute, 4 - several arguments, 8 - not for this node,
        /// 16 - warning, 32 - error, 64 - other source</param>
        /// <param name="message">Error message.</param>
        /// <param name="source">Source of error (URI).</param>
        /// <param name="line">Line number.</param>
        /// <param name="position">Position.</param>
        private void AddResult(string path, byte flags, string message, string source, int line, int position)
        {
            // Only the last row is checked for duplicates. A message equal to the last one, or
            // equal to it once the 'W: ' prefix of a stored warning is taken into account, with
            // the same source, line and position, is not added again. Identical events that are
            // not consecutive still produce separate rows.
            if (errorPaths.Count > 0)
            {
                // do not add the same error twice
                int last = errorPaths.Count - 1;
                var sameMessage = false;
                if (errorMessages[last].Contains(message))
                {
                    if (errorMessages[last] == message)
                    {
                        sameMessage = true;
                    }
                    else
                    {
                        if (errorMessages[last] == "W: " + message)
                        {
                            sameMessage = true;
                        }
                    }
                }
                if (sameMessage && errorSources[last] == source && errorLines[last] == line && errorPositions[last] == position)
                {
                    return;
                }
            }

            // All six list locks are taken in one fixed order and released in reverse. The six
            // lists grow together, so every row index stays valid in each of them.
            int pathLock = tracker.EnterWrite(errorPaths);
            int flagLock = tracker.EnterWrite(errorFlags);
            int messageLock = tracker.EnterWrite(errorMessages);
            int sourceLock = tracker.EnterWrite(errorSources);
            int lineLock = tracker.EnterWrite(errorLines);
            int positionLock = tracker.EnterWrite(errorPositions);

            errorPaths.Add(path);
            errorFlags.Add(flags);
            // Warning rows (bit 16) are stored with a 'W: ' prefix, which the duplicate check
            // above also accounts for.
            if ((flags & 16) == 16)
                message = "W: " + message;
            errorMessages.Add(message);
            errorSources.Add(source);
            errorLines.Add(line);
            errorPositions.Add(position);
            tracker.ExitWrite(positionLock);
            tracker.ExitWrite(lineLock);
            tracker.ExitWrite(sourceLock);
            tracker.ExitWrite(messageLock);
            tracker.ExitWrite(flagLock);
            tracker.ExitWrite(pathLock);
        }

        /// <summary>
        /// Build the path of the current element.
        /// </summary>
        /// <param name="depth">Current depth of the row</param>
        /// <returns>path of the element</returns>
        private string BuildPath(int depth)
        {
            // Returns an empty path when no element was recorded or none at the given depth.
            // Otherwise the walk starts from the last element recorded at that depth, the reader's
            // current element, and goes backwards. An earlier element at the same depth with the
            // same name is a preceding sibling and raises the index, and deeper elements are
            // skipped. The first shallower element is the parent: the current step is prepended
            // and the walk moves up.
            string path = "";
            int count = elementNames.Count;
            if (count > 0)
            {
                int start = elementDepths.LastIndexOf(depth);
                if (start >= 0)
                {
                    int previousDepth = 1;
                    string name = elementNames[start];
                    int currentDepth = elementDepths[start];
                    int sameNameCount = 1;
                    // Example: recorded elements root(0), a(1), b(1), a(1) with depth 1 start at
                    // the last a. The earlier a raises the count to 2, b is skipped as a different
                    // name, root closes the step as '/a[2]', and the final step gives
                    // '/root/a[2]'.
                    for (int index = start - 1; index >= 0; index--)
                    {
                        int indexDepth = elementDepths[index];
                        if (indexDepth <= currentDepth)
                        {
                            if (indexDepth == currentDepth)
                            {
                                if (name == elementNames[index])
                                {
                                    sameNameCount++;
                                }
                            }
                            else
                            {
                                // add the found element
                                if (sameNameCount > 1)
                                {
                                    path = "/" + name + "[" + sameNameCount.ToString() + "]" + path;
                                }
                                else
                                {
                                    path = "/" + name + path;
                                }

                                previousDepth = currentDepth;
                                currentDepth = indexDepth;
                                name = elementNames[index];
                                sameNameCount = 1;
                            }
                        }
                    }

                    // and the first element
                    if (previousDepth > 0)
                    {
                        // The last collected element is the one closest to the root; it is
                        // prepended the same way, with an index only when it has same-named
                        // siblings.
                        if (sameNameCount > 1)
                        {
                            path = "/" + name + "[" + sameNameCount.ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + name + path;
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Collect the elements, attributes or values that the schemas expect at the given path.
        /// </summary>
        /// <param name="path">Names and namespaces from the node up to the root</param>
        /// <param name="node">XML node used for prefixes</param>
        /// <param name="required">Collection where the required items are added, or null</param>
        /// <returns>Expected items, or null</returns>
        public ParticleInfo CollectCompletions(StringLists path, XmlNode node, ref ParticleInfo required)
        {
            // path.Names runs from the node at index 0 up to the root at the last index, and
            // path.Notes holds each entry's namespace. An empty first name asks for the values of
            // the target named by the second entry; otherwise the names or attributes expected at
            // the node are listed. Returns null when nothing has been validated yet, when path is
            // null, or when any validation event fires while the schema set is built or the path
            // is walked.
            ParticleInfo result = new ParticleInfo();

            string targetName = "";
            bool isAttribute = false;
            bool findTarget = false;
            completionFailed = false;

            int stopIndex = 0;

            if (sourceText.Length == 0 || path == null)
            {
                return null;
            }

            // With an empty first name, the second entry is the target, and a leading '@' marks it
            // as an attribute. stopIndex 1 keeps the walk from validating the target itself.
            string firstName = path.Names[0];
            if (firstName.Length == 0)
            {
                findTarget = true;
                firstName = path.Names[1];
                if (firstName.Length > 0)
                {
                    stopIndex = 1;
                    isAttribute = firstName[0] == '@';
                    if (isAttribute)
                    {
                        targetName = firstName.Substring(1);
                    }
                    else
                    {
                        targetName = firstName;
                    }
                }
            }
            else
            {
                isAttribute = firstName[0] == '@';
            }
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.CheckCharacters = false;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(sourceText), readerSettings))
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.ValidationEventHandler += OnCompletionValidation;
                int lockId = tracker.EnterRead(SchemaEntries);
                foreach (SchemaEntry entry in SchemaEntries.Entries)
                {
                    foreach (SchemaSource source in entry.Sources)
                    {
                        if (source.IsEnabled)
                        {
                            schemaSet.Add(source.Schema);
                            if (completionFailed)
                            {
                                break;
                            }
                        }
                    }
                    if (completionFailed)
                    {
                        break;
                    }
                }
                tracker.ExitRead(lockId);
                if (completionFailed)
                {
                    return null;
                }

                // The reader is never read; it only supplies the name table that the namespace
                // manager and the XmlSchemaValidator share.
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(reader.NameTable);
                var validator = new XmlSchemaValidator(reader.NameTable, schemaSet, namespaceManager, XmlSchemaValidationFlags.None);
                if (completionFailed)
                {
                    return null;
                }
                validator.ValidationEventHandler += OnCompletionValidation;
                validator.Initialize();

                XmlSchemaInfo schemaInfo = new XmlSchemaInfo();

                // Example: Names ['', '@size', 'item', '', 'root'] with stopIndex 1 validates
                // root, meets the empty entry and ends root's attributes, validates item, then
                // stops at '@size' while item's attributes are still open; the expected attribute
                // size then supplies its values.
                int lastIndex = path.Names.Count - 1;
                string name = path.Names[lastIndex];
                // The walk goes from the root toward the node. After each ValidateElement, an
                // empty next name ends that element's attribute phase, so the following names are
                // validated as its content, and completionFailed is reset to ignore events from
                // that step. A non-empty name closes the element with SkipToEndElement, so the
                // next name is validated as the element after it. An attribute name stops the walk
                // while the element's attributes are still open.
                for (int index = lastIndex; index > stopIndex; index--)
                {
                    validator.ValidateElement(name, path.Notes[index], schemaInfo);

                    if (completionFailed)
                    {
                        return null;
                    }

                    name = path.Names[index - 1];
                    if (name.Length == 0)
                    {
                        validator.GetUnspecifiedDefaultAttributes(new ArrayList());
                        validator.ValidateEndOfAttributes(null);
                        completionFailed = false;
                        index--;
                        if (index > 0)
                            name = path.Names[index - 1];
                    }
                    else
                    {
                        if (isAttribute && name[0] == '@')
                        {
                            break;
                        }
                        else
                        {
                            validator.SkipToEndElement(null);
                        }
                    }
                    if (completionFailed)
                    {
                        return null;
                    }
                }

                if (findTarget)
                {
                    // For a target attribute, the values of the first expected attribute with that
                    // name are added. For a target element, the first matching expected element is
                    // used, and a wildcard adds matches among the global elements of schemas whose
                    // target namespace equals the wildcard's Namespace text.
                    if (isAttribute)
                    {
                        XmlSchemaAttribute[] attributes = validator.GetExpectedAttributes();
                        for (int i = 0; i < attributes.Length; i++)
                        {
                            if (attributes[i].Name == targetName)
                            {
                                AddValues(attributes[i], ref result);
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlSchemaParticle particle in validator.GetExpectedParticles())
                        {
                            if (particle is XmlSchemaElement)
                            {
                                if (!(((XmlSchemaElement)particle).Name == targetName))
                                {
                                    continue;
                                }
                                AddValues(particle, ref result);
                                break;
                            }
                            else if (particle is XmlSchemaAny)
                            {
                                XmlSchemaAny any = (XmlSchemaAny)particle;
                                foreach (XmlSchema schema in schemaSet.Schemas())
                                {
                                    if (schema.TargetNamespace == any.Namespace)
                                    {
                                        foreach (XmlSchemaElement element in schema.Elements.Values)
                                        {
                                            if (element.Name == targetName)
                                            {
                                                AddValues(element, ref result);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the expected names are listed. When required is given, expected
                    // attributes are gathered even for an element request, and entries whose
                    // MinOccurs is not -1 are copied into required. For an attribute request the
                    // attribute list itself is the result, and a copy of it feeds required.
                    bool collectRequired = !(required == null);
                    if (isAttribute || collectRequired)
                    {
                        ParticleInfo attributeResult = new ParticleInfo();
                        XmlSchemaAttribute[] expectedAttributes;
                        expectedAttributes = validator.GetExpectedAttributes();
                        AddAttributes(expectedAttributes, node, schemaSet, isAttribute ? result : attributeResult);
                        if (collectRequired)
                        {
                            if (isAttribute)
                            {
                                attributeResult = new ParticleInfo(result);
                            }
                            for (int i = 0; i < attributeResult.NameCount; i++)
                                if (attributeResult.MinOccurs[i] != -1)
                                    required.Add(attributeResult, i);
                        }
                    }

                    if ((!isAttribute) || collectRequired)
                    {
                        // An attribute request that also collects required items must end the
                        // attribute phase before content particles can be asked for; events from
                        // that step are ignored.
                        if (isAttribute)
                        {
                            validator.GetUnspecifiedDefaultAttributes(new ArrayList());
                            validator.ValidateEndOfAttributes(null);
                            completionFailed = false;
                        }
                        ParticleInfo particleResult = new ParticleInfo();
                        XmlSchemaParticle[] expectedParticles = validator.GetExpectedParticles();
                        AddParticles(expectedParticles, node, schemaSet, isAttribute ? particleResult : result);
                        if (collectRequired)
                        {
                            if (!isAttribute)
                                particleResult = new ParticleInfo(result);
                            // Required elements are simulated in order. Each newly expected name
                            // is added to required once, or minOccurs times when that is larger,
                            // and is validated and closed as many times so the validator moves
                            // past it. Example: a with minOccurs 3 is added three times and three
                            // a elements are validated; a name with minOccurs 0 is added once and
                            // not validated. The loop then asks for the next expected particles
                            // and repeats while names remain.
                            List<string> handledNames = new List<string>();
                            // Required elements are validated in the node's namespace, so node
                            // must not be null when required is given.
                            string namespaceUri = node.NamespaceURI;
                            string elementName = "";
                            if (particleResult.NameCount > 0)
                            {
                                elementName = "";
                                do
                                {
                                    decimal minOccurs = 0;
                                    for (int i = 0; i < particleResult.NameCount; i++)
                                    {
                                        if (particleResult.MinOccurs[i] != -1)
                                        {
                                            elementName = particleResult.Names[i];
                                            if (!handledNames.Contains(elementName))
                                            {
                                                minOccurs = particleResult.MinOccurs[i];
                                                required.Add(particleResult, i);

                                                // element that should occur at least once
                                                for (int occurrence = 1; occurrence <= minOccurs; occurrence++)
                                                {
                                                    if (occurrence > 1)
                                                    {
                                                        required.Add(particleResult, i);
                                                    }
                                                    validator.ValidateElement(elementName, namespaceUri, schemaInfo);
                                                    if (completionFailed)
                                                    {
                                                        break;
                                                    }
                                                    validator.SkipToEndElement(null);
                                                }
                                                if (completionFailed)
                                                    break;
                                            }
                                        }
                                    }
                                    // minOccurs holds the value of the last newly handled name in
                                    // this round; 0 there, or no new name at all, ends the loop,
                                    // as does a validation event.
                                    if (minOccurs == 0)
                                        break;
                                    if (completionFailed)
                                        break;
                                    expectedParticles = validator.GetExpectedParticles();
                                    // Names from this round are remembered so that the next round
                                    // skips them.
                                    handledNames = new List<string>(particleResult.Names);
                                    particleResult.Reset();
                                    AddParticles(expectedParticles, node, schemaSet, particleResult);
                                }
                                while (particleResult.NameCount > 0);
                            }
                        }
                    }
                }

                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Add elements from schema to output collection.
        /// </summary>
        /// <param name="particles">Expected particles</param>
        /// <param name="node">Current XML node</param>
        /// <param name="schemaSet">Schema collection</param>
        /// <param name="result">Resulting collection</param>
        private void AddParticles(XmlSchemaParticle[] particles, XmlNode node,
                                  XmlSchemaSet schemaSet, ParticleInfo result)
        {
            // Each expected element is added with its prefixed name, annotation text, occurrence
            // bounds and the choice that directly contains it, if any. A wildcard expands to every
            // global element of the schemas whose target namespace equals its Namespace text. A
            // null array adds nothing.
            if (particles != null)
            {
                foreach (XmlSchemaObject particle in particles)
                {
                    if (particle is XmlSchemaElement)
                    {
                        XmlSchemaElement element = (XmlSchemaElement)particle;
                        XmlSchemaChoice choice = element.Parent as XmlSchemaChoice;
                        result.Add(GetQualifiedName(element.Name, element.QualifiedName, node), UiHelper.GetAnnotationText(element.Annotation), element.MinOccurs, element.MaxOccurs, false, choice);
                    }
                    else if (particle is XmlSchemaAny)
                    {
                        XmlSchemaAny any = (XmlSchemaAny)particle;
                        foreach (XmlSchema schema in schemaSet.Schemas())
                        {
                            if (schema.TargetNamespace == any.Namespace)
                            {
                                foreach (XmlSchemaElement element in schema.Elements.Values)
                                {
                                    XmlSchemaChoice choice = element.Parent as XmlSchemaChoice;
                                    result.Add(GetQualifiedName(element.Name, element.QualifiedName, node), UiHelper.GetAnnotationText(element.Annotation), element.MinOccurs, element.MaxOccurs, false, choice);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add attributes from schema to output collection.
        /// </summary>
        /// <param name="attributes">Expected attributes</param>
        /// <param name="node">Current XML node</param>
        /// <param name="schemaSet">Schema collection</param>
        /// <param name="result">Resulting collection</param>
        private void AddAttributes(XmlSchemaAttribute[] attributes, XmlNode node,
                                  XmlSchemaSet schemaSet, ParticleInfo result)
        {
            // Required attributes are added with minimum 1 and optional ones with 0, all with
            // maximum 1 and marked as attributes. An attribute wildcard expands to the global
            // attributes of the matching schemas, always as optional.
            if (attributes != null)
            {
                foreach (XmlSchemaObject item in attributes)
                {
                    if (item is XmlSchemaAttribute)
                    {
                        XmlSchemaAttribute attribute = (XmlSchemaAttribute)item;
                        result.Add(GetQualifiedName(attribute.Name, attribute.QualifiedName, node), UiHelper.GetAnnotationText(attribute.Annotation), attribute.Use == XmlSchemaUse.Required ? 1 : (decimal)0, 1, true, null);
                    }
                    else if (item is XmlSchemaAnyAttribute)
                    {
                        XmlSchemaAnyAttribute anyAttribute = (XmlSchemaAnyAttribute)item;
                        foreach (XmlSchema schema in schemaSet.Schemas())
                        {
                            if (schema.TargetNamespace == anyAttribute.Namespace)
                            {
                                foreach (XmlSchemaAttribute attribute in schema.Attributes.Values)
                                {
                                    result.Add(GetQualifiedName(attribute.Name, attribute.QualifiedName, node), UiHelper.GetAnnotationText(attribute.Annotation), 0, 1, true, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the prefixed name of the schema object.
        /// </summary>
        /// <param name="name">low priority - used if qualifiedName is null</param>
        /// <param name="qualifiedName">high priority - used if not null</param>
        /// <param name="node">XML node used for prefixes</param>
        /// <returns></returns>
        internal string GetQualifiedName(string name, XmlQualifiedName qualifiedName, XmlNode node)
        {
            // The qualified name wins: its namespace is mapped to the prefix declared for it at
            // node, so a namespace bound to 'x' gives 'x:item', while an empty prefix or a null
            // node gives plain 'item'. Without a qualified name the plain name is used, and ''
            // when both are missing.
            if (qualifiedName != null && qualifiedName.Name != null)
            {
                string ns = qualifiedName.Namespace;
                string prefix = "";
                if (node != null)
                {
                    prefix = node.GetPrefixOfNamespace(ns);
                    if (!string.IsNullOrEmpty(prefix))
                        prefix += ":";
                }
                string localName = qualifiedName.Name;
                if (localName != null)
                {
                    return prefix + localName;
                }
            }
            if (name != null)
            {
                return name;
            }
            return "";
        }

        /// <summary>
        /// Any event, error or warning, marks the completion attempt as failed.
        /// </summary>
        private void OnCompletionValidation(object sender, ValidationEventArgs args)
        {
            completionFailed = true;
        }


        /// <summary>
        /// Attributes use their simple type, and so do elements with a simple type. Elements with a
        /// complex type first add the values of a simple base type and then look at their simple
        /// content. Other or missing types add nothing.
        /// </summary>
        private void AddValues(XmlSchemaObject schemaObject, ref ParticleInfo values)
        {
            XmlSchemaSimpleType simpleType = null;
            XmlSchemaComplexType complexType = null;
            if (schemaObject == null)
                return;

            if (schemaObject is XmlSchemaAttribute)
            {
                XmlSchemaAttribute attribute = (XmlSchemaAttribute)schemaObject;
                simpleType = attribute.AttributeSchemaType;
            }
            else
            {
                XmlSchemaElement element = (XmlSchemaElement)schemaObject;
                XmlSchemaType elementType = element.ElementSchemaType;
                if (elementType is XmlSchemaSimpleType)
                {
                    simpleType = (XmlSchemaSimpleType)elementType;
                }
                else if (elementType is XmlSchemaComplexType)
                {
                    complexType = (XmlSchemaComplexType)elementType;
                    XmlSchemaSimpleType baseSimpleType = elementType.BaseXmlSchemaType as XmlSchemaSimpleType;
                    if (baseSimpleType != null)
                        AddSimpleTypeValues(baseSimpleType, ref values);
                }
                else
                {
                    return;
                }
            }

            if (simpleType != null)
            {
                // Boolean types get the four lexical forms true, false, 1 and 0 instead of facet
                // details.
                if (simpleType.TypeCode == XmlTypeCode.Boolean)
                {
                    values.Add("true", "", -1, -1);
                    values.Add("false", "", -1, -1);
                    values.Add("1", "", -1, -1);
                    values.Add("0", "", -1, -1);
                }
                else
                {
                    AddSimpleTypeValues(simpleType, ref values);
                }
            }
            else if (complexType != null)
            {
                // For simple content, a restriction lists its enumeration values, and an extension
                // puts a note naming its base type first among the annotations.
                XmlSchemaContentModel contentModel = complexType.ContentModel;
                if (contentModel != null && contentModel is XmlSchemaSimpleContent)
                {
                    XmlSchemaSimpleContent simpleContent = (XmlSchemaSimpleContent)contentModel;
                    XmlSchemaContent content = simpleContent.Content;
                    if (content != null)
                    {
                        if (content is XmlSchemaSimpleContentRestriction)
                        {
                            XmlSchemaSimpleContentRestriction restriction = (XmlSchemaSimpleContentRestriction)content;
                            foreach (XmlSchemaObject facet in restriction.Facets)
                            {
                                if (facet is XmlSchemaEnumerationFacet)
                                {
                                    XmlSchemaEnumerationFacet enumeration = (XmlSchemaEnumerationFacet)facet;
                                    values.Add(enumeration.Value, UiHelper.GetAnnotationText(enumeration.Annotation), -1, -1);
                                }
                            }
                        }
                        else if (content is XmlSchemaSimpleContentExtension)
                        {
                            XmlSchemaSimpleContentExtension extension = (XmlSchemaSimpleContentExtension)content;
                            values.Annotations.Insert(0, "complexType base = '" + extension.BaseTypeName.Name + "'");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Named types first get an annotation naming the type, with the restriction's base name
        /// appended when it differs; for example, a type Size restricting string gives simpleType =
        /// 'Size' (string). Then a restriction adds each enumeration as a value and each other
        /// listed facet as an annotation, a list recurses into its item type, and a union recurses
        /// into each member type.
        /// </summary>
        private void AddSimpleTypeValues(XmlSchemaSimpleType simpleType, ref ParticleInfo values)
        {
            if (simpleType == null)
            {
                return;
            }

            if (simpleType.QualifiedName != null && !string.IsNullOrEmpty(simpleType.QualifiedName.Name))
            {
                // simple type name
                string typeName = simpleType.QualifiedName.Name;
                string description = "simpleType = '" + typeName + "'";
                if (simpleType.Name != null && simpleType.Content is XmlSchemaSimpleTypeRestriction)
                {
                    XmlSchemaSimpleTypeRestriction restriction = (XmlSchemaSimpleTypeRestriction)simpleType.Content;
                    string baseType = "";
                    if (restriction.BaseTypeName != null)
                    {
                        baseType = restriction.BaseTypeName.Name;
                    }

                    if (baseType.Length > 0 && baseType != typeName)
                        description += " (" + baseType + ")";
                }
                values.Annotations.Add(description);
            }

            // how it is built
            XmlSchemaSimpleTypeContent content = simpleType.Content;
            if (content is XmlSchemaSimpleTypeRestriction)
            {
                XmlSchemaSimpleTypeRestriction restriction = (XmlSchemaSimpleTypeRestriction)content;
                XmlSchemaObjectCollection facets = restriction.Facets;
                foreach (XmlSchemaObject facet in facets)
                {
                    if (facet is XmlSchemaEnumerationFacet)
                    {
                        XmlSchemaEnumerationFacet enumeration = (XmlSchemaEnumerationFacet)facet;
                        values.Add(enumeration.Value, UiHelper.GetAnnotationText(enumeration.Annotation), -1, -1);
                    }
                    if (facet is XmlSchemaPatternFacet)
                    {
                        AddFacet("pattern = '", "'", ((XmlSchemaPatternFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaLengthFacet)
                    {
                        AddFacet("length = ", "", ((XmlSchemaLengthFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMinLengthFacet)
                    {
                        AddFacet("minLength = ", "", ((XmlSchemaMinLengthFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMaxLengthFacet)
                    {
                        AddFacet("maxLength = ", "", ((XmlSchemaMaxLengthFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaTotalDigitsFacet)
                    {
                        AddFacet("totalDigits = ", "", ((XmlSchemaTotalDigitsFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaFractionDigitsFacet)
                    {
                        AddFacet("fractionDigits = ", "", ((XmlSchemaFractionDigitsFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMaxExclusiveFacet)
                    {
                        AddFacet("maxExclusive = ", "", ((XmlSchemaMaxExclusiveFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMaxInclusiveFacet)
                    {
                        AddFacet("maxInclusive = ", "", ((XmlSchemaMaxInclusiveFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMinExclusiveFacet)
                    {
                        AddFacet("minExclusive = ", "", ((XmlSchemaMinExclusiveFacet)facet).Value, ref values);
                    }
                    if (facet is XmlSchemaMinInclusiveFacet)
                    {
                        AddFacet("minInclusive = ", "", ((XmlSchemaMinInclusiveFacet)facet).Value, ref values);
                    }
                }
            }
            else if (content is XmlSchemaSimpleTypeList)
            {
                XmlSchemaSimpleTypeList list = (XmlSchemaSimpleTypeList)content;
                XmlSchemaSimpleType itemType = list.BaseItemType;
                AddSimpleTypeValues(itemType, ref values);
            }
            else if (content is XmlSchemaSimpleTypeUnion)
            {
                XmlSchemaSimpleTypeUnion union = (XmlSchemaSimpleTypeUnion)content;
                XmlSchemaSimpleType[] memberTypes = union.BaseMemberTypes;
                foreach (XmlSchemaSimpleType memberType in memberTypes)
                {
                    AddSimpleTypeValues(memberType, ref values);
                }
            }
        }

        /// <summary>
        /// Empty or null facet values add nothing; for example, a pattern value [0-9]+ becomes the
        /// annotation pattern = '[0-9]+'.
        /// </summary>
        private void AddFacet(string prefix, string suffix, string value, ref ParticleInfo values)
        {
            if (!string.IsNullOrEmpty(value))
            {
                values.Annotations.Add(prefix + value + suffix);
            }
        }

        /// <summary>
        /// Find the result nodes of the rows and collect them to the active nodes.
        /// </summary>
        /// <param name="lineLookupStart">First row whose missing path is taken from line and position</param>
        /// <param name="showAll">If true, rows without path get no node</param>
        private void ResolveResultNodes(int lineLookupStart, bool showAll)
        {
            // Builds errorNodes row by row, so each node sits at the index of its result row, and
            // gathers the non-null nodes into a new ActiveNodes set before computing NodeClosure.
            // lineLookupStart is the first row whose empty path may be computed from its stored
            // line and position; showAll leaves every empty-path row without a node.
            string path;
            XmlTreeNode node;
            HashSet<XmlTreeNode> nodes = new HashSet<XmlTreeNode>();

            int pathLock = tracker.EnterRead(errorPaths);
            int sourceLock = tracker.EnterRead(errorSources);
            int flagLock = tracker.EnterRead(errorFlags);
            int lineLock = tracker.EnterRead(errorLines);
            int positionLock = tracker.EnterRead(errorPositions);
            int nodeLock = tracker.EnterWrite(errorNodes);
            int count = errorPaths.Count;
            for (int i = 0; i < count; i++)
            {
                path = errorPaths[i];

                // A row with an empty path gets a null node when it is the notice row (flags 0) or
                // when showAll is set. Otherwise it gets the found node, or null if none is
                // found, so errorNodes stays aligned with the rows.
                if (string.IsNullOrEmpty(path))
                {
                    if (errorFlags[i] == 0 || showAll)
                    {
                        errorNodes.Add(null);
                        continue;
                    }
                }

                // Stored positions are 0-based and ComputePath takes 1-based values, hence the +1;
                // rows from other sources keep their empty path.
                if (i >= lineLookupStart && string.IsNullOrEmpty(path) && errorSources[i] == Document.DocumentText)
                {
                    // empty path in the same file: get the xpath from line and position
                    path = Document.ComputePath(sourceText, errorLines[i] + 1, errorPositions[i] + 1);
                }
                // The second argument keeps FindNode from raising or showing errors;
                // AdjustResultNode then moves the hit according to the row's flags.
                node = Document.FindNode(path, true); // do not rise exception and do not show error
                node = AdjustResultNode(node, i);
                if (node != null)
                {
                    nodes.Add(node);
                }
                errorNodes.Add(node);
            }
            ActiveNodes = nodes;
            tracker.ExitWrite(nodeLock);
            tracker.ExitRead(positionLock);
            tracker.ExitRead(lineLock);
            tracker.ExitRead(flagLock);
            tracker.ExitRead(sourceLock);
            tracker.ExitRead(pathLock);

            ComputeNodeClosure(ActiveNodes);
        }

        /// <summary>
        /// Get the node that shows the result of the row.
        /// </summary>
        /// <param name="node">Found result node</param>
        /// <param name="row">Row number of the result</param>
        /// <returns></returns>
        private XmlTreeNode AdjustResultNode(XmlTreeNode node, int row)
        {
            // Bit 4 moves the result to the parent node. Bit 2 on a node that is not an attribute
            // moves the result to the last of the node's leading attribute children that is
            // neither visited nor marked with a visited source node; if every such child is, the
            // node stays. Example: attributes a (visited), b and c (not visited) give c.
            if (node != null)
            {
                byte flags = errorFlags[row];
                bool severalArguments = (flags & 4) != 0;
                bool isAttribute = (flags & 2) != 0;

                if (severalArguments)
                {
                    node = node.Parent;
                }
                else
                {
                    if (isAttribute && !node.IsAttribute)
                    {
                        XmlTreeNode candidate = null;
                        foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                        {
                            // The loop stops at the first child that is not an attribute, so only a
                            // leading run of attribute children is examined as candidates.
                            if (!child.IsAttribute)
                                break;

                            bool valid = child.IsVisited;
                            bool referenceValid = false;
                            if (!child.IsTextNode && child.IsMarked)
                            {
                                XmlTreeNode referenced = child.SourceNode;
                                if (referenced != null && referenced.IsVisited)
                                {
                                    referenceValid = true;
                                }
                            }

                            if (!(valid | referenceValid))
                                candidate = child;
                        }
                        if (candidate != null)
                        {
                            node = candidate;
                        }
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Collect the result nodes and their ancestors.
        /// </summary>
        /// <param name="nodes">Result nodes</param>
        internal void ComputeNodeClosure(HashSet<XmlTreeNode> nodes)
        {
            // Grouped result nodes are added themselves, while ungrouped ones contribute only
            // their ancestors. Each climb replaces a grouped ancestor that has a group header with
            // that header, and stops at the first ancestor already in the set, because that
            // ancestor's own ancestors were added when it was.
            XmlTreeNode ancestor;
            int readLock = tracker.EnterRead(nodes);
            int writeLock = tracker.EnterWrite(NodeClosure);
            NodeClosure.Clear();
            foreach (XmlTreeNode node in nodes)
            {
                if (node.IsInGroup)
                {
                    if (NodeClosure.Contains(node))
                        continue;
                    NodeClosure.Add(node);
                }
                for (ancestor = node.Parent; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (ancestor.IsInGroup && ancestor.Group.Header != null)
                    {
                        // use the reference instead of the content
                        ancestor = ancestor.Group.Header;
                    }

                    if (NodeClosure.Contains(ancestor))
                        break;
                    NodeClosure.Add(ancestor);
                }
            }

            tracker.ExitWrite(writeLock);
            tracker.ExitRead(readLock);
        }

        public List<byte> GetErrorSeverities(XmlTreeNode node, out byte combinedFlags)
        {
            // Collects each distinct flag byte of the rows attached to node and ORs them into
            // combinedFlags; for example, rows with 33 and 18 give [33, 18] and 51. A node without
            // rows gives an empty list and 0.
            combinedFlags = 0;
            int index = 0;
            List<byte> severities = new List<byte>();

            int lockId = tracker.EnterRead(errorNodes);
            while ((index = errorNodes.IndexOf(node, index)) >= 0)
            {
                byte flags = errorFlags[index];
                if (!severities.Contains(flags))
                {
                    severities.Add(flags);
                    combinedFlags |= flags;
                }
                index++;
            }
            tracker.ExitRead(lockId);

            return severities;
        }

        /// <summary>
        /// Get result numbers from node
        /// </summary>
        /// <param name="node">Found result node</param>
        /// <returns>List with result positions</returns>
        public List<int> GetErrorIndexes(XmlTreeNode node)
        {
            // Returns the displayed row numbers attached to node; when the lock call with 50
            // returns -1, the list comes back empty. For a text node, the rows of its Original are
            // added when that node has a SourceIndex of 0 or more and is not marked, and the node
            // reached after that step adds its rows when it is in a group.
            List<int> indexes = new List<int>();
            if (node == null)
            {
                return indexes;
            }

            int lockId = tracker.EnterRead(errorNodes, 50);
            if (lockId == -1)
            {
                return indexes;
            }

            if (ActiveNodes.Contains(node))
            {
                // found result node
                CollectIndexes(node, ref indexes);
            }

            if (node.IsTextNode)
            {
                // and in the original node
                XmlTreeNode original = node.Original;
                if (original != null && original.SourceIndex >= 0 && !original.IsMarked)
                {
                    CollectIndexes(original, ref indexes);
                    original = original.Original;
                }
                // and in the most original node
                if (original != null && original.SourceIndex >= 0)
                {
                    if (original.IsInGroup)
                    {
                        CollectIndexes(original, ref indexes);
                    }
                }
            }

            tracker.ExitRead(lockId);
            return indexes;
        }

        private void CollectIndexes(XmlTreeNode node, ref List<int> indexes)
        {
            // Finds every occurrence of node in errorNodes. With a filter active, each row is
            // reported as its position in filteredRows, and rows the filter hides are left out;
            // for example, rows 2 and 5 with filteredRows [0, 5] give [1].
            int index = 0;
            int count = errorNodes.Count;
            do
            {
                index = errorNodes.IndexOf(node, index);
                if (index >= 0)
                {
                    if (filteredRows != null)
                    {
                        int filteredIndex = filteredRows.IndexOf(index);
                        if (filteredIndex >= 0)
                        {
                            indexes.Add(filteredIndex);
                        }
                    }
                    else
                    {
                        indexes.Add(index);
                    }
                    index++;
                }
            }
            while (index >= 0 && index < count);
        }

        public XmlTreeNode GetNodeAt(int row)
        {
            // row is a displayed row: with a filter it is first mapped through filteredRows, and
            // rows out of range give null.
            int index = row;
            if (index < 0)
                return null;

            if (filteredRows != null)
            {
                if (index >= filteredRows.Count)
                    return null;
                index = filteredRows[index];
            }

            XmlTreeNode node = null;
            int lockId = tracker.EnterRead(errorNodes);
            if (index < errorNodes.Count)
                node = errorNodes[index];
            tracker.ExitRead(lockId);
            return node;
        }

        public string GetErrorPath(int row, out int line, out int position)
        {
            // Returns the last step's name without index or '@', so '/root/item[2]/@id' gives
            // 'id', together with the 0-based line and position that Document.TryGetLocation finds
            // for the path in sourceText. When there is no path or it cannot be located, the name
            // is empty and the stored line and position, already 0-based, are returned.
            string name = ""; // if not found = ""
            int endLine = -1;
            int endPosition = -1;
            line = -1;
            position = -1;

            int index = row;
            if (index < 0)
                return name;

            if (filteredRows != null)
            {
                if (index >= filteredRows.Count)
                    return name;
                index = filteredRows[index];
            }

            int pathLock = tracker.EnterRead(errorPaths);
            string path = errorPaths[index];
            tracker.ExitRead(pathLock);
            if (path.Length > 0 && Document.TryGetLocation(path, sourceText, out line, out position, out endLine, out endPosition))
            {
                line = line - 1;
                position = position - 1;
                int separator = path.LastIndexOf('/');
                if (separator >= 0)
                {
                    name = path.Substring(separator + 1);
                }
                else
                {
                    name = path;
                }
                separator = name.IndexOf('[');
                if (separator >= 0)
                {
                    name = name.Substring(0, separator);
                }
                if (name.StartsWith("@", StringComparison.Ordinal))
                {
                    name = name.Substring(1);
                }
                return name;
            }

            // not found - use line and position
            int lineLock = tracker.EnterRead(errorLines);
            int positionLock = tracker.EnterRead(errorPositions);
            if (index < errorLines.Count)
            {
                line = errorLines[index];
                position = errorPositions[index];
            }
            tracker.ExitRead(lineLock);
            tracker.ExitRead(positionLock);
            return name;
        }

        /// <summary>
        /// Attach the rows without path to the nodes of the given document.
        /// </summary>
        /// <param name="document">Document whose nodes are used</param>
        internal void AttachDocument(XmlGridEditor document)
        {
            // Rows with no path, non-zero flags, and a source equal to the document's table name
            // or to the local path of its DocumentText (ignoring case) are put on the document's
            // root node, unless their node already belongs to that tree. Each such row then gets a
            // path computed from its stored position; when a node is found, the path and node are
            // stored and the node joins ActiveNodes, and otherwise the row stays on the root node.
            List<int> rows = new List<int>();
            if (document == null)
                return;

            if (document.RootNode == null)
                return;

            string documentPath;
            if (!string.IsNullOrEmpty(document.TableName))
            {
                documentPath = document.TableName;
            }
            else
            {
                if (!Uri.TryCreate(document.DocumentText, UriKind.Absolute, out Uri uri))
                {
                    return;
                }
                documentPath = UiHelper.GetLocalPath(uri);
            }

            string path;
            XmlTreeNode node;
            int count = errorPaths.Count;
            for (int row = 0; row < count; row++)
            {
                path = errorPaths[row];
                if (path.Length <= 0)
                {
                    if (errorFlags[row] != 0)
                    {
                        if (string.Compare(errorSources[row], documentPath, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (errorNodes[row] == null || errorNodes[row].RootNode() != document.RootNode)
                            {
                                errorNodes[row] = document.RootNode;
                                rows.Add(row);
                            }
                        }
                    }
                }
            }

            // The text must match the stored positions. It comes from the editor's line buffer
            // when the document is unmodified, from reopening the file when there are no unsaved
            // changes, and otherwise from serializing the tree, or converting it in JSON mode. A
            // failed reopen or save returns with the rows already on the root node.
            string text = "";
            if (rows.Count > 0)
            {
                Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                global::TextEditor.EditorBox editor = document.Buffer;
                if (editor.HasLineBuffer && !document.IsModified)
                {
                    editor.ReadAllText(ref text);
                }
                else
                {
                    if (!document.HasUnsavedChanges && !document.IsModified)
                    {
                        if (!editor.OpenFile(document.DocumentText))
                        {
                            UiHelper.SetCursor(previousCursor);
                            return;
                        }
                        document.Buffer.ReadAllText(ref text);
                    }
                    else
                    {
                        XmlDocument xmlDocument = (XmlDocument)document.RootNode.XmlNode;
                        if (!document.IsJsonMode)
                        {
                            Exception saveError = null;
                            document.Save(xmlDocument, out saveError, ref text);
                            if (saveError != null)
                            {
                                UiHelper.SetCursor(previousCursor);
                                return;
                            }
                        }
                        else
                        {
                            text = document.FragmentParser.ConvertElement(xmlDocument.DocumentElement, null, document.FormatSettings, out bool serialized);
                        }
                    }
                }
                UiHelper.SetCursor(previousCursor);
            }

            int line;
            int position;
            long offset;
            foreach (int row in rows)
            {
                line = errorLines[row];
                position = errorPositions[row];

                // In JSON mode the position is turned into an offset in the buffer, and the
                // fragment parser gives the node path.
                if (document.IsJsonMode)
                {
                    offset = document.Buffer.GetCumulativeOffset(line, position);
                    path = document.FragmentParser.GetNodePath(offset);
                }
                else
                {
                    // The stored line and position are 0-based, and ComputePath takes 1-based
                    // values.
                    path = document.ComputePath(text, line + 1, position + 1);
                }

                node = document.FindNode(path, true); // do not rise exception and do not show error
                node = AdjustResultNode(node, row);

                if (node != null)
                {
                    int pathLock = tracker.EnterWrite(errorPaths);
                    int nodeLock = tracker.EnterWrite(errorNodes);
                    ActiveNodes.Add(node);
                    errorPaths[row] = path;
                    errorNodes[row] = node;
                    tracker.ExitWrite(nodeLock);
                    tracker.ExitWrite(pathLock);
                }
            }

            // NodeClosure is recomputed so that the ancestors of newly attached nodes are
            // included.
            ComputeNodeClosure(ActiveNodes);
        }

        /// <summary>
        /// Filter the result rows by the given text.
        /// </summary>
        /// <param name="enabled">Whether the filter is used</param>
        /// <param name="filter">Space separated words; quoted words match case sensitively, words starting with '-' are excluded</param>
        public void ApplyTextFilter(bool enabled, string filter)
        {
            // remove old filter
            if (!enabled || filter.Length == 0)
            {
                filteredRows = null;
                return;
            }

            // create new
            filteredRows = new List<int>();

            // filteredRows receives the index of every message that contains all include words and
            // none of the excluded words; row counts the messages in order.
            int row = 0;

            // replace escaped quotes
            filter = filter.Replace("\"\"\"", "\u0003");
            filter = filter.Replace("\"\"", "\u0002");

            // first replace spaces inside the quotes with some unofficial chars
            char[] chars = filter.ToCharArray();
            int length = chars.Length;
            bool inQuotes = false;
            int quoteStart = -1;
            for (int i = 0; i < length; i++)
            {
                if (chars[i] == 0x03) // escaped quote symbol
                {
                    if (!inQuotes)
                    {
                        inQuotes = true;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                if (chars[i] == '"')
                {
                    inQuotes = !inQuotes;
                    if (inQuotes)
                    {
                        quoteStart = i;
                    }
                    else
                    {
                        quoteStart = -1;
                    }
                }
                if (inQuotes && chars[i] == ' ')
                {
                    chars[i] = (char)0x01;
                }
                if (inQuotes && chars[i] == '-')
                {
                    chars[i] = (char)0x04;
                }
            }
            // When a quote is left open, that quote is blanked and the spaces after it restored,
            // so the rest still splits into separate words; for example, abc "de f yields abc, de
            // and f.
            if (quoteStart >= 0)
            {
                chars[quoteStart] = ' '; // remove quotation symbol
                for (int i = quoteStart; i < length; i++)
                {   // re-add space (we want still split the text that did not have closing quotation mark)
                    if (chars[i] == 0x01)
                    {
                        chars[i] = ' ';
                    }
                }
            }

            // then separate the text using the normal spaces
            string prepared = new string(chars);
            string[] words = prepared.Split(new char[] { ' ' },
                                         StringSplitOptions.RemoveEmptyEntries);
            int wordCount = words.Length;
            bool[] excluded = new bool[wordCount];
            bool[] caseSensitive = new bool[wordCount];
            // A word wrapped in quotes matches case-sensitively, and any other word ignores case;
            // a leading '-' excludes the word. Example: "Invalid element" -warning keeps rows that
            // contain Invalid element with that exact case and do not contain warning in any case.
            for (int i = 0; i < wordCount; i++)
            {
                string word = words[i].Trim();
                if ((word.StartsWith("\"", StringComparison.Ordinal) ||
                        word.StartsWith("\u0003", StringComparison.Ordinal)) &&
                    (word.EndsWith("\"", StringComparison.Ordinal) ||
                        word.EndsWith("\u0003", StringComparison.Ordinal)))
                {
                    caseSensitive[i] = true; // matching should be case sensitive
                }
                else
                {
                    caseSensitive[i] = false;
                }
                // Quote marks are stripped and the sentinels turned back into literal characters
                // before the exclusion check.
                word = word.Replace("\"", "");
                word = word.Replace("\u0003", "\"");
                word = word.Replace("\u0002", "\"");
                word = word.Replace((char)0x01, ' ');
                if (word.StartsWith("-", StringComparison.Ordinal))
                {       // excluded word
                    excluded[i] = true;
                    word = word.Substring(1);
                }
                else
                {
                    excluded[i] = false;
                }
                // Hyphens protected inside quotes are restored only after the exclusion check, so
                // a quoted '-x' is searched as the text -x.
                words[i] = word.Replace((char)0x04, '-');
            }

            int lockId = tracker.EnterRead(errorMessages);
            foreach (string message in errorMessages)
            {
                bool matches = true;
                for (int i = 0; i < wordCount; i++)
                {
                    if (words[i].Length > 0) // if was only '-' then length is 0
                    {
                        int found = message.IndexOf(words[i],
                            caseSensitive[i] ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                        if (excluded[i])
                        {
                            if (found < 0)
                            {
                                continue;
                            }
                            else
                            {   // matched - should not be listed
                                matches = false;
                                break;
                            }
                        }
                        else
                        {
                            if (found < 0)
                            {
                                matches = false;
                                break;
                            }
                        }
                    }
                }

                if (matches)
                {
                    filteredRows.Add(row);
                }
                row++;
            }

            tracker.ExitRead(lockId);
        }

        public void RefreshErrorList(DropDownList2 list)
        {
            // Refills the list with one line per shown row, numbered by the row's position in the
            // full result list and padded to three characters, so row 0 shows '  1. ' before its
            // message. With a filter only the filtered rows appear, and they keep their full-list
            // numbers.
            int row = 0;
            int selectedIndex = list.SelectedIndex;

            UiHelper.SuspendDrawing(list);

            list.BeginUpdate();
            list.Items.Clear();
            Document.HostForm.ActiveEditor = Document;

            int lockId = tracker.EnterRead(errorMessages);
            // Messages are copied under the read lock, so the list is filled without holding it.
            List<string> messages = new List<string>(errorMessages);
            tracker.ExitRead(lockId);
            if (filteredRows == null)
            {
                foreach (string message in messages)
                {
                    list.Items.Add(string.Format("{0,3}", (row + 1)) + ". " + message);
                    row++;
                }
            }
            else
            {
                int count = filteredRows.Count;
                for (int i = 0; i < count; i++)
                {
                    row = filteredRows[i];
                    list.Items.Add(string.Format("{0,3}", (row + 1)) + ". " + messages[row]);
                }
            }
            // With no rows at all, a notice line is shown instead. It mentions warnings when the
            // warning check found some outside editing mode, and a modified document in editing
            // mode gets an extra save or upload hint.
            if (messages.Count == 0)
            {
                if (Document.IsEditing || !HasWarnings)
                {
                    list.Items.Add("No errors found");
                }
                else
                {
                    list.Items.Add("No errors found but there are warnings (does schema match correctly?)");
                }


                if (Document.IsEditing && Document.IsModified)
                {
                    if (!Document.HasUnsavedChanges)
                    {
                        list.Items.Add("Info: Changes in schema must be saved to be accesible for other resources");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Document.TableName) &&
                                UiHelper.IsReachable(new Uri(Document.TableName)))
                        {
                            list.Items.Add("Info: This is only a copy - changes must be uploaded to be accessible for other resources");
                        }
                    }
                }
            }

            // The previous selection is restored, clamped to the last item, with SuppressSelection
            // set around the assignment.
            selectedIndex = Math.Min(selectedIndex, list.Items.Count - 1);
            if (selectedIndex >= 0)
            {
                list.SuppressSelection = true;
                list.SelectedIndex = selectedIndex;
                list.SuppressSelection = false;
            }

            list.EndUpdate();
            list.UpdateHorizontalExtent();

            UiHelper.ResumeDrawing(list);
            list.Refresh();
        }

        public string GetErrorSource(int row)
        {
            // row is a displayed row: the bounds check uses the count of all rows, and with a
            // filter the row is mapped through filteredRows before the source is read.
            if (row < 0 || row >= errorSources.Count)
                return "";
            if (filteredRows == null)
                return errorSources[row];
            return errorSources[filteredRows[row]]; // case when filter is used
        }

    }
}
