/*
 * Keeps the position, size, window state and stacking order of windows and grids in per-workspace
 * XML documents, and opens, switches, saves and closes those workspaces. State shared by every
 * instance lives in static fields: component2WorkspaceOption maps each registered component to its
 * options, filename2Document caches loaded workspace documents by full path, currentFilename names
 * the active workspace, and workspacesDocument holds the hidden _Workspaces.xml. That hidden file
 * lists the open workspaces, the active one, and the forms shared by all workspaces. Binding a
 * component through the Component setter registers it and restores its stored layout. The
 * workspaces submenu is MainMenu.Items[0].DropDownItems[1], and its entries after the last
 * separator are the bare workspace names.
 */
namespace VeltaLia.Gui
{
    /// <summary>
    /// Each instance belongs to one persisted component and holds that component's element name
    /// (PersistanceId), the document and file it is stored in, its last known z-order, and a
    /// disposed flag. The static members manage the set of instances and the workspace files as a
    /// whole.
    /// </summary>
    public class WorkspaceOptions {
        #region Methods (member, static)

        /// <summary>
        /// Appends a menu entry at the end of the workspaces submenu without checking for
        /// duplicates, so callers scan the list first. OnSwitchWorkspace rebuilds the file path
        /// from the entry's Text, so the text must be the bare workspace name with no ".xml".
        /// </summary>
        public static void AddMenuItem(string workspaceName) {
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();
            item.Text       = workspaceName;
            item.Click     += new System.EventHandler(OnSwitchWorkspace);
            ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Add(item);
        }
        /// <summary>
        /// Saving comes first: when SaveAll returns false because the user cancelled a save prompt,
        /// no component is disposed and false tells the caller to stop the exit.
        /// </summary>
        internal static bool ApplicationExit(bool confirm) {
            if (!SaveAll(confirm)) return false;

            lock (component2WorkspaceOption) {
                // The loop enumerates a clone because Dispose sets Component to null, and the
                // setter removes the entry from this same Hashtable; removing from the live table
                // while enumerating it would throw. The setter's own lock on the table succeeds
                // because the lock is re-entrant on this thread.
                foreach (System.Collections.DictionaryEntry entry in (System.Collections.Hashtable)component2WorkspaceOption.Clone()) (entry.Value as WorkspaceOptions).Dispose();
            }
            component2WorkspaceOption.Clear();

            return true;
        }
        #endregion Methods (member, static)

        /// <summary>
        /// Returns every registered ChartForm across all loaded workspaces, not only the current
        /// one. The result is copied into a new array under the lock, so callers can iterate it
        /// without holding the lock.
        /// </summary>
        internal static VeltaLia.Gui.Chart.ChartForm[] ChartForms {
            get {
                System.Collections.ArrayList forms = new System.Collections.ArrayList();

                lock (component2WorkspaceOption) {
                    foreach (object component in component2WorkspaceOption.Keys) {
                        if (component is VeltaLia.Gui.Chart.ChartForm) forms.Add(component);
                    }
                }

                VeltaLia.Gui.Chart.ChartForm[] chartForms = new VeltaLia.Gui.Chart.ChartForm[forms.Count];
                forms.CopyTo(chartForms);
                return chartForms;
            }
        }

        public static void CloseCurrentWorkspace() {
            // CountWorkspaces counts the documents in filename2Document, so the close is refused
            // when one or no workspace is loaded.
            if (CountWorkspaces <= 1) {
                    System.Windows.Forms.MessageBox.Show("You cannot close the last open workspace.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }

            // When the license lists the Server feature, the workspace is saved without a prompt.
            // Passing the same path as source and target makes SaveWorkspaceAs rewrite the file in
            // place.
            if (System.Array.IndexOf(VeltaLia.Cbi.License.LicensedFeatures, VeltaLia.Cbi.LicensedFeature.Server) >= 0) {
                SaveWorkspaceAs(GetCurrentFilename(), GetCurrentFilename());
            } else {
                    // The prompt shows the file name without ".xml"; for example, a path ending in
                    // "Untitled2.xml" is shown as 'Untitled2'.
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Do you want to save workspace '" + (new System.IO.FileInfo(GetCurrentFilename())).Name.Replace(".xml", string.Empty) + "'?", "Save Workspace", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);

                    // Cancel returns before anything is closed. No skips the save but still closes
                    // the workspace below.
                    if (result == System.Windows.Forms.DialogResult.Cancel) return;
                    if (result == System.Windows.Forms.DialogResult.Yes) SaveWorkspaceAs(GetCurrentFilename(), GetCurrentFilename());
                }
            CloseWorkspace(GetCurrentFilename());
        }
        /// <summary>
        /// Closes every non-shared form of one workspace, removes its menu entry, chooses another
        /// loaded workspace as current, and rewrites the workspace list in _Workspaces.xml. The
        /// variable newCurrentWorkspace holds the bare name of the file being closed.
        /// </summary>
        internal static void CloseWorkspace(string filename) {
            string newCurrentWorkspace = (new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty);

            // Running strategies are counted only when the application is not exiting. Answering
            // No returns before closingWorkspace is set, so nothing has changed at that point.
            if (!Globals.ApplicationExiting && VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) {
                int numEnabled = 0;
                    foreach (VeltaLia.Strategy.StrategyBase strategy in VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.GetStrategies(newCurrentWorkspace)) if (strategy.Running) ++numEnabled;

                    if (numEnabled > 0 &&  System.Windows.Forms.MessageBox.Show("The workspace you wish to close has " + numEnabled + " enabled strategies. By closing this workspace these strategy(s) will be disabled. Do you wish to proceed?", "Close Workspace", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) != System.Windows.Forms.DialogResult.Yes) return;
                }

            // ClosingWorkspace reports true while forms are being disposed and closed below, and
            // the flag is cleared at the end of this method.
            closingWorkspace = true;

            // Matching entries are collected first and disposed in a second loop, because Dispose
            // removes entries from the table being scanned. Components bound to the workspaces
            // document are skipped, so the shared forms survive the close.
            System.Collections.ArrayList forms = new System.Collections.ArrayList();
            lock (component2WorkspaceOption) {
                foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) {
                    if ((entry.Value as WorkspaceOptions).Document != GetWorkspacesDocument() && (entry.Value as WorkspaceOptions).WorkspaceFilename == filename) forms.Add(entry);
                }
                foreach (System.Collections.DictionaryEntry entry in forms) {
                    (entry.Value as WorkspaceOptions).Dispose();
                    component2WorkspaceOption.Remove(entry.Key);
                }
            }
            // The forms are closed after the lock is released. Their options are already disposed,
            // so OnFormClosed returns early and leaves each form's element in the workspace
            // document.
            foreach (System.Collections.DictionaryEntry entry in forms) if (entry.Key is System.Windows.Forms.Form) (entry.Key as System.Windows.Forms.Form).Close();

            if (Globals.MainMenu != null) {
                // Scans the workspaces submenu from the bottom up to the last separator and
                // removes the first entry whose text is the closed workspace's name.
                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i].Text == newCurrentWorkspace) {
                        ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.RemoveAt(i);
                        break;
                    }
                }
            }
            System.Xml.XmlDocument document = GetWorkspacesDocument();
            // The Workspaces element is created if it is missing, so the loop below has a parent
            // to append to.
            if (document[VeltaLia.Cbi.Globals.ProductName]["Workspaces"] == null) document[VeltaLia.Cbi.Globals.ProductName].AppendChild(document.CreateElement("Workspaces"));

            // Set the new current workspace, which may mean nothing is current...
            foreach (string _filename in filename2Document.Keys) {
                // filename2Document is a SortedList, so the first other path in sorted order
                // becomes current. SwitchWorkspace runs with false, so the singleton forms of the
                // closing workspace are not saved. When no other workspace is loaded,
                // currentFilename and ActiveWorkspace are left as they were.
                if (_filename == filename) continue;

                SwitchWorkspace(_filename, false);
                    if (document[VeltaLia.Cbi.Globals.ProductName]["ActiveWorkspace"] == null) document[VeltaLia.Cbi.Globals.ProductName].AppendChild(document.CreateElement("ActiveWorkspace"));
                document[VeltaLia.Cbi.Globals.ProductName]["ActiveWorkspace"].InnerText = (new System.IO.FileInfo(_filename)).Name;
                break;
            }
            // Appends a Workspace element for each loaded path that exists on disk. The closing
            // file is still in filename2Document at this point.
            foreach (System.Collections.DictionaryEntry entry in filename2Document) {
                if (System.IO.File.Exists((string)entry.Key)) {
                    System.Xml.XmlElement workspace = document.CreateElement("Workspace");
                    workspace.InnerText = (new System.IO.FileInfo((string)entry.Key)).Name;
                    document[VeltaLia.Cbi.Globals.ProductName]["Workspaces"].AppendChild(workspace);
                }
            }
            // Only the hidden workspaces file is written here. Whether the closed workspace's own
            // file was saved is decided by the caller.
            document.Save(VeltaLia.Cbi.Core.UserDataDir + @"workspaces\_Workspaces.xml");

            // Removing the cached document means a later open of the same file reads it again from
            // disk.
            lock (filename2Document) if (filename2Document.Contains(filename)) filename2Document.Remove(filename);

            if (VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.ClosedWorkspace(newCurrentWorkspace);

            closingWorkspace = false;
        }
        /// <summary>
        /// Read by other code to tell a workspace close apart from an ordinary form close.
        /// </summary>
        internal static bool ClosingWorkspace {
            get {
                return closingWorkspace;
            }
        }

