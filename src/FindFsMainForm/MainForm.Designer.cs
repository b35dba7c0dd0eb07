using System;
using System.Diagnostics;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using Extensions;

namespace FindFsMainForm
{
    public partial class MainForm : Form
    {
        // GUI components:
        internal SplitContainer _MainContainer;
        internal SplitContainer _LeftContainer;
        
        internal ContextMenuStrip _PathsListMenu;
        internal TextBox _PathsList;
        internal ContextMenuStrip _FindFiltersMenu;
        internal TextBox _FindFilters;

        internal ContextMenuStrip _ResultsMenu;
        internal TreeView _Results;
        internal Button _SaveResults;
        internal ContextMenuStrip _ResultNodeMenu;
        internal Panel _ActionsBox;
        internal Button _FindButton;
        internal ProgressBar _SearchProgress;
        internal StatusStrip _StatusBar;
        internal ToolStripStatusLabel _ElapsedInfo;
        internal ToolStripStatusLabel _RemainingInfo;
        internal ToolStripStatusLabel _FilesCountInfo;
        internal ToolStripStatusLabel _StageInfo;

        // search and report variables
        internal bool _FindAbort = false;           // abort flag
        internal DateTime _StartTime;               // processing start time
        internal System.Timers.Timer _ProgressTimer; // progress info reload
        internal int _TotalFilesCount = 0;          // search scope files size
        //--------------------------
        internal object _TotalFilesLocker;          // files count changing locker
        internal int _TotalFiltersCount = 0;        // count of search filters
        internal int _CompletedFilters = 0;         // count of completed searches
        internal object _CompletedLocker;           // completed filters count changing locker
        internal int _CompletedFiles = 0;           // count of completed files in filter

