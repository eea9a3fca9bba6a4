using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    // The program's main window: the menu panel (workflow tree), the selected page with its child windows, the right
    // panel (properties, settings or help), the hardware flyouts and the status of queued actions; design mode adds and
    // removes child windows. It is also the program's IUI_Provider (MainForm.Provider.cs).
    public partial class MainForm : Form, IUI_Provider, IMainUI, IHardwaresStatusUI
    {
        private readonly SplitContainer outer = new SplitContainer { Dock = DockStyle.Fill };
        private readonly SplitContainer inner = new SplitContainer { Dock = DockStyle.Fill };
        private readonly FlowLayoutPanel propertiesPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        private readonly RichTextBox helpBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly ToolStripStatusLabel ioStatus = new ToolStripStatusLabel("Ready");
        private readonly ToolStripStatusLabel hardwareStatus = new ToolStripStatusLabel();
        private readonly ToolStripMenuItem designItem = new ToolStripMenuItem("Design mode");
        private readonly Timer statusTimer = new Timer { Interval = 500 };
        private string blockingStatus;
        private SidePanelType rightPanelType = SidePanelType.PROPERTIES;
        private bool leftPinned = true, rightPinned;
        private bool updatingTree;
        private object shownElement;

        public MainForm(CalAppContext appContext)
        {
            AppContext = appContext;
            OfferedValuesConverter.Register();
            Text = "CalMAN";
            Size = new Size(1280, 800);
            WorkflowTree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            Page = new PageView { Dock = DockStyle.Fill };
            Flyout = new HardwareFlyout(appContext.TheContextManager) { Dock = DockStyle.Right };
            Toolbar = new ButtonBar { Dock = DockStyle.Bottom };
            configPanel = new SettingsPanel(() => CurrentWorkflow, () => AppContext.CurrentAppSettings) { Dock = DockStyle.Fill };

            outer.Panel1.Controls.Add(WorkflowTree);
            outer.Panel2.Controls.Add(inner);
            inner.Panel1.Controls.Add(Page);
            inner.Panel1.Controls.Add(Flyout);
            inner.Panel1.Controls.Add(Toolbar);
            inner.Panel2.Controls.Add(propertiesPanel);
            inner.Panel2.Controls.Add(configPanel);
            inner.Panel2.Controls.Add(helpBox);
            inner.Panel2Collapsed = true;
            Controls.Add(outer);
            Controls.Add(new StatusStrip { Items = { ioStatus, hardwareStatus } });
            Controls.Add(BuildMenu());

            WorkflowTree.AfterSelect += WorkflowTree_AfterSelect;
            Page.MouseDown += (s, e) => { if (e.Button == MouseButtons.Right && IsDesignMode) AddMenu(e.Location).Show(Page, e.Location); };
            appContext.PropertyChanged += AppContext_PropertyChanged;
            appContext.ChildWindowRequest += AppContext_ChildWindowRequest;
            appContext.ReportRequest += AppContext_ReportRequest;
            appContext.ShellDialogRequest += AppContext_ShellDialogRequest;
            appContext.DesignMode.PropertyChanged += AppDesignMode_PropertyChanged;
            appContext.CurrentAppSettings.UI_Preferences.PropertyChanged += (s, e) => { if (e.PropertyName == "ShowGrid") RunOnUI(Page.Invalidate); };
            statusTimer.Tick += (s, e) => UpdateStatus();
            IOManager.Instance.BlockingIO_StatusChanged += (text, isError) => blockingStatus = text;
            IOManager.Instance.BlockingIO_Changed += (s, e) => { if (!e.IsBlocking) blockingStatus = null; };
            statusTimer.Start();
            RightPanelType = SidePanelType.PROPERTIES;
        }

        #region Parts
        public CalAppContext AppContext { get; private set; }
        public Workflow CurrentWorkflow { get; private set; }
        public TreeView WorkflowTree { get; private set; }
        public PageView Page { get; private set; }
        public HardwareFlyout Flyout { get; private set; }
        public ButtonBar Toolbar { get; private set; }
        #endregion

        #region Menus
        private MenuStrip BuildMenu()
        {
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("New workflow", null, (s, e) => AppContext.NewWorkflow());
            file.DropDownItems.Add("Open workflow...", null, (s, e) => PromptOpen());
            file.DropDownItems.Add("Save workflow as...", null, (s, e) => PromptSave());
            file.DropDownItems.Add("Export data...", null, (s, e) => ExportSelectedPage());
            file.DropDownItems.Add("Exit", null, (s, e) => ShutDownUI());
            var view = new ToolStripMenuItem("View");
            view.DropDownItems.Add("Menu panel", null, (s, e) => ShowMenuPanel(true));
            view.DropDownItems.Add("Properties", null, (s, e) => { RightPanelType = SidePanelType.PROPERTIES; ShowPropertiesPanel(true); });
            view.DropDownItems.Add("Settings", null, (s, e) => { RightPanelType = SidePanelType.SETTINGS; ShowPropertiesPanel(true); });
            view.DropDownItems.Add("Help", null, (s, e) => { RightPanelType = SidePanelType.HELP; ShowPropertiesPanel(true); });
            view.DropDownItems.Add("Close side panels", null, (s, e) => { CloseLeftPanel(); CloseRightPanel(); });
            var design = new ToolStripMenuItem("Design");
            designItem.Click += (s, e) => IsDesignMode = !IsDesignMode;
            design.DropDownItems.Add(designItem);
            design.DropDownItems.Add(AddMenuItem("Add window", new Point(10, 10)));
            design.DropDownItems.Add("Remove selected window", null, (s, e) => { if (AppContext.ActiveElement is ChildWindow w) Page.RemoveChildWindow(w); });
            design.DropDownItems.Add("Add category", null, (s, e) => { CurrentWorkflow?.AddNewCategory(); BuildTree(); });
            design.DropDownItems.Add("Add layout", null, (s, e) => { CurrentWorkflow?.SelectedCategory?.AddNewLayout(); BuildTree(); });
            design.DropDownItems.Add("Add data-history tab", null, (s, e) => { CurrentWorkflow?.SelectedCategory?.SelectedLayout?.AddNewDataHistory(); BuildTree(); });
            var hardware = new ToolStripMenuItem("Hardware");
            foreach (HardwareFlyoutType type in Enum.GetValues(typeof(HardwareFlyoutType)))
            {
                hardware.DropDownItems.Add(type.ToString(), null, (s, e) => SetFlyOut(type));
            }
            var actions = new ToolStripMenuItem("Actions");
            actions.DropDownItems.Add("Stop all", null, (s, e) => AppActionQueue.Instance.CancelAll());
            menu.Items.AddRange(new ToolStripItem[] { file, view, design, hardware, actions });
            return menu;
        }

        private ToolStripMenuItem AddMenuItem(string text, Point at)
        {
            var item = new ToolStripMenuItem(text);
            foreach (ChildWindowTypes type in Enum.GetValues(typeof(ChildWindowTypes)).Cast<ChildWindowTypes>().Distinct())
            {
                // One entry per value (aliases share it), named from the string table.
                item.DropDownItems.Add(Localizer.LOC(type.ToString()), null, (s, e) => AddChildWindow(type, at));
            }
            return item;
        }

        private ContextMenuStrip AddMenu(Point at)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(AddMenuItem("Add window", at));
            return menu;
        }
        #endregion

        #region Workflow
        // Shows the app context's workflow: builds the tree and selects its selected page.
        public void ShowWorkflow(Workflow workflow)
        {
            CurrentWorkflow = workflow;
            Page.Page = null;
            shownElement = null;
            Text = "CalMAN - " + (workflow?.ElementName ?? string.Empty);
            BuildTree();
            DataHistoryReportPageBase page = SelectedPage;
            if (page != null)
            {
                page._Select();
            }
            ShowSelectedPage();
            IsDesignMode = AppContext.DesignMode.EffectiveCheck;
            configPanel.Reload();
        }

        private void PromptOpen()
        {
            using (var dialog = new OpenFileDialog { Filter = "Workflows and calibrations|*.cwfx;*.calwf;*.xml|All files|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    AppContext.LoadWorkFlowFromFile(dialog.FileName);
                }
                catch (Exception exc)
                {
                    AppLogger.WriteExceptionMessage(exc);
                    UI_IUserInteraction.ShowUserMessage(exc.Message, Text, MessageBoxIcon.Error);
                }
            }
        }

        private void PromptSave()
        {
            if (CurrentWorkflow == null) return;
            // A calibration file (CalibrationFileExtension) keeps the measurements too; opening it restores them.
            using (var dialog = new SaveFileDialog { Filter = "Workflows|*.cwfx|Calibrations (workflow and data)|*" + CalAppContext.CalibrationFileExtension, FileName = CurrentWorkflow.ElementName })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                bool withData = string.Equals(Path.GetExtension(dialog.FileName), CalAppContext.CalibrationFileExtension, StringComparison.OrdinalIgnoreCase);
                CurrentWorkflow.SaveToFile(dialog.FileName, withData ? WorkflowSaveRestoreTypes.WorkflowAndData : WorkflowSaveRestoreTypes.WorkflowOnly);
                Preferences prefs = AppContext.CurrentAppSettings?.UI_Preferences;
                if (prefs != null) prefs.LastWorkflowPath = Path.GetFullPath(dialog.FileName);
            }
        }

        private void ExportSelectedPage()
        {
            if (SelectedPage is DataHistory history)
            {
                NewDataExportTool(history, AppContext).ShowDialog();
            }
        }

        // In report mode (CalAppContext.CurrentWindowMode) the current report's selected page, else the workflow's.
        public DataHistoryReportPageBase SelectedPage
        {
            get { return IsReportMode ? AppContext.CurrentReport?.ReportPages?.SelectedHistory : CurrentWorkflow?.SelectedCategory?.SelectedLayout?.SelectedHistory; }
        }

        private bool IsReportMode
        {
            get { return AppContext.CurrentWindowMode == WindowDisplayModes.Report; }
        }

        // The workflow tree: categories, their layouts, the layouts' data-history tabs; in report mode the report's pages.
        public void BuildTree()
        {
            updatingTree = true;
            WorkflowTree.BeginUpdate();
            WorkflowTree.Nodes.Clear();
            Report report = AppContext.CurrentReport?.ReportPages;
            if (IsReportMode && report != null)
            {
                TreeNode rNode = WorkflowTree.Nodes.Add(report.ElementName ?? "Report");
                rNode.Tag = report;
                foreach (DataHistoryReportPageBase page in report.History)
                {
                    rNode.Nodes.Add(new TreeNode(page.ElementName ?? "Page") { Tag = page });
                }
                WorkflowTree.ExpandAll();
            }
            else if (CurrentWorkflow != null)
            {
                foreach (LayoutCategory category in CurrentWorkflow.LayoutCategories)
                {
                    TreeNode cNode = WorkflowTree.Nodes.Add(category.ElementName ?? "Category");
                    cNode.Tag = category;
                    foreach (Layout layout in category.Layouts)
                    {
                        TreeNode lNode = cNode.Nodes.Add(layout.ElementName ?? "Layout");
                        lNode.Tag = layout;
                        foreach (DataHistoryReportPageBase history in layout.History)
                        {
                            lNode.Nodes.Add(new TreeNode(history.ElementName ?? "Data") { Tag = history });
                        }
                    }
                }
                WorkflowTree.ExpandAll();
            }
            WorkflowTree.EndUpdate();
            MarkSelectedNode();
            updatingTree = false;
        }

        private IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in AllNodes(node.Nodes)) yield return child;
            }
        }

        private void MarkSelectedNode()
        {
            TreeNode node = AllNodes(WorkflowTree.Nodes).FirstOrDefault(n => n.Tag == (object)SelectedPage)
                ?? AllNodes(WorkflowTree.Nodes).FirstOrDefault(n => n.Tag == (object)CurrentWorkflow?.SelectedCategory?.SelectedLayout);
            if (node != null && WorkflowTree.SelectedNode != node)
            {
                bool was = updatingTree;
                updatingTree = true;
                WorkflowTree.SelectedNode = node;
                updatingTree = was;
            }
        }

        private void WorkflowTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!updatingTree && e.Node?.Tag is WorkflowComponent component)
            {
                SelectComponent(component);
            }
        }

        // Selects a category, layout or data-history tab in the workflow and shows the page it leads to.
        public void SelectComponent(WorkflowComponent component)
        {
            component._Select();
            ShowSelectedPage();
            ShowActiveElement();
        }

        // Shows the workflow's selected page (loading its child windows first).
        public void ShowSelectedPage()
        {
            DataHistoryReportPageBase page = SelectedPage;
            if (page != null && page != Page.Page)
            {
                page.ParentWorkflow.RestoreQueue.LoadPageNow(page);
            }
            Page.Page = page;
            Toolbar.History = page as DataHistory;
            MarkSelectedNode();
        }
        #endregion

        #region Design mode
        public bool IsDesignMode
        {
            get { return Page.IsDesignMode; }
            set
            {
                if (AppContext.DesignMode.IsRequested != value)
                {
                    AppContext.HandleUserRequestedDesignMode(value);
                }
                if (CurrentWorkflow != null && CurrentWorkflow.DesignMode.IsRequested != value)
                {
                    CurrentWorkflow.DesignMode.IsRequested = value;
                }
                Page.IsDesignMode = value;
                designItem.Checked = value;
            }
        }

        // Design mode turned on or off by an action (WORKFLOW.TOGGLE_DESIGN_MODE).
        private void AppDesignMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck" || e.PropertyName == "IsRequested")
            {
                RunOnUI(() => IsDesignMode = AppContext.DesignMode.EffectiveCheck);
            }
        }

        // Adds a child window of a type to the selected page (turning design mode on).
        public ChildWindow AddChildWindow(ChildWindowTypes type, Point at)
        {
            IsDesignMode = true;
            ChildWindow added = Page.AddChildWindow(type, at);
            if (added != null)
            {
                added.SelectThisWindow();
                ShowActiveElement();
            }
            return added;
        }
        #endregion

        #region Right panel
        private readonly SettingsPanel configPanel;

        public IConfingPanel ConfigPanel { get { return configPanel; } }

        public SidePanelType RightPanelType
        {
            get { return rightPanelType; }
            set
            {
                rightPanelType = value;
                propertiesPanel.Visible = value == SidePanelType.PROPERTIES;
                configPanel.Visible = value == SidePanelType.SETTINGS;
                helpBox.Visible = value == SidePanelType.HELP;
                if (value == SidePanelType.SETTINGS) configPanel.Reload();
                shownElement = null;
                ShowActiveElement();
            }
        }

        public void ShowMenuPanel(bool pin)
        {
            leftPinned = pin;
            outer.Panel1Collapsed = false;
        }

        public void ShowPropertiesPanel(bool pin)
        {
            rightPinned = pin;
            inner.Panel2Collapsed = false;
            if (inner.Width > 440) inner.SplitterDistance = inner.Width - 340;
        }

        public void CloseLeftPanel()
        {
            outer.Panel1Collapsed = true;
        }

        public void CloseRightPanel()
        {
            inner.Panel2Collapsed = true;
        }

        // Fills the properties panel (one PropertyGrid per PropertiesControlVM of the active element) or the help panel.
        public void ShowActiveElement()
        {
            object element = AppContext.ActiveElement;
            if (element == shownElement) return;
            shownElement = element;
            foreach (Control old in propertiesPanel.Controls.Cast<Control>().ToList()) old.Dispose();
            IEnumerable<PropertiesControlVM> properties = (element as ChildWindow)?.Properties ?? (IEnumerable<PropertiesControlVM>)(element as WorkflowComponent)?.Properties;
            if (properties != null)
            {
                propertiesPanel.Controls.Add(new Label { Text = element.ToString(), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                if (element is ChildWindow window)
                {
                    // The window's title (its design-mode header and, with ShowTitle, its chart title).
                    var title = new TextBox { Width = 320 };
                    ChildWindowViews.Follow(window, title, () => { if (!title.Focused) title.Text = window.ChartTitle ?? string.Empty; });
                    EventHandler commit = (s, e) => { if (title.Text.Trim().Length > 0) window.ChartTitle = title.Text.Trim(); };
                    title.Leave += commit;
                    title.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) commit(s, e); };
                    propertiesPanel.Controls.Add(new Label { Text = "Title", AutoSize = true });
                    propertiesPanel.Controls.Add(title);
                }
                foreach (PropertiesControlVM property in properties.OrderBy(p => p.DisplayOrder))
                {
                    propertiesPanel.Controls.Add(new Label { Text = property.GetType().Name, AutoSize = true });
                    var grid = new PropertyGrid { SelectedObject = property, Width = 320, Height = 160, HelpVisible = false, ToolbarVisible = false };
                    propertiesPanel.Controls.Add(grid);
                    if (property is DataProviderProperty provider) FieldChooser(provider, propertiesPanel);
                    foreach (KeyValuePair<string, Action> command in PropertyActions.For(property, AppContext))
                    {
                        var button = new Button { Text = command.Key, AutoSize = true };
                        Action run = command.Value;
                        button.Click += (s, e) => RunCommand(run, grid);
                        propertiesPanel.Controls.Add(button);
                    }
                }
            }
            IHelpContent help = (element as ChildWindow)?.Help ?? (element as WorkflowComponent)?.Help;
            string rtf = help?.RTF_File == null ? null : Encoding.UTF8.GetString(help.RTF_File);
            if (rtf != null && rtf.StartsWith(@"{\rtf")) helpBox.Rtf = rtf; else helpBox.Text = rtf ?? "No help for this element.";
        }

        // A data field's field: one of the names its data source lists (listed again with a new provider or source). It is in
        // the panel before it follows the source, so that a change raised on a reading's thread lists the names on the panel's.
        private static void FieldChooser(DataProviderProperty provider, Control panel)
        {
            var chooser = new ComboBox { Width = 320, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value" };
            panel.Controls.Add(chooser);
            ChildWindowViews.FollowHeld(provider, () => provider.MyDataSource, e => e.PropertyName == "PropertyNames" || e.PropertyName == "CurrentPropertyName", chooser, () =>
            {
                BaseCalDataSource source = provider.MyDataSource;
                List<KeyValuePair<string, string>> names = source?.PropertyNames.ToList() ?? new List<KeyValuePair<string, string>>();
                chooser.Items.Clear();
                chooser.Items.AddRange(names.Cast<object>().ToArray());
                chooser.SelectedIndex = source == null ? -1 : names.IndexOf(source.CurrentPropertyName);
            });
            chooser.SelectionChangeCommitted += (s, e) => provider.MyDataSource.CurrentPropertyName = (KeyValuePair<string, string>)chooser.SelectedItem;
        }

        // Runs a property's command (a dialog) and shows what it changed.
        private void RunCommand(Action command, PropertyGrid grid)
        {
            try
            {
                command();
            }
            catch (Exception exc)
            {
                Exception inner = exc is System.Reflection.TargetInvocationException && exc.InnerException != null ? exc.InnerException : exc;
                AppLogger.WriteExceptionMessage(inner);
                UI_IUserInteraction.ShowUserMessage(inner.Message, Text, MessageBoxIcon.Error);
            }
            if (!grid.IsDisposed) grid.Refresh();
        }
        #endregion

        #region Hardware and status
        public void SetFlyOut(HardwareFlyoutType newFlyOutType)
        {
            Flyout.ShowFlyout(newFlyOutType);
        }

        private void UpdateStatus()
        {
            ContextManager manager = AppContext.TheContextManager;
            bool busy = manager.HardwareInIO || Page.Hosts.Any(h => (h.Window as ActionButtonWindow)?.InAction == true);
            ioStatus.Text = IOManager.Instance.IsBlocking ? (blockingStatus ?? "Working with the display...") : busy ? "Running actions..." : "Ready";
            hardwareStatus.Text = string.Format("Meter: {0}  Source: {1}  Display: {2}", DeviceName(manager.MeterResponse), DeviceName(manager.SourceResponse), DeviceName(manager.DisplayResponse));
            if (SelectedPage != Page.Page)
            {
                ShowSelectedPage();
            }
            ShowActiveElement();
        }

        private static string DeviceName(ContextHardwareResponse response)
        {
            return response == null ? "none" : response.DisplayName;
        }
        #endregion

        #region App context requests
        private void AppContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentWindowMode" || e.PropertyName == "CurrentReport" && IsReportMode)
            {
                RunOnUI(() => { BuildTree(); ShowSelectedPage(); ShowActiveElement(); });
            }
            if (e.PropertyName == "ActiveElement" || e.PropertyName == "CurrentWorkflow")
            {
                RunOnUI(() =>
                {
                    if (AppContext.CurrentWorkflow != CurrentWorkflow) ShowWorkflow(AppContext.CurrentWorkflow);
                    else ShowSelectedPage();
                    ShowActiveElement();
                });
            }
        }

        private void RunOnUI(Action action)
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke(action); else action();
        }

        private void AppContext_ShellDialogRequest(object sender, ShellDialogRequestEventArgs e)
        {
            CalUISync.Instance.DoSendSync_(a => ShellDialogRequests.Handle(this, e));
        }

        private void AppContext_ChildWindowRequest(ChildWindow sender, ChildWindowRequestEventArgs e)
        {
            CalUISync.Instance.DoSendSync_(a => ActOnRequest(sender, e.Request));
        }

        // Help and properties open the right panel on the window; front/back restack it; activate selects it.
        public void ActOnRequest(ChildWindow window, ChildWindowRequestType request)
        {
            switch (request)
            {
                case ChildWindowRequestType.HelpRequest:
                case ChildWindowRequestType.PropertiesRequest:
                    window?.SelectThisWindow();
                    RightPanelType = request == ChildWindowRequestType.HelpRequest ? SidePanelType.HELP : SidePanelType.PROPERTIES;
                    ShowPropertiesPanel(rightPinned);
                    break;
                case ChildWindowRequestType.SendToFront:
                    Page.BringToFront(window);
                    break;
                case ChildWindowRequestType.SendToBack:
                    Page.SendToBack(window);
                    break;
                case ChildWindowRequestType.Activate:
                    Page.SyncHosts();
                    window?.SelectThisWindow();
                    break;
            }
            ShowActiveElement();
        }

        private void AppContext_ReportRequest(object sender, ReportRequestEventArgs e)
        {
            // In report mode every page of the current report, else the page shown.
            Report report = AppContext.CurrentReport?.ReportPages;
            IEnumerable<DataHistoryReportPageBase> pages = IsReportMode && report != null ? report.History : new[] { Page.Page };
            CalUISync.Instance.DoSendSync_(a => PageReport.Run(Page, pages, e.RequestType, e.FilePath));
        }
        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (outer.Width > 400) outer.SplitterDistance = 220;
        }

        #region Shut down
        public bool ShutDownUI()
        {
            if (IsDisposed) return false;
            if (InvokeRequired) BeginInvoke(new Action(Close)); else Close();
            return true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            statusTimer.Stop();
            AppActionQueue.Instance.CancelAll();
            AppContext.PropertyChanged -= AppContext_PropertyChanged;
            AppContext.ChildWindowRequest -= AppContext_ChildWindowRequest;
            AppContext.ReportRequest -= AppContext_ReportRequest;
            AppContext.ShellDialogRequest -= AppContext_ShellDialogRequest;
            AppContext.DesignMode.PropertyChanged -= AppDesignMode_PropertyChanged;
            base.OnFormClosed(e);
        }
        #endregion
    }
}