        /// <summary>
        /// Setting this property binds a component to these options. Any previous component is
        /// unhooked and unregistered, and then the new one is registered, given a document and
        /// file, and restored from its stored element. Setting null only performs the unbinding.
        /// </summary>
        internal IWorkspacePersistance Component {
            get {
                return component;
            }
            set {
                // Undoes the hooks added when the old component was bound: FormClosed for forms,
                // HandleDestroyed for grids. It then drops the old table entry, so one options
                // object never stays registered under two components.
                if (component != null) {
                    if (component is System.Windows.Forms.Form)         ((System.Windows.Forms.Form)component).FormClosed          -= new System.Windows.Forms.FormClosedEventHandler(OnFormClosed);
                    else if (component is VeltaLia.Gui.Grid.NTGrid2) ((VeltaLia.Gui.Grid.NTGrid2)component).HandleDestroyed   -= new System.EventHandler(OnNTGridHandleDestroyed);

                    lock (component2WorkspaceOption) if (component2WorkspaceOption.Contains(component)) component2WorkspaceOption.Remove(component);
                }

                component = value;
                if (component == null) return;

                // These window types and every NTGrid2 are stored in the shared workspaces
                // document and file, so they keep their layout across workspaces and are skipped
                // by CloseWorkspace. Every other component keeps the document chosen in the
                // constructor and takes the current workspace path as its file.
                if (Component.GetType().FullName == "VeltaLia.Code.OutputWindow" ||
                    Component.GetType().FullName == "VeltaLia.Data.ReplayControlCenter" ||
                    Component.GetType().FullName == "VeltaLia.Data.SimulationControlCenter" ||
                    Component.GetType().FullName == "VeltaLia.Mbt.NavigatorForm" ||
                    Component.GetType().FullName == "VeltaLia.Gui.AlertWindow" ||
                    Component.GetType().FullName == "VeltaLia.Gui.Chart.ChartDataBox" ||
                    Component.GetType().FullName == "VeltaLia.Gui.ControlCenterForm" ||
                    Component is VeltaLia.Gui.Grid.NTGrid2) {
                    document = GetWorkspacesDocument();
                    workspaceFilename = VeltaLia.Cbi.Core.UserDataDir + @"workspaces\_Workspaces.xml";
                }
                else workspaceFilename = GetCurrentFilename();

                // The Contains check makes registration idempotent, so binding an already
                // registered component does not throw on Add.
                lock (component2WorkspaceOption) if (!component2WorkspaceOption.Contains(component)) component2WorkspaceOption.Add(component, this);

                System.Xml.XmlElement root = null;
                if (component is System.Windows.Forms.Form) {
                        // A form's stored state lives under the ProductName root, then Forms, then
                        // the element named by PersistanceId. If any level is missing, root stays
                        // null and no restore happens, but FormClosed is still hooked.
                        if (Document == null || Document[VeltaLia.Cbi.Globals.ProductName] == null || Document[VeltaLia.Cbi.Globals.ProductName]["Forms"] == null || Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId] == null) root = null;
                        else root = Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId];

                        ((System.Windows.Forms.Form)component).FormClosed         += new System.Windows.Forms.FormClosedEventHandler(OnFormClosed);
                        if (root != null) {
                            // StartPosition is set to Manual before Location so the form opens at
                            // the stored point. Location and Size are stored as "x;y" in invariant
                            // culture, for example "120;80". Parse errors are swallowed, which
                            // leaves default placement with a Manual start position.
                            try {
                                ((System.Windows.Forms.Form)component).StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                                string[] coords = null;
                                if (root["Location"] != null) {
                                    coords = root["Location"].InnerText.Split(';');
                                    ((System.Windows.Forms.Form)component).Location = new System.Drawing.Point(System.Convert.ToInt32(coords[0], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToInt32(coords[1], System.Globalization.CultureInfo.InvariantCulture));
                                }
                                if (root["Size"] != null) {
                                    coords = root["Size"].InnerText.Split(';');
                                    ((System.Windows.Forms.Form)component).Size = new System.Drawing.Size(System.Convert.ToInt32(coords[0], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToInt32(coords[1], System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                            catch {}
                            // The component's own Restore runs after geometry and before window
                            // state, so a stored Maximized state is applied last. It sits outside
                            // the try blocks, so exceptions from Restore reach the caller.
                            component.Restore(Document, root);
                            try {
                                // The state is stored by enum name, for example "Maximized", and
                                // parsed back by name. An unknown name is ignored.
                                if (root["WindowState"] != null) ((System.Windows.Forms.Form)component).WindowState = (System.Windows.Forms.FormWindowState)System.Enum.Parse(typeof(System.Windows.Forms.FormWindowState), root["WindowState"].InnerText);
                            } catch {}
                        }
                } else if (component is VeltaLia.Gui.Grid.NTGrid2) {
                    // Grid state lives under Grids, in the element named by PersistanceId, in the
                    // same document.
                    if (Document == null || Document[VeltaLia.Cbi.Globals.ProductName] == null || Document[VeltaLia.Cbi.Globals.ProductName]["Grids"] == null || Document[VeltaLia.Cbi.Globals.ProductName]["Grids"][PersistanceId] == null) root = null;
                    else root = Document[VeltaLia.Cbi.Globals.ProductName]["Grids"][PersistanceId];

                    // Walks up the parent chain to the first Form and hooks that form's
                    // FormClosing. This saves the grid's state while its host window is still
                    // open, before the controls are destroyed.
                    System.Windows.Forms.Control pform = ((VeltaLia.Gui.Grid.NTGrid2)component).Parent;
                    while (true)
                    {
                        System.Diagnostics.Trace.Assert(pform != null);
                        if (pform is System.Windows.Forms.Form) {
                            ((System.Windows.Forms.Form)pform).FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnNTGridHandleDestroyed);
                            break;
                        }
                        if (pform == null)
                            break;
                        pform = pform.Parent;
                    }

                    // A grid without a stored element keeps its default layout.
                    if (root != null) component.Restore(Document, root);
                }
            }
        }

        /// <summary>
        /// Counts loaded workspace documents, which includes the hidden workspaces file only if it
        /// was loaded through GetDocumentByFilename.
        /// </summary>
        public static int CountWorkspaces {
            get {
                return filename2Document.Count;
            }
        }
        /// <summary>
        /// The flag is tested and set under lock(this), so only the first call does any work.
        /// Setting Component to null unhooks and unregisters the component, and the event handlers
        /// check disposed to ignore events that arrive later.
        /// </summary>
        internal void Dispose() {
            lock (this) {
                if (disposed) return;
                else disposed = true;
            }
            Component = null;
        }

        /// <summary>
        /// The XML document this component reads and writes. It is either the shared workspaces
        /// document or a workspace file's document, and SaveWorkspaceAs can point it at another
        /// document.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Xml.XmlDocument Document {
            get {
                return document;
            }
        }

        /// <summary>
        /// Exposes the live cache rather than a copy. Code that changes it should lock it as this
        /// class does.
        /// </summary>
        internal static System.Collections.SortedList Filename2Document {
            get {
                return filename2Document;
            }
        }

        /// <summary>
        /// Linear search across every registered component in all workspaces. It returns the first
        /// match in the Hashtable's unspecified order, or null when no component has the ID.
        /// </summary>
        private static IWorkspacePersistance FindComponent(string persistanceId) {
            lock (component2WorkspaceOption) {
                foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) if ((entry.Value as WorkspaceOptions).PersistanceId == persistanceId) return (entry.Value as WorkspaceOptions).Component;
            }
            return null;
        }
        /// <summary>
        /// Matches by exact path against the current filename, so components bound to
        /// _Workspaces.xml are not included.
        /// </summary>
        internal static System.Collections.ArrayList GetComponentsInCurrentWorkspace() {
            System.Collections.ArrayList components = new System.Collections.ArrayList();
            foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) {
                if ((entry.Value as WorkspaceOptions).WorkspaceFilename == GetCurrentFilename()) components.Add(entry.Key);
            }
            return components;
        }
        /// <summary>
        /// Calls with load set to true, so it always returns a document, loading or creating the
        /// current one if needed.
        /// </summary>
        public static System.Xml.XmlDocument GetCurrentDocument() {
            return GetDocumentByFilename(GetCurrentFilename(), true);
        }
        /// <summary>
        /// Cached lookup by full path. With load false, an uncached path returns null. With load
        /// true, the file is read and cached.
        /// </summary>
        public static System.Xml.XmlDocument GetDocumentByFilename(string filename, bool load) {
            lock (filename2Document) {
                System.Xml.XmlDocument document = (System.Xml.XmlDocument)filename2Document[filename];
                if (document == null) {
                        if (load) {
                            document = new System.Xml.XmlDocument();
                            System.Xml.XmlTextReader xmlTextReader = null;
                            try {
                                xmlTextReader = new System.Xml.XmlTextReader(filename);
                                document.Load(xmlTextReader);
                            } catch {
                                // A missing or unreadable file leaves a document holding only an
                                // empty ProductName root. This is how a new workspace starts, and
                                // every lookup elsewhere relies on that root existing.
                                if (document[VeltaLia.Cbi.Globals.ProductName] == null) document.AppendChild(document.CreateElement(VeltaLia.Cbi.Globals.ProductName));
                            }
                            // According to http://support.microsoft.com/?id=821231, this is needed so the file is not locked afterwards.
                            try{ if (xmlTextReader != null) xmlTextReader.Close(); } catch{}
                            // The document is cached even when reading failed, so later calls do
                            // not retry the file and a save later overwrites it.
                            filename2Document.Add(filename, document);
                        }
                    }
                    return document;
                }
        }

        /// <summary>
        /// Full path of the active workspace file, which defaults to Untitled1.xml in the user data
        /// folder.
        /// </summary>
        public static string GetCurrentFilename()
        {
            return currentFilename;
        }