        //###########################
        public MainForm()
        {
            #region components change
            // form's properties
            ClientSize = new Size(500, 500);
            MinimumSize = Size;
            Icon = Resources.Icon("icon.ico");
            //---
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Find•Fs";
            // main split container (separator between sources-filters panel and results panel)
            _MainContainer = new SplitContainer();
            _MainContainer.Location = new Point(3, 3);
            _MainContainer.Size = new Size(ClientSize.Width - 6, ClientSize.Height - 50 - 6);
            _MainContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _MainContainer.BorderStyle = BorderStyle.None;
            _MainContainer.BackColor = Color.LightGray;
            _MainContainer.Panel1MinSize = 200;
            _MainContainer.Panel2MinSize = 200;
            _MainContainer.SplitterWidth = 5;
            // left selection container component
            _LeftContainer = new SplitContainer();
            _LeftContainer.Location = new Point(0, 0);
            _LeftContainer.Size = _MainContainer.Panel1.Size;
            _LeftContainer.Dock = DockStyle.Fill;
            _LeftContainer.BorderStyle = BorderStyle.None;
            _LeftContainer.BackColor = Color.LightGray;
            _LeftContainer.Orientation = Orientation.Horizontal;
            _LeftContainer.Panel1MinSize = 200;
            _LeftContainer.Panel2MinSize = 200;
            _LeftContainer.SplitterWidth = 5;
            _MainContainer.Panel1.Controls.Add(_LeftContainer);
            // source paths list control's menu
            _PathsListMenu = new ContextMenuStrip();
            var AddSourceToPaths = new ToolStripMenuItem();
            AddSourceToPaths.Text = "Add folder";
            AddSourceToPaths.Image = Resources.Image("open.png");
            AddSourceToPaths.Click += AddSourcePathClick;
            _PathsListMenu.Items.Add(AddSourceToPaths);
            //---//
            var RemovePathsListContent = new ToolStripMenuItem();
            RemovePathsListContent.Text = "Clear";
            RemovePathsListContent.Image = Resources.Image("clear.png");
            RemovePathsListContent.Click += (o, e) => _PathsList.Clear();
            _PathsListMenu.Items.Add(RemovePathsListContent);
            //---//
            var CutPathsListContent = new ToolStripMenuItem();
            CutPathsListContent.Text = "Cut";
            CutPathsListContent.Image = Resources.Image("cut.png");
            CutPathsListContent.Click += (o, e) => _PathsList.Cut();
            _PathsListMenu.Items.Add(CutPathsListContent);
            //---//
            var CopyPathsListContent = new ToolStripMenuItem();
            CopyPathsListContent.Text = "Copy";
            CopyPathsListContent.Image = Resources.Image("copy.png");
            CopyPathsListContent.Click += (o, e) => _PathsList.Copy();
            _PathsListMenu.Items.Add(CopyPathsListContent);
            //---//
            var PastePathsListContent = new ToolStripMenuItem();
            PastePathsListContent.Text = "Paste";
            PastePathsListContent.Image = Resources.Image("paste.png");
            PastePathsListContent.Click += (o, e) => _PathsList.Paste();
            _PathsListMenu.Items.Add(PastePathsListContent);
            // source paths panel label
            var pathsLabel = new Label();
            pathsLabel.Location = new Point(0, 0);
            pathsLabel.Size = new Size(_LeftContainer.Panel1.ClientSize.Width, 15);
            pathsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pathsLabel.BackColor = this.BackColor;
            pathsLabel.Text = "Paths for search:";
            _LeftContainer.Panel1.Controls.Add(pathsLabel);
            // searching paths component
            _PathsList = new TextBox();
            _PathsList.Location = new Point(0, pathsLabel.Height);
            _PathsList.Size = new Size(pathsLabel.Width, _LeftContainer.Panel1.ClientSize.Height - pathsLabel.Height);
            _PathsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _PathsList.BorderStyle = BorderStyle.FixedSingle;
            _PathsList.Multiline = true;
            _PathsList.WordWrap = false;
            _PathsList.Font = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point);
            _PathsList.ContextMenuStrip = _PathsListMenu;
            _PathsList.ContextMenu = null;
            _PathsList.MouseDown += PathsListMouseDown;
            _PathsList.AllowDrop = true;
            _PathsList.DragEnter += (o, e) => e.Effect = DragDropEffects.All;
            _PathsList.DragDrop += (o, e) => {
                if (e.Data.GetData(DataFormats.FileDrop) is string[] Files)
                    foreach (string s in Files)
                        if (System.IO.Directory.Exists(s)) AddSourcePath(s);
            };
            _LeftContainer.Panel1.Controls.Add(_PathsList);
            // search filters list control's menu
            _FindFiltersMenu = new ContextMenuStrip();
            var RemoveFindFiltersListContent = new ToolStripMenuItem();
            RemoveFindFiltersListContent.Text = "Clear";
            RemoveFindFiltersListContent.Image = Resources.Image("clear.png");
            RemoveFindFiltersListContent.Click += (o, e) => _FindFilters.Clear();
            _FindFiltersMenu.Items.Add(RemoveFindFiltersListContent);
            //---//
            var CutFindFiltersListContent = new ToolStripMenuItem();
            CutFindFiltersListContent.Text = "Cut";
            CutFindFiltersListContent.Image = Resources.Image("cut.png");
            CutFindFiltersListContent.Click += (o, e) => _FindFilters.Cut();
            _FindFiltersMenu.Items.Add(CutFindFiltersListContent);
            //---//
            var CopyFindFiltersListContent = new ToolStripMenuItem();
            CopyFindFiltersListContent.Text = "Copy";
            CopyFindFiltersListContent.Image = Resources.Image("copy.png");
            CopyFindFiltersListContent.Click += (o, e) => _FindFilters.Copy();
            _FindFiltersMenu.Items.Add(CopyFindFiltersListContent);
            //---//
            var PasteFindFiltersListContent = new ToolStripMenuItem();
            PasteFindFiltersListContent.Text = "Paste";
            PasteFindFiltersListContent.Image = Resources.Image("paste.png");
            PasteFindFiltersListContent.Click += (o, e) => _FindFilters.Paste();
            _FindFiltersMenu.Items.Add(PasteFindFiltersListContent);
            // search filters panel label
            var filtersLabel = new Label();
            filtersLabel.Location = new Point(0, 0);
            filtersLabel.Size = new Size(_LeftContainer.Panel2.ClientSize.Width, 15);
            filtersLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            filtersLabel.BackColor = this.BackColor;
            filtersLabel.Text = "Search filters:";
            _LeftContainer.Panel2.Controls.Add(filtersLabel);
            // filters component
            _FindFilters = new TextBox();
            _FindFilters.Location = new Point(0, filtersLabel.Height);
            _FindFilters.Size = new Size(filtersLabel.Width, _LeftContainer.Panel2.ClientSize.Height - filtersLabel.Height);
            _FindFilters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _FindFilters.BorderStyle = BorderStyle.FixedSingle;
            _FindFilters.Multiline = true;
            _FindFilters.WordWrap = false;
            _FindFilters.Font = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point);
            _FindFilters.ContextMenuStrip = _FindFiltersMenu;
            _FindFilters.ContextMenu = null;
            _FindFilters.MouseDown += FindFiltersMouseDown;
            _LeftContainer.Panel2.Controls.Add(_FindFilters);
            // search results control's menu
            _ResultsMenu = new ContextMenuStrip();
            var ClearResult = new ToolStripMenuItem();
            ClearResult.Text = "Clear";
            ClearResult.Image = Resources.Image("clear.png");
            ClearResult.Click += (o, e) => { _Results.Nodes.Clear(); ResultMenuManageAbility(); };
            _ResultsMenu.Items.Add(ClearResult);
            //---//
            var ResultToFile = new ToolStripMenuItem();
            ResultToFile.Text = "Export";
            ResultToFile.Image = Resources.Image("save.png");
            ResultToFile.Click += SaveResultsClick;
            _ResultsMenu.Items.Add(ResultToFile);
            // search result node's menu
            _ResultNodeMenu = new ContextMenuStrip();
            var CopyResultItem = new ToolStripMenuItem();
            CopyResultItem.Text = "Copy";
            CopyResultItem.Image = Resources.Image("copy.png");
            CopyResultItem.Click += ResultCopyClick;
            _ResultNodeMenu.Items.Add(CopyResultItem);
            //---//
            var DeleteResultItem = new ToolStripMenuItem();
            DeleteResultItem.Text = "Delete";
            DeleteResultItem.Image = Resources.Image("delete.png");
            DeleteResultItem.Click += (o, e) =>
            {
                TreeNode node = _Results.SelectedNode;
                if (node != null)
                    node.Remove();
                ResultMenuManageAbility();
            };
            _ResultNodeMenu.Items.Add(DeleteResultItem);
            //---//
            ToolStripMenuItem OpenLocationResultItem = new ToolStripMenuItem();
            OpenLocationResultItem.Text = "Open file location";
            OpenLocationResultItem.Image = Resources.Image("folder.png");
            OpenLocationResultItem.Click += (o, e) =>
            {
                TreeNode node = _Results.SelectedNode;
                if (node != null && node.Level == 2)
                {
                    string folder = node.Text.Substring(0, node.Text.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    try { Process.Start("explorer", "\"" + folder + "\""); }
                    catch (Exception ex)
                    { Message.Error(string.Format("command \"explorer {0}\" execution error: {1}", folder, ex.Message)); }
                }
            };
            _ResultNodeMenu.Items.Add(OpenLocationResultItem);
            // search result image list
            var resultImages = new ImageList();
            resultImages.ColorDepth = ColorDepth.Depth32Bit;
            resultImages.ImageSize = new Size(16, 16);
            resultImages.Images.Add("find", Resources.Image("find.png"));
            resultImages.Images.Add("error", Resources.Image("error.png"));
            resultImages.Images.Add("folder", Resources.Image("folder.png"));
            resultImages.Images.Add("file", Resources.Image("file.png"));
            // result panel label
            var resultLabel = new Label();
            resultLabel.Location = new Point(0, 0);
            resultLabel.Size = new Size(_MainContainer.Panel2.ClientSize.Width, 15);
            resultLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            resultLabel.BackColor = this.BackColor;
            resultLabel.Text = "Search results:";
            _MainContainer.Panel2.Controls.Add(resultLabel);
            // search result component
            _Results = new TreeView();
            _Results.Location = new Point(0, resultLabel.Height);
            _Results.Size = new Size(resultLabel.Width, _MainContainer.Panel2.ClientSize.Height - resultLabel.Height);
            _Results.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _Results.BorderStyle = BorderStyle.FixedSingle;
            _Results.Font = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point);
            _Results.ItemHeight = 18;
            _Results.ImageList = resultImages;
            _Results.ContextMenuStrip = _ResultsMenu;
            _Results.ShowRootLines = true;
            _Results.ShowPlusMinus = true;
            _Results.Scrollable = true;
            _Results.ShowNodeToolTips = true;
            _Results.MouseClick += ResultMouseClick;
            _MainContainer.Panel2.Controls.Add(_Results);
            // results box component
            _ActionsBox = new Panel();
            _ActionsBox.Location = new Point(0, _MainContainer.Top + _MainContainer.Height + 1);
            _ActionsBox.Size = new Size(ClientSize.Width, 26);
            _ActionsBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // save results button
            _SaveResults = new Button();
            _SaveResults.Size = new Size(75, 24);
            _SaveResults.Location = new Point(_ActionsBox.Width - _SaveResults.Width - 2, 2);
            _SaveResults.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _SaveResults.Text = "    Export";
            _SaveResults.Image = Resources.Image("save.png");
            _SaveResults.ImageAlign = ContentAlignment.MiddleLeft;
            _SaveResults.Click += SaveResultsClick;
            _ActionsBox.Controls.Add(_SaveResults);
            // find and abort button
            _FindButton = new Button();
            _FindButton.Size = new Size(_SaveResults.Width, _SaveResults.Height);
            _FindButton.Location = new Point(_SaveResults.Left - _FindButton.Width - 5, _SaveResults.Top);
            _FindButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _FindButton.Text = "Find";
            _FindButton.Click += FindButtonClick;
            _ActionsBox.Controls.Add(_FindButton);
            // search progress box
            _SearchProgress = new ProgressBar();
            _SearchProgress.Location = new Point(3, _SaveResults.Top + 1);
            _SearchProgress.Size = new Size(_FindButton.Left - 5 - 3, _SaveResults.Height - 2);
            _SearchProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _ActionsBox.Controls.Add(_SearchProgress);
            // status bar
            _StatusBar = new StatusStrip();
            _StatusBar.Dock = DockStyle.Bottom;
            _StatusBar.SizingGrip = false;
            _StatusBar.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            //-- elapsed
            _ElapsedInfo = new ToolStripStatusLabel();
            _ElapsedInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            _ElapsedInfo.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            _ElapsedInfo.Alignment = ToolStripItemAlignment.Left;
            _ElapsedInfo.TextAlign = ContentAlignment.MiddleLeft;
            _StatusBar.Items.Add(_ElapsedInfo);
            //--
            ToolStripStatusLabel eseparator = new ToolStripStatusLabel();
            eseparator.DisplayStyle = ToolStripItemDisplayStyle.Text;
            eseparator.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            eseparator.Alignment = ToolStripItemAlignment.Left;
            eseparator.TextAlign = ContentAlignment.MiddleCenter;
            eseparator.ForeColor = Color.Gray;
            eseparator.Text = "|";
            _StatusBar.Items.Add(eseparator);
            //-- remaining
            _RemainingInfo = new ToolStripStatusLabel();
            _RemainingInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            _RemainingInfo.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            _RemainingInfo.Alignment = ToolStripItemAlignment.Left;
            _RemainingInfo.TextAlign = ContentAlignment.MiddleLeft;
            _StatusBar.Items.Add(_RemainingInfo);
            //--
            ToolStripStatusLabel rseparator = new ToolStripStatusLabel();
            rseparator.DisplayStyle = ToolStripItemDisplayStyle.Text;
            rseparator.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            rseparator.Alignment = ToolStripItemAlignment.Left;
            rseparator.TextAlign = ContentAlignment.MiddleCenter;
            rseparator.ForeColor = Color.Gray;
            rseparator.Text = "|";
            _StatusBar.Items.Add(rseparator);
            //-- files
            _FilesCountInfo = new ToolStripStatusLabel();
            _FilesCountInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            _FilesCountInfo.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            _FilesCountInfo.Alignment = ToolStripItemAlignment.Left;
            _FilesCountInfo.TextAlign = ContentAlignment.MiddleLeft;
            _StatusBar.Items.Add(_FilesCountInfo);
            //--
            ToolStripStatusLabel fseparator = new ToolStripStatusLabel();
            fseparator.DisplayStyle = ToolStripItemDisplayStyle.Text;
            fseparator.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            fseparator.Alignment = ToolStripItemAlignment.Left;
            fseparator.TextAlign = ContentAlignment.MiddleCenter;
            fseparator.ForeColor = Color.Gray;
            fseparator.Text = "|";
            _StatusBar.Items.Add(fseparator);
            //-- stage
            _StageInfo = new ToolStripStatusLabel();
            _StageInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            _StageInfo.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            _StageInfo.Alignment = ToolStripItemAlignment.Left;
            _StageInfo.TextAlign = ContentAlignment.MiddleLeft;
            _StatusBar.Items.Add(_StageInfo);
            // result assembly
            Controls.Add(_MainContainer);
            Controls.Add(_ActionsBox);
            Controls.Add(_StatusBar);
            #endregion components change

            #region additional settings
            // progress update timer
            _ProgressTimer = new System.Timers.Timer();
            _ProgressTimer.Enabled = false;
            #endregion additional settings

            #region actual initialization
            ResultMenuManageAbility();
            _ElapsedInfo.Text = "Elapsed: -:--:--";
            _RemainingInfo.Text = "Remaining: -:--:--";
            _FilesCountInfo.Text = "Files: -/-";
            #endregion actual initialization

        }
    }
}