        /// <summary>
        /// Returns how many top-level windows lie above the form, with 0 meaning the form is the
        /// foreground window. On Windows it walks down from the foreground window with GetWindow
        /// and GW_HWNDNEXT until it meets the form's handle. For example, with the foreground chart
        /// first, then the alert window, then this form, the result is 2.
        /// </summary>
        private static int GetMyZOrder(System.Windows.Forms.Form form) {
            int zOrder = 0;
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix) {
                // No user32 here (Mono): forms stack in the order they were opened, the last one on top.
                for (int i = System.Windows.Forms.Application.OpenForms.Count - 1; i >= 0 && System.Windows.Forms.Application.OpenForms[i] != form; i--)
                    ++zOrder;
                return zOrder;
            }
            // If the form's handle is never met, the count runs to the end of the window chain.
            for (System.IntPtr itr = GetForegroundWindow(); itr != System.IntPtr.Zero; itr = GetWindow(itr, GW_HWNDNEXT)) {
                if (form.Handle == itr) break;
                ++zOrder;
            }
            return zOrder;
        }
        /// <summary>
        /// Loads _Workspaces.xml once and returns the same instance afterwards. An empty ChildNodes
        /// collection marks the document as not yet loaded, and the document object doubles as the
        /// lock.
        /// </summary>
        public static System.Xml.XmlDocument GetWorkspacesDocument() {
            lock (workspacesDocument) {
                if (workspacesDocument.ChildNodes.Count == 0) {
                        System.Xml.XmlTextReader xmlTextReader = null;
                        try {
                            xmlTextReader = new System.Xml.XmlTextReader(VeltaLia.Cbi.Core.UserDataDir + @"workspaces\_Workspaces.xml");
                            workspacesDocument.Load(xmlTextReader);
                        } catch {
                            // When the file is missing or corrupt, an empty ProductName root is
                            // added so callers can index into it.
                            if (workspacesDocument[VeltaLia.Cbi.Globals.ProductName] == null) workspacesDocument.AppendChild(workspacesDocument.CreateElement(VeltaLia.Cbi.Globals.ProductName));
                        }
                        // According to http://support.microsoft.com/?id=821231, this is needed so the file is not locked afterwards.
                        try{ if (xmlTextReader != null) xmlTextReader.Close(); } catch{}
                    }
                return workspacesDocument;
            }
        }
        /// <summary>
        /// Finds a key not yet used in formsToOpen, starting from the requested z-order and moving
        /// away from zero one step at a time. Zero is first turned into -1, so a form saved as
        /// topmost or with no stored order sorts below all positive keys. For example, 0 with -1
        /// taken gives -2, and 3 with 3 and 4 taken gives 5.
        /// </summary>
        internal static int GetFreeZOrder(System.Collections.SortedList formsToOpen, int zOrder) {
            int newZOrder = zOrder == 0 ? -1 : zOrder;
            for (int i = 0; i < 10000; ++i) {
                if (!formsToOpen.ContainsKey(newZOrder)) return newZOrder;
                else newZOrder = newZOrder > 0 ? newZOrder + 1 : newZOrder - 1;
            }
            // After 10000 occupied keys, zOrder + 10000 is returned without checking whether it is
            // free.
            return zOrder + 10000;
        }
        /// <summary>
        /// The current document counts as incompatible only when it has a SingletonForms entry for
        /// AlertWindow that lacks a ZOrder child. Missing elements or any exception count as
        /// compatible. GetCurrentDocument loads and caches the file as a side effect.
        /// </summary>
        private static bool IsCurrentWorkspaceNT7() {
            try {
                System.Xml.XmlDocument document = GetCurrentDocument();
                if (document[VeltaLia.Cbi.Globals.ProductName] != null &&
                    document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"] != null &&
                    document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"]["AlertWindow"] != null)
                {
                    if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"]["AlertWindow"]["ZOrder"] != null)
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            } catch {return true;}
        }

        /// <summary>
        /// Creates an empty in-memory workspace and makes it current. Nothing is written to disk
        /// until the workspace is saved.
        /// </summary>
        public static void NewWorkspace() {
            string filename = string.Empty;
            // Numbering starts at the number of loaded documents and rises until no file with that
            // name exists on disk. For example, with two workspaces loaded and Untitled2.xml
            // present, the result is Untitled3.xml.
            int i = filename2Document.Count;
            while (System.IO.File.Exists(filename = VeltaLia.Cbi.Core.UserDataDir + @"workspaces\Untitled" + i + ".xml")) ++i;
            GetDocumentByFilename(filename, true);

            if (Globals.MainMenu != null) {
                bool existing = false;
                string workspaceName = (new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty);
                for (int i1 = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i1 >= 0; --i1) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i1] is System.Windows.Forms.ToolStripSeparator) break;
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i1].Text == workspaceName) {
                                existing = true;
                                break;
                            }
                }
                if (!existing) AddMenuItem(workspaceName);
            }
            // true saves the outgoing workspace's singleton forms and its forms' z-orders before
            // switching.
            SwitchWorkspace(filename, true);
        }

        /// <summary>
        /// Arranges the built-in default workspaces on the primary screen's working area after the
        /// message loop goes idle. Width is half and height is a third of the area; on a 1920 by
        /// 1040 area, width is 960 and height is 346.
        /// </summary>
        private static void OnApplicationIdle(object sender, System.EventArgs e) {
            // Unsubscribing first makes this a one-shot handler, run once each time OpenWorkspace
            // subscribes it.
            System.Windows.Forms.Application.Idle -= new System.EventHandler(OnApplicationIdle);

            IWorkspacePersistance component = null;

            string currentWorkspace = (new System.IO.FileInfo(currentFilename)).Name;
            lock (component2WorkspaceOption) {
                // The control center form is found by type name, and the last match in table order
                // is used. It is then placed at the top left of the screen.
                foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) if ((entry.Key as IWorkspacePersistance).GetType().FullName == "VeltaLia.Gui.ControlCenterForm") component = entry.Key as IWorkspacePersistance;
            }
            #region Beginning of Day Workspace
            if (currentWorkspace == "Default End of Day.xml")
            {
                int height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 3;
                int width  = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2;

                (component as System.Windows.Forms.Form).Location = new System.Drawing.Point(0, 0);
                (component as System.Windows.Forms.Form).Size = new System.Drawing.Size(width, height);

                // Each default workspace file stores its forms under fixed persistence IDs, which
                // are looked up here by exact string.
                component = FindComponent("ChartForm-b4ab20788cdf4318bd27909f78604e46");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(0, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);

                component = FindComponent("ChartForm-ea0a7cec9d2440c5a9128d05106dc670");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(width, 0);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, height);

                component = FindComponent("ChartForm-694244e64dbb45039b4bb14e2dc79e15");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(width, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);
            }

            #endregion
            #region Futures Workspace
            else if (currentWorkspace == "Default Futures.xml")
            {
                int height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 3;
                int width  = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2;

                (component as System.Windows.Forms.Form).Location = new System.Drawing.Point(0, 0);
                (component as System.Windows.Forms.Form).Size = new System.Drawing.Size(width, height);

                component = FindComponent("ChartForm-b4ab20788cdf4318bd27909f78604e46");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(0, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);

                component = FindComponent("SuperDom-e43e8d42ef3140d49781dbb3b60ff920");
                // The DOM keeps its own width and is moved against the right edge. The market
                // analyzer and the lower chart then shrink by that width: with width 960 and a DOM
                // 300 wide, the analyzer spans x 960 to 1620 and the DOM starts at 1620.
                int domWidth = (component as VeltaLia.Gui.SuperDom.SuperDom).Size.Width;

                (component as VeltaLia.Gui.SuperDom.SuperDom).Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - domWidth, 0);
                // Removes one price-ladder row at a time until the DOM's height fits the working
                // area.
                while ((component as VeltaLia.Gui.SuperDom.SuperDom).Size.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                    (component as VeltaLia.Gui.SuperDom.SuperDom).priceLadder1.PriceLadderRows = (component as VeltaLia.Gui.SuperDom.SuperDom).priceLadder1.PriceLadderRows - 1;

                component = FindComponent("MarketAnalyzer-6a5781991cbb4d5b871732c701f1a20a");
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Location = new System.Drawing.Point(width, 0);
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Size = new System.Drawing.Size(width - domWidth, height);

                component = FindComponent("ChartForm-694244e64dbb45039b4bb14e2dc79e15");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(width, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width - domWidth, 2 * height);
            }

            #endregion
            #region FX Workspace
            else if (currentWorkspace == "Default FX.xml")
            {
                int height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 3;
                int width  = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2;

                (component as System.Windows.Forms.Form).Location = new System.Drawing.Point(0, 0);
                (component as System.Windows.Forms.Form).Size = new System.Drawing.Size(width, height);

                component = FindComponent("ChartForm-b4ab20788cdf4318bd27909f78604e46");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(0, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);

                component = FindComponent("MarketAnalyzer-b5fdb5da138c4cb4bddacbc57971f610");
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Location = new System.Drawing.Point(width, 0);
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Size = new System.Drawing.Size(width, height);

                component = FindComponent("ChartForm-694244e64dbb45039b4bb14e2dc79e15");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(width, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);
            }

            #endregion
            #region Multi-Asset Workspace
            else if (currentWorkspace == "Default Multi-Asset.xml")
            {
                int height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / 3;
                int width  = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2;

                (component as System.Windows.Forms.Form).Location = new System.Drawing.Point(0, 0);
                (component as System.Windows.Forms.Form).Size = new System.Drawing.Size(width, height);

                component = FindComponent("ChartForm-b4ab20788cdf4318bd27909f78604e46");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(0, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width, 2 * height);

                component = FindComponent("SuperDom-e43e8d42ef3140d49781dbb3b60ff920");
                int domWidth = (component as VeltaLia.Gui.SuperDom.SuperDom).Size.Width;

                (component as VeltaLia.Gui.SuperDom.SuperDom).Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - domWidth, 0);
                while ((component as VeltaLia.Gui.SuperDom.SuperDom).Size.Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                    (component as VeltaLia.Gui.SuperDom.SuperDom).priceLadder1.PriceLadderRows = (component as VeltaLia.Gui.SuperDom.SuperDom).priceLadder1.PriceLadderRows - 1;

                component = FindComponent("MarketAnalyzer-6a5781991cbb4d5b871732c701f1a20a");
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Location = new System.Drawing.Point(width, 0);
                (component as VeltaLia.MarketAnalyzer.MarketAnalyzer).Size = new System.Drawing.Size(width - domWidth, height);

                component = FindComponent("ChartForm-694244e64dbb45039b4bb14e2dc79e15");
                (component as VeltaLia.Gui.Chart.ChartForm).Location = new System.Drawing.Point(width, height);
                (component as VeltaLia.Gui.Chart.ChartForm).Size = new System.Drawing.Size(width - domWidth, 2 * height);
            }
            #endregion
        }
        #region Event handlers (member, delegates)

        /// <summary>
        /// Runs when the user closes a form that is still bound. Its element is removed from the
        /// in-memory document so the next open does not recreate it; the file itself changes only
        /// when the workspace is saved.
        /// </summary>
        private void OnFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) {
            if (disposed) return;

            try {
                // The chain of null checks guards against a document without Forms or without this
                // form's element. The catch covers anything else.
                if (Document[VeltaLia.Cbi.Globals.ProductName] != null &&
                    Document[VeltaLia.Cbi.Globals.ProductName]["Forms"] != null &&
                    Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId] != null) Document[VeltaLia.Cbi.Globals.ProductName]["Forms"].RemoveChild(Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId]);
            } catch{}

            // Dispose would also unregister the component through the Component setter. Doing it
            // here first keeps the table correct even though the form is about to go away.
            lock (component2WorkspaceOption) if (component2WorkspaceOption.Contains(Component)) component2WorkspaceOption.Remove(Component);
            ((System.Windows.Forms.Form)component).FormClosed -= new System.Windows.Forms.FormClosedEventHandler(OnFormClosed);
            Dispose();
        }
        /// <summary>
        /// Hooked to the host form's FormClosing in the Component setter. Reading Root creates the
        /// Grids element and this grid's element if needed, and the grid saves its state there
        /// before the options are disposed.
        /// </summary>
        private void OnNTGridHandleDestroyed(object sender, System.EventArgs e) {
            if (disposed) return;
            component.Save(Document, Root);
            Dispose();
        }
        /// <summary>
        /// The license log entry is written once per process, guarded by the static logged flag.
        /// </summary>
        private static void OnSwitchWorkspace(object sender, System.EventArgs e) {
            if (!logged) {
                VeltaLia.Cbi.License.Log("Workspaces");
                logged = true;
            }
            // The file path is rebuilt from the menu text, for example "FX" becomes the user data
            // folder plus workspaces\FX.xml.
            SwitchWorkspace(VeltaLia.Cbi.Core.UserDataDir + @"workspaces\" + (sender as System.Windows.Forms.ToolStripMenuItem).Text + ".xml", true);
        }

        /// <summary>
        /// Opens a workspace file and makes it current. On the first open the forms stored in it
        /// are created by reflection; later, singleton forms are restored, the menu entry is added,
        /// and the strategies are loaded. It returns false when the file is rejected or form
        /// creation fails.
        /// </summary>
        public static bool OpenWorkspace(string filename, bool restoreSingletomForms) {
            bool exists = false;
            string workspaceName = (new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty);

            string oldCurrentFilename = currentFilename;
            // currentFilename must point at the new file before the compatibility check, because
            // IsCurrentWorkspaceNT7 and GetCurrentDocument read it.
            currentFilename = filename;

            if (!IsCurrentWorkspaceNT7()) {
                lock (filename2Document) {
                    // On rejection the document cached by the check is dropped and the previous
                    // current file is restored, so the workspace set is as it was before the call.
                    if (filename2Document.ContainsKey(currentFilename)) filename2Document.Remove(currentFilename);
                }
                currentFilename = oldCurrentFilename;

                VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs(string.Format("Unable to open workspace '{0}'. Workspaces made from versions prior to VeltaLia 7 are incompatible and need to be remade.", filename), VeltaLia.Cbi.LogLevel.Alert));
                return false;
            }
            // With no main menu yet, the control center form is created from its entry in the
            // hidden workspaces document. The assembly is looked up by the stored name and the
            // form is built with its parameterless constructor.
            if (Globals.MainMenu == null)
            {
                try {
                    System.Xml.XmlDocument document = GetWorkspacesDocument();
                    if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"] != null)
                    foreach (System.Xml.XmlNode node in document[VeltaLia.Cbi.Globals.ProductName]["Forms"]) {
                        // Only the control center entry is used here; the first one found is
                        // created and the loop stops.
                        if (node["Class"].InnerText != "VeltaLia.Gui.ControlCenterForm") continue;
                        System.Reflection.Assembly assembly = VeltaLia.Cbi.Globals.Assemblies[node["Assembly"].InnerText];
                        System.Windows.Forms.Form instance = (System.Windows.Forms.Form)assembly.CreateInstance(node["Class"].InnerText, false, System.Reflection.BindingFlags.CreateInstance, null, new object[0], null, new object[0]);
                        instance.Show();
                        break;
                    }
                } catch {
                    VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Your hidden '_Workspaces' workspace is corrupted and could not be restored. A new '_Workspaces' workspace has been created however you have unfortunately lost your prior settings for this workspace."));
                    return false;
                }
            }

            // If the main menu still does not exist, the control center is created from the
            // ProductName assembly with default placement.
            if (Globals.MainMenu == null)
            {
                System.Xml.XmlDocument document = GetWorkspacesDocument();

                System.Reflection.Assembly assembly2 = VeltaLia.Cbi.Globals.Assemblies[VeltaLia.Cbi.Globals.ProductName];
                System.Windows.Forms.Form instance2 = (System.Windows.Forms.Form)assembly2.CreateInstance("VeltaLia.Gui.ControlCenterForm", false, System.Reflection.BindingFlags.CreateInstance, null, new object[0], null, new object[0]);
                if (instance2 is IWorkspacePersistance) {
                    WorkspaceOptions workspaceOptions = ((IWorkspacePersistance)instance2).WorkspaceOptions;
                    if (((IWorkspacePersistance)instance2).WorkspaceOptions != null) {
                        try {
                            // Removing the stored element before binding fresh options means the
                            // new options find no stored geometry. The options the form's
                            // constructor made are disposed so only one entry stays registered.
                            if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId] != null) document[VeltaLia.Cbi.Globals.ProductName]["Forms"].RemoveChild(document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId]);
                        } catch{}
                        ((IWorkspacePersistance)instance2).WorkspaceOptions.Dispose();
                    }
                    ((IWorkspacePersistance)instance2).WorkspaceOptions = new WorkspaceOptions(workspaceOptions.PersistanceId, (IWorkspacePersistance)instance2);
                }
                instance2.Show();
            }

            // Is the workspace already listed in the menu?
            for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                // A workspace already listed in the menu counts as open: its forms are not created
                // again, and only singleton restore, the menu and the strategies are handled.
                if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i].Text == workspaceName) {
                            exists = true;
                            break;
                        }
            }

            if (!exists) {
                // Open....
                try {
                    // The hidden workspace reads from the shared document; every other workspace
                    // reads the current workspace's document.
                    System.Xml.XmlDocument document = workspaceName == "_Workspaces" ? GetWorkspacesDocument() : GetCurrentDocument();
                    System.Collections.ArrayList removeForms = new System.Collections.ArrayList();

                    /*********** Instrument expiry dates  *************/
                    if (VeltaLia.Cbi.Globals.GettingConnected == true)
                    {

                        // For the built-in default workspaces, the stored instrument names are
                        // rewritten to the next expiry before any form is created, so charts, DOM
                        // and analyzer open on the current contract. The element paths are fixed,
                        // and a missing element throws into the outer catch, which returns false.
                        if (workspaceName == "Default End of Day")
                        {
                            System.Xml.XmlElement barsDataElement =  document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-b4ab20788cdf4318bd27909f78604e46"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-ea0a7cec9d2440c5a9128d05106dc670"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-694244e64dbb45039b4bb14e2dc79e15"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);
                        }

                        else if (workspaceName == "Default Futures")
                        {
                            System.Xml.XmlElement barsDataElement =  document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-b4ab20788cdf4318bd27909f78604e46"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["SuperDom-e43e8d42ef3140d49781dbb3b60ff920"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-694244e64dbb45039b4bb14e2dc79e15"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["MarketAnalyzer-6a5781991cbb4d5b871732c701f1a20a"];
                            // Each analyzer row stores its instrument name in a Column element.
                            foreach (System.Xml.XmlElement element in barsDataElement["Instruments"].ChildNodes ) {
                                element["Column"].InnerText = UpdateExpiry(element["Column"].InnerText);
                            }

                        }

                        else if (workspaceName == "Default FX")
                        {
                            System.Xml.XmlElement barsDataElement =  document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-b4ab20788cdf4318bd27909f78604e46"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-694244e64dbb45039b4bb14e2dc79e15"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["MarketAnalyzer-b5fdb5da138c4cb4bddacbc57971f610"];
                            foreach (System.Xml.XmlElement element in barsDataElement["Instruments"].ChildNodes ) {
                                element["Column"].InnerText = UpdateExpiry(element["Column"].InnerText);
                            }
                        }

                        else if (workspaceName == "Default Multi-Asset")
                        {
                            System.Xml.XmlElement barsDataElement =  document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-b4ab20788cdf4318bd27909f78604e46"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["SuperDom-e43e8d42ef3140d49781dbb3b60ff920"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["ChartForm-694244e64dbb45039b4bb14e2dc79e15"]["Bars"]["Bars0"]["Bars"]["BarsData"];
                            barsDataElement["Instrument"].InnerText = UpdateExpiry(barsDataElement["Instrument"].InnerText);

                            barsDataElement = document[VeltaLia.Cbi.Globals.ProductName]["Forms"]["MarketAnalyzer-6a5781991cbb4d5b871732c701f1a20a"];
                            foreach (System.Xml.XmlElement element in barsDataElement["Instruments"].ChildNodes ) {
                                element["Column"].InnerText = UpdateExpiry(element["Column"].InnerText);
                            }
                        }
                    }

                    // Order....
                    if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"] != null) {
                        // First pass: empty form elements are queued for removal, because a node
                        // list cannot be changed while it is being enumerated. If there is no main
                        // form, the control center is created first. Any failure in this pass
                        // makes OpenWorkspace return false.
                        foreach (System.Xml.XmlNode node in document[VeltaLia.Cbi.Globals.ProductName]["Forms"]) {
                            try {
                                if (node.ChildNodes.Count == 0) removeForms.Add(node);
                                else if (Globals.MainForm == null && node["Class"].InnerText == "VeltaLia.Gui.ControlCenterForm") {
                                        // The control center's options are rebound under this
                                        // element's name (node.Name), so it restores the geometry
                                        // stored in this element.
                                        System.Reflection.Assembly assembly2 = VeltaLia.Cbi.Globals.Assemblies[node["Assembly"].InnerText];
                                        System.Windows.Forms.Form instance2 = (System.Windows.Forms.Form)assembly2.CreateInstance(node["Class"].InnerText, false, System.Reflection.BindingFlags.CreateInstance, null, new object[0], null, new object[0]);
                                        if (instance2 is IWorkspacePersistance) {
                                            WorkspaceOptions workspaceOptions = ((IWorkspacePersistance)instance2).WorkspaceOptions;
                                            if (((IWorkspacePersistance)instance2).WorkspaceOptions != null) {
                                                try {
                                                    if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId] != null) document[VeltaLia.Cbi.Globals.ProductName]["Forms"].RemoveChild(document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId]);
                                                } catch{}
                                                ((IWorkspacePersistance)instance2).WorkspaceOptions.Dispose();
                                            }
                                            ((IWorkspacePersistance)instance2).WorkspaceOptions = new WorkspaceOptions(node.Name, (IWorkspacePersistance)instance2);
                                        }
                                        instance2.Show();
                                    }
                            } catch {return false;}
                        }
                    }

                    // Empty elements are removed after the loop, so the restore pass below never
                    // tries to build a form without a Class.
                    if (removeForms.Count > 0) {
                        foreach (System.Xml.XmlNode node in removeForms) document[VeltaLia.Cbi.Globals.ProductName]["Forms"].RemoveChild(node);
                    }

                    // Restore....
                    if (Globals.MainForm == null && Globals.MainFormCreator != null) Globals.MainFormCreator();
                    // Second pass: MainFormCreator runs before this loop if no main form exists
                    // yet. Then every stored form except recorder, server and control-center forms
                    // is created by reflection from its Assembly and Class elements.
                    if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"] != null) {
                        foreach (System.Xml.XmlNode node in document[VeltaLia.Cbi.Globals.ProductName]["Forms"]) {
                            try {
                                if (node["Class"].InnerText == (typeof(VeltaLia.Server.Recorder)).FullName || node["Class"].InnerText == (typeof(VeltaLia.Server.ServerControlCenter)).FullName) continue;
                                if (node["Class"].InnerText == "VeltaLia.Gui.ControlCenterForm") continue;

                                System.Reflection.Assembly assembly2 = VeltaLia.Cbi.Globals.Assemblies[node["Assembly"].InnerText];
                                System.Windows.Forms.Form instance2 = (System.Windows.Forms.Form)assembly2.CreateInstance(node["Class"].InnerText, false, System.Reflection.BindingFlags.CreateInstance, null, new object[0], null, new object[0]);

                                if (instance2 is IWorkspacePersistance) {
                                    // The options the form's constructor created are disposed, and
                                    // any element under their ID is removed, before options named
                                    // after this element are bound.
                                    WorkspaceOptions workspaceOptions = ((IWorkspacePersistance)instance2).WorkspaceOptions;
                                    if (workspaceOptions != null) {
                                        try {
                                            if (document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId] != null) document[VeltaLia.Cbi.Globals.ProductName]["Forms"].RemoveChild(document[VeltaLia.Cbi.Globals.ProductName]["Forms"][workspaceOptions.PersistanceId]);
                                        } catch{}
                                        workspaceOptions.Dispose();
                                    }
                                    // A missing or non-numeric ZOrder leaves 0, which
                                    // GetFreeZOrder later maps below all positive keys.
                                    int zOrder = 0;
                                    try {
                                        zOrder = System.Convert.ToInt32(node["ZOrder"].InnerText);
                                    } catch {}

                                    // Binding through the constructor runs the Component setter,
                                    // which registers the form and restores its location, size and
                                    // state.
                                    workspaceOptions = new WorkspaceOptions(node.Name, (IWorkspacePersistance)instance2);
                                    workspaceOptions.ZOrder = zOrder;

                                    ((IWorkspacePersistance)instance2).WorkspaceOptions = workspaceOptions;
                                }
                            } catch (System.Exception ex) {System.Diagnostics.Trace.WriteLine("ERROR: Failed to restore form '" + node["Class"].InnerText + "': " + ex.Message);}
                        }
                    }

                    // The default layout is applied on the next idle, after the newly created
                    // forms have been processed by the message loop.
                    if (VeltaLia.Cbi.Globals.GettingConnected) System.Windows.Forms.Application.Idle += new System.EventHandler(OnApplicationIdle);
                }catch {return false;}
            }

            #region Singleton
            // Singleton forms are restored from the newly current document, even when the
            // workspace was already open.
            if (restoreSingletomForms) {
                foreach (System.Windows.Forms.Form form in SingletonForms) RestoreSingletonForm(GetCurrentDocument(), form, false);
            }
            #endregion
            if (Globals.MainMenu != null) {
                bool existing = false;
                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i].Text == workspaceName) {
                                existing = true;
                                break;
                            }
                }
                if (!existing) AddMenuItem(workspaceName);
            }

            // Tells the strategy grid to load the strategies stored for this workspace name.
            if (VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.LoadStrategiesByWorkspace(workspaceName);
            return true;
        }
        /// <summary>
        /// Returns the bare names of the loaded workspaces, in sorted path order.
        /// </summary>
        internal static string[] OpenWorkspaces {
            get {
                System.Collections.ArrayList files = new System.Collections.ArrayList();
                foreach (string filename in filename2Document.Keys) files.Add((new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty));

                string[] workspaceList = new string[files.Count];
                files.CopyTo(workspaceList);
                return workspaceList;
            }
        }
        /// <summary>
        /// Used as an XML element name under Forms or Grids, so it must be a valid XML name;
        /// CreateElement throws for anything else.
        /// </summary>
        public string PersistanceId {
            get {
                return persistanceId;
            }
            set {
                persistanceId = value;
            }
        }
        /// <summary>
        /// Applies a singleton form's stored state from SingletonForms, in the element named by the
        /// form's short type name. It first hides the form when it was saved hidden, then applies
        /// location and size, then applies the window state and shows the form. sizeLocationOnly
        /// restricts it to location and size.
        /// </summary>
        internal static void RestoreSingletonForm(System.Xml.XmlDocument document, System.Windows.Forms.Form form, bool sizeLocationOnly) {
            if (form == null) return;
            // These three forms are always kept in the shared workspaces document, whatever
            // document is passed in.
            if (form.GetType().FullName == "VeltaLia.Data.ReplayControlCenter" || form.GetType().FullName == "VeltaLia.Data.SimulationControlCenter" || form.GetType().FullName == "VeltaLia.Mbt.NavigatorForm") document = GetWorkspacesDocument();
            try {
                if (!sizeLocationOnly) {
                    try {
                        // An empty stored WindowState means the form was hidden when saved (see
                        // SaveSingletonForm). When the form has no stored entry, the indexer chain
                        // throws and the catch hides the form.
                        if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"] != null && document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"].InnerText.Length == 0 && form.GetType().FullName != "VeltaLia.Data.ReplayControlCenter" && form.GetType().FullName != "VeltaLia.Data.SimulationControlCenter" && form.GetType().FullName != "VeltaLia.Mbt.NavigatorForm") form.Hide();
                    } catch {form.Hide();}
                }
                // Missing elements are created so the lookups below can index into them. The
                // created elements are empty, so nothing is applied.
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"] == null) document[VeltaLia.Cbi.Globals.ProductName].AppendChild(document.CreateElement("SingletonForms"));
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"].AppendChild(document.CreateElement(form.GetType().Name));
                string[] coords = null;
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Location"] != null) {
                    coords = document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Location"].InnerText.Split(';');
                    form.Location = new System.Drawing.Point(System.Convert.ToInt32(coords[0], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToInt32(coords[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Size"] != null) {
                    coords = document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Size"].InnerText.Split(';');
                    form.Size = new System.Drawing.Size(System.Convert.ToInt32(coords[0], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToInt32(coords[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                if (!sizeLocationOnly) {
                    try {
                        // A non-empty state is parsed by enum name and applied. Except for the
                        // three shared forms, the form is also shown.
                        if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"] != null && document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"].InnerText.Length > 0) {
                                form.WindowState = (System.Windows.Forms.FormWindowState)System.Enum.Parse(typeof(System.Windows.Forms.FormWindowState), document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"].InnerText);
                                if (form.GetType().FullName != "VeltaLia.Data.ReplayControlCenter" && form.GetType().FullName != "VeltaLia.Data.SimulationControlCenter" && form.GetType().FullName != "VeltaLia.Mbt.NavigatorForm") form.Show();
                            }
                    } catch {form.Hide();}
                }
                // Always-on-top and link colour apply only to a visible alert window; any failure
                // reaches the outer catch, which hides the form.
                if (!sizeLocationOnly && form.Visible && form == Globals.AlertWindow) {
                    try {
                        form.TopMost = System.Convert.ToBoolean(document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"].InnerText);
                    } catch {}
                    ((VeltaLia.Gui.AlertWindow)form).linkButton.Color = VeltaLia.Gui.Design.SerializableColor.FromString(document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["LinkColor"].InnerText);
                } else if (!sizeLocationOnly && form.Visible && form == Globals.ChartDataBox) {
                    // This line sits outside an inner try, so a missing AlwaysOnTop element sends
                    // control to the outer catch, which hides the data box.
                    form.TopMost = System.Convert.ToBoolean(document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"].InnerText);
                    try {
                        Globals.ChartDataBox.autoSize = System.Convert.ToBoolean(document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["DataBoxAutoSize"].InnerText);
                    } catch {}
                }
            }catch{form.Hide();}
        }

        /// <summary>
        /// Returns this component's element, creating the Forms or Grids element and the element
        /// named by PersistanceId if they are missing, so reading it can change the document. It
        /// returns null for components that are neither forms nor NTGrid2. The ProductName root
        /// must already exist.
        /// </summary>
        public System.Xml.XmlElement Root {
            get {
                lock (this) {
                    if (component is System.Windows.Forms.Form) {
                        if (Document[VeltaLia.Cbi.Globals.ProductName]["Forms"] == null) Document[VeltaLia.Cbi.Globals.ProductName].AppendChild(Document.CreateElement("Forms"));
                        if (Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId] == null) Document[VeltaLia.Cbi.Globals.ProductName]["Forms"].AppendChild(Document.CreateElement(PersistanceId));
                        return Document[VeltaLia.Cbi.Globals.ProductName]["Forms"][PersistanceId];
                    } else if (component is VeltaLia.Gui.Grid.NTGrid2) {
                        if (Document[VeltaLia.Cbi.Globals.ProductName]["Grids"] == null) Document[VeltaLia.Cbi.Globals.ProductName].AppendChild(Document.CreateElement("Grids"));
                        if (Document[VeltaLia.Cbi.Globals.ProductName]["Grids"][PersistanceId] == null) Document[VeltaLia.Cbi.Globals.ProductName]["Grids"].AppendChild(Document.CreateElement(PersistanceId));
                        return Document[VeltaLia.Cbi.Globals.ProductName]["Grids"][PersistanceId];
                    } else return null;
                }
            }
        }
        /// <summary>
        /// Saves all loaded workspaces and rewrites _Workspaces.xml. When confirm is true, the user
        /// is asked per workspace; a false return means the user cancelled, and workspaces already
        /// handled stay saved.
        /// </summary>
        internal static bool SaveAll(bool confirm) {
            // Singleton forms are written into the current workspace's document before any file is
            // saved.
            foreach (System.Windows.Forms.Form form in SingletonForms) SaveSingletonForm(GetCurrentDocument(), form, false);

            System.Xml.XmlDocument workspacesDocument = GetWorkspacesDocument();
            // The Workspaces list is rebuilt from scratch on every save.
            if (workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["Workspaces"] != null) workspacesDocument[VeltaLia.Cbi.Globals.ProductName].RemoveChild(workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["Workspaces"]);
            workspacesDocument[VeltaLia.Cbi.Globals.ProductName].AppendChild(workspacesDocument.CreateElement("Workspaces"));
            // Merges the documents referenced by registered components with the cached ones; for
            // each file the first document found is kept. The SortedList fixes the order in which
            // workspaces are prompted and listed.
            System.Collections.SortedList fname2doc = new System.Collections.SortedList();
            lock (component2WorkspaceOption) {
                foreach (System.Collections.DictionaryEntry cnodEntry in component2WorkspaceOption) {
                    if (!fname2doc.Contains((cnodEntry.Value as WorkspaceOptions).WorkspaceFilename)) fname2doc.Add((cnodEntry.Value as WorkspaceOptions).WorkspaceFilename, (cnodEntry.Value as WorkspaceOptions).Document);
                }
            }
            foreach (System.Collections.DictionaryEntry fname2docEntry in filename2Document) {
                if (!fname2doc.Contains(fname2docEntry.Key)) fname2doc.Add(fname2docEntry.Key, fname2docEntry.Value);
            }
            // Ignore makes the first workspace prompt. OK without confirmation means every
            // workspace is saved silently.
            System.Windows.Forms.DialogResult result = confirm ? System.Windows.Forms.DialogResult.Ignore : System.Windows.Forms.DialogResult.OK;
            string activeWorkspace = string.Empty;
            bool currentWorkspaceSaved = false;
            bool currentWorkspaceListed = false;

            foreach (System.Collections.DictionaryEntry entry in fname2doc) {
                System.IO.FileInfo otherWorkspace = null;
                try{otherWorkspace = new System.IO.FileInfo((string)entry.Key);}
                catch(System.Exception ex) { System.Diagnostics.Trace.WriteLine("ERROR: Gui.WorkspaceOptions.ApplicationExit: entry.Key='" + entry.Key + "': " + ex.Message); continue; }

                string workspaceName = otherWorkspace.Name.Replace(".xml", string.Empty);
                if (workspaceName != "_Workspaces")     {
                            // Yes, No or Ignore lead to another prompt for the next workspace. An
                            // OK or Abort answer stops prompting, and the remaining workspaces are
                            // all saved (OK) or all skipped (Abort).
                            if (result != System.Windows.Forms.DialogResult.OK && result != System.Windows.Forms.DialogResult.Abort)        {
                                WorkspaceSaveConfirm confirmation = new WorkspaceSaveConfirm();
                                confirmation.lblText.Text = "Do you want to save workspace '" + workspaceName + "'?";
                                result = confirmation.ShowDialog();
                            }
                        }

                if (result == System.Windows.Forms.DialogResult.Cancel) return false;

                // The hidden workspace is always saved. Others are saved on OK or Yes: each bound
                // form writes itself through SaveForm, each bound grid through its Save into Root,
                // and then the document is written to its file.
                if (workspaceName == "_Workspaces" || result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes) {
                    lock (component2WorkspaceOption) {
                        foreach (System.Collections.DictionaryEntry componentEntry in component2WorkspaceOption) {
                            if ((componentEntry.Value as WorkspaceOptions).WorkspaceFilename != (string)entry.Key) continue;
                            if (componentEntry.Key is System.Windows.Forms.Form)                    (componentEntry.Value as WorkspaceOptions).SaveForm();
                            else if (componentEntry.Key is VeltaLia.Gui.Grid.NTGrid2)            (componentEntry.Key as VeltaLia.Gui.Grid.NTGrid2).Save((componentEntry.Value as WorkspaceOptions).Document, (componentEntry.Value as WorkspaceOptions).Root);
                                }
                    }
                    (entry.Value as System.Xml.XmlDocument).Save((string)entry.Key);

                    if (VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.SavedWorkspace(workspaceName);
                }

                // ClosedWorkspace is sent for every workspace, saved or not.
                if (VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.ClosedWorkspace(workspaceName);
                // Global chart objects are saved once, at the first ordinary workspace that is
                // saved.
                if (workspaceName != "_Workspaces" && !currentWorkspaceSaved && (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)) {
                    VeltaLia.Gui.Chart.ChartControl.SaveGlobalChartObjects();
                    currentWorkspaceSaved = true;
                }

                // Only files that exist on disk after saving are listed, so a new workspace the
                // user declined to save is left out.
                if (workspaceName != "_Workspaces" && System.IO.File.Exists((string)entry.Key))
                {
                    System.Xml.XmlElement workspace = workspacesDocument.CreateElement("Workspace");
                    workspace.InnerText = otherWorkspace.Name;
                    workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["Workspaces"].AppendChild(workspace);

                    if (activeWorkspace.Length == 0) activeWorkspace = (string)entry.Key;
                    if ((string)entry.Key == currentFilename) currentWorkspaceListed = true;
                }
            }

            if (workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["ActiveWorkspace"] == null) workspacesDocument[VeltaLia.Cbi.Globals.ProductName].AppendChild(workspacesDocument.CreateElement("ActiveWorkspace"));
            // ActiveWorkspace is the current file if it was listed, else the first listed file,
            // else the current file anyway. For example, if the current Untitled3.xml was declined
            // and never written, the first listed workspace becomes active.
            workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["ActiveWorkspace"].InnerText = (new System.IO.FileInfo(currentWorkspaceListed || activeWorkspace.Length == 0 ? currentFilename : activeWorkspace)).Name;

            // The XmlSerializers list is rebuilt from the serializer types in use. The touched
            // list drops duplicate type names.
            if (workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["XmlSerializers"] != null) workspacesDocument[VeltaLia.Cbi.Globals.ProductName].RemoveChild(workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["XmlSerializers"]);
            workspacesDocument[VeltaLia.Cbi.Globals.ProductName].AppendChild(workspacesDocument.CreateElement("XmlSerializers"));
            System.Collections.ArrayList touched = new System.Collections.ArrayList();
            foreach (System.Type type in VeltaLia.Cbi.XmlSerializerDictionary.Serializers.Used) {
                System.Xml.XmlElement node = workspacesDocument.CreateElement("XmlSerializer");
                node.InnerText = type.FullName;
                if (!touched.Contains(node.InnerText)) {
                    touched.Add(node.InnerText);
                    workspacesDocument[VeltaLia.Cbi.Globals.ProductName]["XmlSerializers"].AppendChild(node);
                }
            }

            workspacesDocument.Save(VeltaLia.Cbi.Core.UserDataDir + @"workspaces\_Workspaces.xml");
            return true;
        }
        /// <summary>
        /// Writes a bound form's state into its element. component.Save goes first, and then the
        /// geometry, z-order, and the Assembly and Class elements that OpenWorkspace uses to
        /// recreate the form by reflection.
        /// </summary>
        private void SaveForm() {
            component.Save(Document, Root);
            if (Root["Assembly"]    == null)    Root.AppendChild(Document.CreateElement("Assembly"));
            if (Root["Class"]       == null)    Root.AppendChild(Document.CreateElement("Class"));
            if (Root["WindowState"] == null)    Root.AppendChild(Document.CreateElement("WindowState"));

            System.Drawing.Size size = ((System.Windows.Forms.Form)component).Size;
            // Location is skipped while the form is minimized, so the last stored on-screen
            // position is kept.
            if (((System.Windows.Forms.Form)component).WindowState != System.Windows.Forms.FormWindowState.Minimized) {
                if (Root["Location"] == null) Root.AppendChild(Document.CreateElement("Location"));
                Root["Location"].InnerText = ((System.Windows.Forms.Form)component).Location.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + ((System.Windows.Forms.Form)component).Location.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            // Size is written only in the Normal state, so a maximized form keeps its stored
            // restore size.
            if (((System.Windows.Forms.Form)component).WindowState == System.Windows.Forms.FormWindowState.Normal) {
                if (Root["Size"] == null) Root.AppendChild(Document.CreateElement("Size"));
                Root["Size"].InnerText = ((System.Windows.Forms.Form)component).Size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + ((System.Windows.Forms.Form)component).Size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if (Root["ZOrder"] == null) Root.AppendChild(Document.CreateElement("ZOrder"));
            Root["ZOrder"].InnerText = GetMyZOrder((System.Windows.Forms.Form)component).ToString(System.Globalization.CultureInfo.InvariantCulture);

            Root["Assembly"].InnerText    = component.GetType().Assembly.GetName().Name;
            Root["Class"].InnerText    = component.GetType().FullName;
            // Stored by enum name, for example "Normal", which the Component setter parses back
            // with Enum.Parse.
            Root["WindowState"].InnerText = ((System.Windows.Forms.Form)component).WindowState.ToString();
        }
        /// <summary>
        /// Writes a singleton form's state into SingletonForms, in the element named by the form's
        /// short type name. Location, size and state follow the same rules as SaveForm. An empty
        /// WindowState records that the form was hidden.
        /// </summary>
        internal static void SaveSingletonForm(System.Xml.XmlDocument document, System.Windows.Forms.Form form, bool sizeLocationOnly) {
            if (form == null) return;
            // Reading Handle on a disposed form throws ObjectDisposedException, and such a form is
            // skipped.
            try{System.IntPtr handle = form.Handle;} catch(System.ObjectDisposedException){return;}
            if (form.GetType().FullName == "VeltaLia.Data.ReplayControlCenter" || form.GetType().FullName == "VeltaLia.Data.SimulationControlCenter" || form.GetType().FullName == "VeltaLia.Mbt.NavigatorForm") document = GetWorkspacesDocument();
            // The ProductName root is created if it is missing, so a document that has never been
            // loaded can still take singleton data.
            if (document[VeltaLia.Cbi.Globals.ProductName] == null) document.AppendChild(document.CreateElement(VeltaLia.Cbi.Globals.ProductName));
            if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"] == null) document[VeltaLia.Cbi.Globals.ProductName].AppendChild(document.CreateElement("SingletonForms"));
            if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"].AppendChild(document.CreateElement(form.GetType().Name));
            if (form.WindowState != System.Windows.Forms.FormWindowState.Minimized) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Location"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("Location"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Location"].InnerText = form.Location.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + form.Location.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            if (form.WindowState == System.Windows.Forms.FormWindowState.Normal) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Size"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("Size"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["Size"].InnerText = form.Size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + form.Size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            if (!sizeLocationOnly) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["ZOrder"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("ZOrder"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["ZOrder"].InnerText = GetMyZOrder(form).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            if (!sizeLocationOnly) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("WindowState"));
                // RestoreSingletonForm treats this empty value as "keep hidden".
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["WindowState"].InnerText = form.Visible ? form.WindowState.ToString() : string.Empty;
            }
            if (!sizeLocationOnly && form == Globals.AlertWindow) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("AlwaysOnTop"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"].InnerText = form.TopMost.ToString();

                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["LinkColor"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("LinkColor"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["LinkColor"].InnerText = VeltaLia.Gui.Design.SerializableColor.ToString(((VeltaLia.Gui.AlertWindow)form).linkButton.Color);
            } else if (!sizeLocationOnly && form == Globals.ChartDataBox) {
                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("AlwaysOnTop"));
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["AlwaysOnTop"].InnerText = form.TopMost.ToString();

                if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["DataBoxAutoSize"] == null) document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name].AppendChild(document.CreateElement("DataBoxAutoSize"));
                bool autoSize = Globals.ChartDataBox.autoSize;
                document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["DataBoxAutoSize"].InnerText = autoSize.ToString();
            }
        }

        /// <summary>
        /// Saves the workspace at filename into asFilename and makes asFilename current. A plain
        /// save passes the same path twice. Its forms and grids are rebound to the target document,
        /// the file is written, and the menu, title bar and strategy grid are updated.
        /// workspaceName holds the target name and newWorkspaceName holds the source name.
        /// </summary>
        public static void SaveWorkspaceAs(string filename, string asFilename) {
            currentFilename = asFilename;
            // An existing target file is deleted first. If that fails, the user sees the error and
            // nothing is written.
            if (System.IO.File.Exists(asFilename)) {
                try
                {
                    System.IO.File.Delete(asFilename);
                } catch (System.Exception exc) {
                    System.Windows.Forms.MessageBox.Show("Unable to overwrite existing workspace file '" + asFilename + "': " + exc.Message, "Workspace", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }
            }

            string workspaceName = (new System.IO.FileInfo(asFilename)).Name.Replace(".xml", string.Empty);
            string newWorkspaceName = (new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty);

            // GetCurrentDocument now resolves to the target path, so singleton forms are written
            // into the target document, which is loaded or created here.
            foreach (System.Windows.Forms.Form form in SingletonForms) SaveSingletonForm(GetCurrentDocument(), form, false);

            lock (component2WorkspaceOption) {
                foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) {
                    WorkspaceOptions workspaceOptions = entry.Value as WorkspaceOptions;
                    if (workspaceOptions.WorkspaceFilename != filename) continue;

                    // Each component of the source file is moved to the target document and file
                    // and then saved there, so after a Save As those forms belong to the new
                    // workspace.
                    workspaceOptions.document = GetDocumentByFilename(asFilename, true);
                    workspaceOptions.workspaceFilename = asFilename;
                    if (entry.Key is System.Windows.Forms.Form) workspaceOptions.SaveForm();
                    else if (entry.Key is VeltaLia.Gui.Grid.NTGrid2) (entry.Key as VeltaLia.Gui.Grid.NTGrid2).Save(workspaceOptions.Document, workspaceOptions.Root);
                }
            }
            GetCurrentDocument().Save(asFilename);

            // When the names differ, the source is dropped from the cache so it no longer counts
            // as open; its file on disk is kept.
            if (workspaceName != newWorkspaceName) lock (filename2Document) if (filename2Document.Contains(filename)) filename2Document.Remove(filename);

            VeltaLia.Gui.Chart.ChartControl.SaveGlobalChartObjects();
            // The source entry is removed and the target added only if missing. On a plain save
            // this moves the entry to the end of the list. Then only the target entry is checked.
            if (Globals.MainMenu != null) {
                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i].Text == newWorkspaceName) {
                        ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.RemoveAt(i);
                        break;
                    }
                }

                bool existing = false;
                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i].Text == workspaceName) {
                        existing = true;
                        break;
                    }
                }
                if (!existing) AddMenuItem(workspaceName);

                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] as System.Windows.Forms.ToolStripMenuItem).Checked = (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] as System.Windows.Forms.ToolStripMenuItem).Text == workspaceName;
                }
            }
            if (Globals.MainForm != null) {
                    // Cuts the title before " - " and appends the workspace name. For example,
                    // "App - Untitled1" has '-' at index 4, keeps "App", and becomes "App -
                    // Trading".
                    if (Globals.MainForm.Text.IndexOf('-') > 1) Globals.MainForm.Text = Globals.MainForm.Text.Substring(0, Globals.MainForm.Text.IndexOf('-') - 1);
                    Globals.MainForm.Text += " - " + workspaceName;
                }

            // Renames the workspace in the strategy grid only on a Save As to another name, then
            // marks it saved.
            if (VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid != null) {
                if (workspaceName != newWorkspaceName) VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.RenameWorkspace(newWorkspaceName, workspaceName);
                VeltaLia.Strategy.StrategyGridDisplay.StrategyGrid.SavedWorkspace(workspaceName);
            }
        }
        /// <summary>
        /// Records the form's current z-order both in its element and in the ZOrder field, which
        /// SwitchWorkspace uses to order forms.
        /// </summary>
        internal void SaveZOrder() {
            if (Root["ZOrder"] == null) Root.AppendChild(Document.CreateElement("ZOrder"));
            ZOrder = GetMyZOrder((System.Windows.Forms.Form)component);
            Root["ZOrder"].InnerText = ZOrder.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion Methods (member, static)

        #region Properties (instance, internal)

        /// <summary>
        /// A new array on each read. Entries are null for singleton forms not yet created, and
        /// SaveSingletonForm and RestoreSingletonForm return early for those.
        /// </summary>
        private static System.Windows.Forms.Form[] SingletonForms {
            get {
                return new System.Windows.Forms.Form[]{Globals.AlertWindow, Globals.ChartDataBox, Globals.MbtNavigatorForm, Globals.OutputWindow, Globals.ReplayControlCenter, Globals.SimulationControlCenter};
            }
        }
        /// <summary>
        /// Makes filename current and shows only the forms bound to it, in order of their stored
        /// z-order. Forms shared by all workspaces are left as they are, and singleton forms are
        /// restored from the new document.
        /// </summary>
        public static void SwitchWorkspace(string filename, bool saveSingletonForms) {
            // Save singleton Forms zOrder ***************************************/
            if (saveSingletonForms) { foreach (System.Windows.Forms.Form form in SingletonForms) SaveSingletonForm(GetCurrentDocument(), form, false);}

            /** Open workspace ***************************************************/
            lock (component2WorkspaceOption) {
                // Before leaving, the z-order of each ordinary form in the outgoing workspace is
                // recorded. Shared forms such as the control center are excluded.
                if (saveSingletonForms) {
                    foreach (System.Collections.DictionaryEntry entry in component2WorkspaceOption) {
                        if (!(entry.Key is System.Windows.Forms.Form)) continue;
                        if (entry.Key.GetType() == typeof(VeltaLia.Data.ReplayControlCenter) ||
                            entry.Key.GetType() == typeof(VeltaLia.Data.SimulationControlCenter) ||
                            entry.Key.GetType().FullName == "VeltaLia.Gui.ControlCenterForm" ||
                            entry.Key.GetType().FullName == "VeltaLia.Mbt.NavigatorForm") continue;
                        if ((entry.Value as WorkspaceOptions).WorkspaceFilename != currentFilename) continue;
                        (entry.Value as WorkspaceOptions).SaveZOrder();
                    }
                }
                // Keys are unique z-orders from GetFreeZOrder. Values are either a table entry for
                // a registered form of any workspace, so forms of other workspaces can be hidden,
                // or a singleton Form.
                System.Collections.SortedList formsToOpen = new System.Collections.SortedList();
                foreach (System.Collections.DictionaryEntry entry in (System.Collections.Hashtable)component2WorkspaceOption.Clone()) {
                    // Grids are excluded by exact type, because they follow their host form.
                    if (entry.Key.GetType() == typeof(VeltaLia.Gui.Grid.NTGrid2)) continue;
                    int formZOrder = GetFreeZOrder(formsToOpen, (entry.Value as WorkspaceOptions).ZOrder);
                    formsToOpen.Add(formZOrder, entry);
                }

                // From here on GetCurrentDocument returns the target workspace's document.
                currentFilename = filename;

                foreach (System.Windows.Forms.Form form in SingletonForms) {
                    if (form == null) continue;
                    int zOrder = 0;
                    System.Xml.XmlDocument document = GetCurrentDocument();
                    // A singleton form's z-order comes from the target document; without a stored
                    // value it uses 0.
                    if (document[VeltaLia.Cbi.Globals.ProductName] != null && document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"] != null && document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name] != null && document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["ZOrder"] != null) {
                            zOrder = System.Convert.ToInt32(document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][form.GetType().Name]["ZOrder"].InnerText);
                        }
                    int formZOrder = GetFreeZOrder(formsToOpen, zOrder);
                    formsToOpen.Add(formZOrder, form);
                }

                // Iterating from the largest key down handles forms recorded further back first
                // and forms recorded nearest the front last.
                for (int i = formsToOpen.Count - 1; i >= 0; --i) {
                    object value = formsToOpen.GetByIndex(i);
                    if (value is System.Windows.Forms.Form) RestoreSingletonForm(GetCurrentDocument(), (System.Windows.Forms.Form)value, false);
                    else {
                        System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)formsToOpen.GetByIndex(i);
                        if (entry.Key is System.Windows.Forms.Form) {
                            // Shared forms are skipped. Every other form is hidden unless it is
                            // bound to the target file, in which case it is shown.
                            if (entry.Key.GetType() == typeof(VeltaLia.Data.ReplayControlCenter) || entry.Key.GetType() == typeof(VeltaLia.Data.SimulationControlCenter) || entry.Key.GetType().FullName == "VeltaLia.Gui.ControlCenterForm" || entry.Key.GetType().FullName == "VeltaLia.Mbt.NavigatorForm" || entry.Key.GetType().FullName == "VeltaLia.Code.OutputWindow" || entry.Key.GetType().FullName == "VeltaLia.Gui.AlertWindow" || entry.Key.GetType().FullName == "VeltaLia.Gui.Chart.ChartDataBox") continue;
                            if ((entry.Value as WorkspaceOptions).WorkspaceFilename != filename)
                                    (entry.Key as System.Windows.Forms.Form).Hide();
                                else if ((entry.Value as WorkspaceOptions).WorkspaceFilename == filename) (entry.Key as System.Windows.Forms.Form).Show();
                        }
                    }
                }
            }

            // Update menu
            string settingsName = (new System.IO.FileInfo(filename)).Name.Replace(".xml", string.Empty);
            // Checks only the menu entry whose text matches the new workspace's name.
            if (Globals.MainMenu != null) {
                for (int i = ((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems.Count - 1; i >= 0; --i) {
                    if (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] is System.Windows.Forms.ToolStripSeparator) break;
                    (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] as System.Windows.Forms.ToolStripMenuItem).Checked = (((Globals.MainMenu.Items[0] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[1] as System.Windows.Forms.ToolStripMenuItem).DropDownItems[i] as System.Windows.Forms.ToolStripMenuItem).Text == settingsName;
                }
            }

            // Rewrites the title in the same way as SaveWorkspaceAs.
            if (Globals.MainForm != null) {
                    if (Globals.MainForm.Text.IndexOf('-') > 1) Globals.MainForm.Text = Globals.MainForm.Text.Substring(0, Globals.MainForm.Text.IndexOf('-') - 1);
                    Globals.MainForm.Text += " - " + settingsName;
                }
        }
        /// <summary>
        /// Maps a stored instrument name to the same instrument at its master instrument's next
        /// expiry after now, keeping exchange, strike and right. If either lookup fails, the name
        /// is returned unchanged.
        /// </summary>
        private static string UpdateExpiry(string instrumentName)
        {
            VeltaLia.Cbi.Instrument instrument = VeltaLia.Cbi.Instrument.GetObject(instrumentName);
            if(instrument == null) return instrumentName;

            instrument = VeltaLia.Cbi.Instrument.GetObject(instrument.MasterInstrument.Name, instrument.MasterInstrument.InstrumentType, instrument.Exchange, instrument.MasterInstrument.NextExpiry(System.DateTime.Now), instrument.StrikePrice, instrument.Right);
            if(instrument == null) return instrumentName;

            return instrument.ToString();
        }
        public string WorkspaceFilename {
            get {
                return workspaceFilename;
            }
        }
        #endregion Properties (instance, internal)

        #region Fields (member, static)

        /// <summary>
        /// The GetWindow flag that returns the next window below in z-order, used by GetMyZOrder.
        /// </summary>
        private const int       GW_HWNDNEXT                     = 2;
        private static bool closingWorkspace                                   = false;
        /// <summary>
        /// Component to options map shared by all instances. The Hashtable object is also the lock
        /// that guards it.
        /// </summary>
        private static System.Collections.Hashtable component2WorkspaceOption  = new System.Collections.Hashtable();
        private IWorkspacePersistance component;
        /// <summary>
        /// Starts as Untitled1.xml in the user data folder until a workspace is opened, switched to
        /// or saved.
        /// </summary>
        private static string currentFilename                                  = VeltaLia.Cbi.Core.UserDataDir + @"workspaces\Untitled1.xml";
        private bool disposed;
        private System.Xml.XmlDocument document;
        /// <summary>
        /// Full path to XmlDocument. Sorted order decides prompt order in SaveAll, menu order in
        /// OpenWorkspaces, and which workspace becomes current after a close.
        /// </summary>
        private static System.Collections.SortedList filename2Document         = new System.Collections.SortedList();
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern System.IntPtr GetForegroundWindow();
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindow", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern System.IntPtr GetWindow(System.IntPtr hWnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int wFlag);
        /// <summary>
        /// Set once OnSwitchWorkspace has written its license log entry.
        /// </summary>
        internal static bool logged = false;
        private string persistanceId;
        /// <summary>
        /// Replaced by the Component setter with the current workspace path or the hidden workspace
        /// path.
        /// </summary>
        private string workspaceFilename                                       = VeltaLia.Cbi.Core.UserDataDir + @"workspaces\Untitled1.xml";
        /// <summary>
        /// Empty until the first GetWorkspacesDocument call loads it. The object also serves as its
        /// own lock.
        /// </summary>
        private static System.Xml.XmlDocument workspacesDocument               = new System.Xml.XmlDocument();
        /// <summary>
        /// Distance from the foreground window when last recorded; 0 when unknown or topmost.
        /// </summary>
        private int zOrder;
        #endregion Fields (member, static)

        /// <summary>
        /// The document is taken from whichever workspace is current at construction. Ordinary
        /// components keep it when bound later, and shared ones have it replaced.
        /// </summary>
        public WorkspaceOptions(string persistanceId) {
            document = GetCurrentDocument();
            PersistanceId = persistanceId;
        }
        /// <summary>
        /// Binding here runs the Component setter at once, so the component must be ready to
        /// restore its state when this constructor is called.
        /// </summary>
        public WorkspaceOptions(string persistanceId, IWorkspacePersistance component) : this(persistanceId) {
            Component = component;
        }
        /// <summary>
        /// Set from the stored ZOrder in OpenWorkspace and by SaveZOrder; read by SwitchWorkspace
        /// to order forms.
        /// </summary>
        public int ZOrder {
            get {
                return zOrder;
            }
            set {
                zOrder = value;
            }
        }
    }
}
