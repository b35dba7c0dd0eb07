/*
 * A WinForms window that takes folder paths and case-insensitive regular-expression filters, lists
 * the files under those folders on a background task, and shows each filter's matching full paths
 * as a two-level tree. FindButtonClick copies the lines of both text boxes and starts FindTask.
 * FindTask walks the folders with BuildLinearFilesList, tests each filter against each path, and
 * hands every control change to the UI thread with Invoke. The task writes the progress counters
 * and start time, and a one-second timer reads them in UpdateInfo to drive the progress bar and
 * time labels. Both loops poll the _FindAbort flag, which a second click on the button sets.
 */
using System;
using System.Drawing;
using System.Timers;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading.Tasks;


namespace FindFs {

/// <summary>
/// All controls are built in code in the constructor. Each public property at the end wraps one
/// field, and six of them (the names ending in 2) wrap a field that another property already
/// exposes.
/// </summary>
public class MainForm : Form {
	
	// Ui ///////////////////////////////
	
	internal SplitContainer _MainContainer;
	
	/// <summary>
	/// Nested in the left panel of _MainContainer with horizontal orientation: the top panel holds
	/// the path list and the bottom panel holds the filter list.
	/// </summary>
	internal SplitContainer _LeftContainer;
	
	/// <summary>
	/// The MouseDown handler enables items 1, 2 and 3 (Clear, Cut, Copy) by index, so inserting an
	/// item ahead of them changes which item each index reaches.
	/// </summary>
	internal ContextMenuStrip _PathsListMenu;
	/// <summary>
	/// One folder per line. FindTask gets Lines exactly as typed, and blank or non-folder lines are
	/// skipped silently because Directory.Exists is false for them.
	/// </summary>
	internal TextBox _PathsList;
	
	/// <summary>
	/// The MouseDown handler enables items 0, 1 and 2 (Clear, Cut, Copy) by index. Item 3 (Paste)
	/// is always enabled.
	/// </summary>
	internal ContextMenuStrip _FindFiltersMenu;
	/// <summary>
	/// Each line becomes one regex pattern. A blank line is an empty pattern, which matches every
	/// file.
	/// </summary>
	internal TextBox _FindFilters;
	
	/// <summary>
	/// Items 0 (Clear) and 1 (Export) are enabled and disabled together with the Export button by
	/// ResultMenuManageAbility.
	/// </summary>
	internal ContextMenuStrip _ResultsMenu;
	/// <summary>
	/// FindTask attaches this menu to every node it creates. Item 2 (Open file location) is enabled
	/// only when a second-level node is right-clicked.
	/// </summary>
	internal ContextMenuStrip _ResultNodeMenu;
	/// <summary>
	/// Top-level nodes are filter results or the error group. Their children are full file paths or
	/// access-error messages.
	/// </summary>
	internal TreeView _Results;
	
	internal Panel _ActionsBox;
	internal Button _FindButton;
	internal Button _SaveResults;
	/// <summary>
	/// Uses the default 0–100 range. UpdateInfo only ever raises Value, so it is reset to 0 before
	/// each run and set to 100 at the end.
	/// </summary>
	internal ProgressBar _SearchProgress;
	
	internal StatusStrip _StatusBar;
	internal ToolStripStatusLabel _ElapsedInfo;
	internal ToolStripStatusLabel _RemainingInfo;
	internal ToolStripStatusLabel _FilesCountInfo;
	/// <summary>
	/// Shows which filter is running and the final outcome. FindTask writes it through Invoke.
	/// </summary>
	internal ToolStripStatusLabel _StageInfo;
	
	// Logic internals ///////////////////
	
	internal System.Timers.Timer _TimerUpdateInfo;
	/// <summary>
	/// Set just before the timer starts, so elapsed time covers only the matching stage, not the
	/// folder walk.
	/// </summary>
	internal DateTime _StartTime;
	/// <summary>
	/// The search task writes these four counters and UpdateInfo reads them on the UI thread. Work
	/// done is _TotalFilesCount * _CompletedFilters + _CompletedFiles, out of _TotalFilesCount *
	/// _TotalFiltersCount.
	/// </summary>
	internal int _TotalFilesCount;
	internal int _CompletedFiles;
	internal int _TotalFiltersCount;
	internal int _CompletedFilters;
	
	/// <summary>
	/// Set by a second click on the button and cleared at each new start. It is checked at each
	/// folder of the walk, after each file, and after each filter.
	/// </summary>
	internal bool _FindAbort;
	
	// UI events /////////////////////////
	
	#region Methods
	
	internal void FindButtonClick(object sender, EventArgs e) {
		// The button caption is the only record of whether a search is running.
		if(this._FindButton.Text == "Find") {
			// The lines are read here on the UI thread and passed to the task, so the worker never
			// reads the text boxes.
			string[] paths   = this._PathsList.Lines;
			string[] filters = this._FindFilters.Lines;
			
			// The caption stays "Abort" until the last Invoke in FindTask sets it back, so a
			// second click aborts the running search instead of starting another one.
			this._FindButton.Text    = "Abort";
			this._FindAbort          = false;
			// The bar starts empty, because it only moves forward within a run.
			this._SearchProgress.Value = 0;
			
			// FindTask runs on a thread-pool thread. The returned Task is not kept, and all
			// feedback comes back through the Invoke calls inside FindTask.
			Task.Factory.StartNew(() => FindTask(paths, filters));
		} else {
			// Disabling the button blocks further clicks until FindTask's last Invoke enables it
			// again. The abort takes effect only at the task's next check of the flag.
			this._FindButton.Enabled = false;
			this._FindAbort          = true;
		}
	}
	
	/// <summary>
	/// Writes each top-level node as a bracketed header line, then each child's text on its own
	/// line, then an empty line. For example, a filter node with two matches gives four lines:
	/// "[Filter "x" 2 matches]", two paths and a blank line.
	/// </summary>
	internal void SaveResultsClick(object sender, EventArgs e) { SaveFileDialog SaveResultsWindow = new SaveFileDialog();
		SaveResultsWindow.DefaultExt   = "list";
		SaveResultsWindow.Filter       = "File names list (*.list)|*.list|Plain text file (*.txt)|*.txt";
		SaveResultsWindow.AddExtension = true;
		SaveResultsWindow.Title        = "Select file";
		// AppendText keeps an existing file's contents and adds the export after them.
		if(SaveResultsWindow.ShowDialog().Equals(DialogResult.OK)) { StreamWriter file = System.IO.File.AppendText(SaveResultsWindow.FileName);
			try {
				foreach(TreeNode Node in this._Results.Nodes) {
					file.WriteLine('['+Node.Text+']');
					foreach(TreeNode NestedNode in Node.Nodes) file.WriteLine(NestedNode.Text);
					file.WriteLine();
				}
			} finally {
				// The file is closed even when a write fails.
				file.Close();
				file.Dispose();
			}
		}
	}
	
	/// <summary>
	/// Export is enabled only while the tree has at least one node. It is called after every change
	/// to the node set outside the search loop: at startup, on Clear, on Delete and when a search
	/// ends.
	/// </summary>
	internal void ResultMenuManageAbility() {
		this._SaveResults.Enabled         = this._Results.Nodes.Count > 0;
		this._ResultsMenu.Items[0].Enabled = this._SaveResults.Enabled;
		this._ResultsMenu.Items[1].Enabled = this._SaveResults.Enabled;
	}
	
	/// <summary>
	/// Adds the path as a new last line. Trailing CR and LF characters are trimmed first, so
	/// "C:\a\r\n\r\n" plus "C:\b" becomes "C:\a\r\nC:\b" with no blank line between. An empty box
	/// receives the path alone.
	/// </summary>
	internal void AddSourcePath(string path) { string current = this._PathsList.Text;
		if(current.Length > 0) current = current.TrimEnd("\r\n".ToCharArray()) + "\r\n";
		
		this._PathsList.Text = current + path;
	}
	
	/// <summary>
	/// Depth-first recursion that flattens a folder tree into FilesList. Each folder's subfolders
	/// are walked before its own files are added, so deeper files come first in the list.
	/// </summary>
	internal void BuildLinearFilesList(string path, List<string> FilesList, List<string> ErrorList) {
		// A missing path, a file path or an empty line fails Directory.Exists and adds nothing,
		// not even an error. Once the abort flag is set, each further call returns at once, but
		// files already collected stay in the list.
		if(Directory.Exists(path) && !this._FindAbort) { string[] dirs=null, files=null;
			try {
				dirs  = Directory.GetDirectories(path);
				files = Directory.GetFiles(path);
			} catch(Exception e) {
				// One entry is recorded for the folder whichever call failed. If GetDirectories
				// succeeded before GetFiles threw, the subfolders are still walked below.
				ErrorList.Add(String.Format("\"{0}\" access error: {1}", path, e.Message));
			}
			
			if(dirs != null) foreach(string dir in dirs) BuildLinearFilesList(dir, FilesList, ErrorList);
			if(files != null) foreach(string file in files) FilesList.Add(file);
		}
	}
	
	/// <summary>
	/// Example: with 1000 files and 3 filters, one filter done and 250 files into the second,
	/// CompletedOps is 1250 and MaximumOps is 3000, so percent is Convert.ToInt32(41.67) = 42.
	/// </summary>
	internal void UpdateInfo() { int CompletedOps = this._TotalFilesCount * this._CompletedFilters + this._CompletedFiles;
		int MaximumOps = this._TotalFilesCount * this._TotalFiltersCount;
		
		TimeSpan elapsed = DateTime.Now - this._StartTime;
		int percent      = Convert.ToInt32(100.0 * CompletedOps / MaximumOps);
		// When a filter ends, _CompletedFilters is incremented before the next pass resets
		// _CompletedFiles. In that moment, with 1000 files, the count reads 1000*1+1000 = 2000
		// (67%), then drops to 1000 (33%). This check keeps the bar from moving back.
		if(percent > this._SearchProgress.Value) this._SearchProgress.Value = percent;
		
		// Speed is operations per 100 ns tick, and remaining time is the operations left divided
		// by that speed, in ticks. Example: 1250 operations in 5 s (50,000,000 ticks) gives
		// 0.000025, and 1750 left / 0.000025 = 70,000,000 ticks = 7 s.
		double speed = CompletedOps / (double) elapsed.Ticks;
		TimeSpan remaining = new TimeSpan(Convert.ToInt64((MaximumOps - CompletedOps) / speed));
		// A zero or negative estimate, as when the count runs ahead of MaximumOps, is shown as 10
		// seconds.
		if(remaining.TotalSeconds <= 0) remaining = new TimeSpan(0, 0, 10);
		
		this._ElapsedInfo.Text   = String.Format("Elapsed: {0}:{1:d2}:{2:d2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
		this._RemainingInfo.Text = String.Format("Remaining: {0}:{1:d2}:{2:d2}", remaining.Hours, remaining.Minutes, remaining.Seconds);
		this._FilesCountInfo.Text = String.Format("Files: {0}/{1}", this._CompletedFiles, this._TotalFilesCount);
	}
	
	/// <summary>
	/// Order of steps: walk the folders, clear the tree, add the error group, set the counters and
	/// start the timer, match each filter in turn, stop the timer, then restore the button. Nodes
	/// are built on this thread while they belong to no control, and only the step that adds them
	/// runs on the UI thread.
	/// </summary>
	internal void FindTask(string[] paths, string[] filters) {
		List<string> files      = new List<string>();
		List<string> errorsList = new List<string>();
		
		foreach(var path in paths) {
			// The walk runs before the tree is cleared, so the previous results stay visible while
			// folders are listed.
			BuildLinearFilesList(path, files, errorsList);
		}
		
		// An abort during the walk leaves the tree as it was and skips matching entirely.
		if(!this._FindAbort) {
			Invoke(new Action(() => {
				this._Results.Nodes.Clear();
			}));
			
			// The error group is added first, so it sits above all filter nodes.
			if(errorsList.Count > 0) { 
				var ErrorsNode              = new TreeNode();
				ErrorsNode.Text             = String.Format("Files list build with {0} errors", errorsList.Count);
				ErrorsNode.ImageKey         = "error";
				ErrorsNode.SelectedImageKey = "error";
				ErrorsNode.ContextMenuStrip = this._ResultNodeMenu;
				
				foreach(string err in errorsList) {
					var ErrNode           = new TreeNode();
					ErrNode.Text          = err;
					ErrNode.ForeColor     = Color.Red;
					ErrNode.ImageKey      = "folder";
					ErrNode.SelectedImageKey   = "folder";
					ErrNode.ContextMenuStrip = this._ResultNodeMenu;
					ErrorsNode.Nodes.Add(ErrNode);
				}
				
				Invoke(new Action(() => {
					this._Results.Nodes.Add(ErrorsNode);
				}));
			}
			
			// The counters and start time are set before the timer starts, so its first tick sees
			// this run's values and not the previous run's.
			this._TotalFilesCount   = files.Count;
			this._TotalFiltersCount = filters.Length;
			this._CompletedFilters  = 0;
			this._StartTime         = DateTime.Now;
			
			this._TimerUpdateInfo.Enabled = true;
			this._TimerUpdateInfo.Start();
			
			foreach(var filter in filters) {
				// Each filter makes a full pass over the same file list, and UpdateInfo's formula
				// depends on this reset at the start of each pass.
				this._CompletedFiles = 0;
				// Invoke waits until the UI thread has run the delegate, so the status text
				// changes before matching begins.
				Invoke(new Action(() => {
					this._StageInfo.Text = String.Format("Processing \"{0}\" filter...", filter);
				}));
				
				string Error = "";
				List<string> matches = null;
				try {
					// An invalid pattern makes the Regex constructor throw. The catch below turns
					// that into a red error node and the loop moves on to the next filter. The
					// pattern is tested against the full path, so "\.cs$" matches "C:\x\a.CS" and
					// a pattern can also hit folder names.
					var filterRegex = new Regex(filter, RegexOptions.IgnoreCase);
					matches         = new List<string>();
					foreach(var file in files) {
						if(filterRegex.IsMatch(file)) matches.Add(file);
						this._CompletedFiles++;
						
						// An abort stops this filter's scan after the current file. Its partial
						// matches are still reported, and the outer loop then breaks.
						if(this._FindAbort) break;
					}
				} catch(Exception e) {
					Error = e.Message;
				}
				
				// Counted even when the pattern failed or the scan was cut short, so progress
				// still reaches the next pass.
				this._CompletedFilters++;
				Invoke(new Action(() => {
					this._StageInfo.Text = String.Format("Processing \"{0}\" - done", filter);
				}));
				
				var FilterNode              = new TreeNode();
				FilterNode.ImageKey         = "folder";
				FilterNode.SelectedImageKey = "folder";
				FilterNode.ContextMenuStrip = this._ResultNodeMenu;
				
				// An empty Error means the regex compiled and matches holds the result list.
				if(Error == "") {
					FilterNode.Text = String.Format("Filter \"{0}\" {1} matches", filter, matches.Count);
					if(matches.Count > 0) {
						foreach(var match in matches) {
							var resNode           = new TreeNode();
							resNode.Text          = match;
							resNode.ImageKey      = "file";
							resNode.SelectedImageKey   = "file";
							resNode.ContextMenuStrip = this._ResultNodeMenu;
							FilterNode.Nodes.Add(resNode);
						}
					} else FilterNode.ToolTipText = "No results for this filter";
				} else {
					// A failed filter gets no children. Its text carries the regex error message.
					FilterNode.Text      = String.Format("Filter \"{0}\" error: {1}", filter, Error);
					FilterNode.ForeColor = Color.Red;
				}
				
				Invoke(new Action(() => {
					this._Results.Nodes.Add(FilterNode);
				}));
				
				// An abort stops here after the current filter's node is added. The remaining
				// filters get no node at all.
				if(this._FindAbort) break;
			}
		} else {
			Invoke(new Action(() => {
				this._StageInfo.Text = "Search aborted by the user";
			}));
		}
		
		// Reached on every path, including an abort during the walk, when the timer was never
		// started.
		this._TimerUpdateInfo.Stop();
		this._TimerUpdateInfo.Enabled = false;
		
		// After an abort, the stage text keeps its last value: "Search aborted by the user", or
		// the last filter's "done" message.
		if(!this._FindAbort) {
			Invoke(new Action(() => {
				this._StageInfo.Text = "Search completed";
			}));
		}
		
		// Runs on every path. It enables the button that an abort disabled, restores the "Find"
		// caption so the next click starts a search, fills the bar, and updates the export
		// controls for the new tree.
		Invoke(new Action(() => {
			this._FindButton.Enabled   = true;
			this._FindButton.Text      = "Find";
			this._SearchProgress.Value = 100;
			
			this.ResultMenuManageAbility();
		}));
	}
	
	#endregion
	
	// Constructor ///////////////////////
	
	#region Constructor
	
	public MainForm() {
		
		#region Form initialize code
		
		// MinimumSize is taken from Size after ClientSize is set, so the window cannot shrink
		// below its starting size.
		this.ClientSize = new Size(500, 500);
		this.MinimumSize = this.Size;
		// Icons and images are read by manifest resource name from the entry assembly.
		this.Icon = new Icon(Assembly.GetEntryAssembly().GetManifestResourceStream("icon.ico"));
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Text = "Find•Fs";
		
		this._MainContainer = new SplitContainer();
		this._MainContainer.Location = new Point(3, 3);
		// Leaves a 3 px margin on each side and 50 px at the bottom for the action panel and the
		// status bar.
		this._MainContainer.Size     = new Size(this.ClientSize.Width - 6, this.ClientSize.Height - 50 - 6);
		this._MainContainer.Anchor   = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this._MainContainer.BorderStyle = BorderStyle.None;
		this._MainContainer.BackColor   = Color.LightGray;
		
		this._MainContainer.Panel1MinSize = 200;
		this._MainContainer.Panel2MinSize = 200;
		this._MainContainer.SplitterWidth = 5;
		
		this._LeftContainer = new SplitContainer();
		this._LeftContainer.Location = new Point(0, 0);
		// Dock Fill overrides this size as soon as the container lays out.
		this._LeftContainer.Size     = this._MainContainer.Panel1.Size;
		this._LeftContainer.Dock     = DockStyle.Fill;
		
		this._LeftContainer.BorderStyle = BorderStyle.None;
		this._LeftContainer.BackColor   = Color.LightGray;
		
		this._LeftContainer.Orientation = Orientation.Horizontal;
		
		this._LeftContainer.Panel1MinSize = 200;
		this._LeftContainer.Panel2MinSize = 200;
		this._LeftContainer.SplitterWidth = 5;
		
		this._MainContainer.Panel1.Controls.Add( this._LeftContainer );
		
		this._PathsListMenu = new ContextMenuStrip();
		
		var MenuPathsListAdd        = new ToolStripMenuItem();
		MenuPathsListAdd.Text       = "Add folder";
		MenuPathsListAdd.Image      = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("open.png"));
		MenuPathsListAdd.Click     += (sender, e) => {
			var browser = new FolderBrowserDialog();
			if(browser.ShowDialog().Equals(DialogResult.OK)) this.AddSourcePath(browser.SelectedPath);
		};
		this._PathsListMenu.Items.Add(MenuPathsListAdd);
		
		var MenuPathsListClear      = new ToolStripMenuItem();
		MenuPathsListClear.Text     = "Clear";
		MenuPathsListClear.Image    = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("clear.png"));
		MenuPathsListClear.Click   += (sender, e) => _PathsList.Clear();
		this._PathsListMenu.Items.Add(MenuPathsListClear);
		
		var MenuPathsListCut      = new ToolStripMenuItem();
		MenuPathsListCut.Text     = "Cut";
		MenuPathsListCut.Image    = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("cut.png"));
		MenuPathsListCut.Click   += (sender, e) => _PathsList.Cut();
		this._PathsListMenu.Items.Add(MenuPathsListCut);
		
		var MenuPathsListCopy     = new ToolStripMenuItem();
		MenuPathsListCopy.Text    = "Copy";
		MenuPathsListCopy.Image   = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("copy.png"));
		MenuPathsListCopy.Click  += (sender, e) => _PathsList.Copy();
		this._PathsListMenu.Items.Add(MenuPathsListCopy);
		
		var MenuPathsListPaste    = new ToolStripMenuItem();
		MenuPathsListPaste.Text   = "Paste";
		MenuPathsListPaste.Image  = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("paste.png"));
		MenuPathsListPaste.Click += (sender, e) => _PathsList.Paste();
		this._PathsListMenu.Items.Add(MenuPathsListPaste);
		
		var PathsListLabel       = new Label();
		PathsListLabel.Location  = new Point(0, 0);
		PathsListLabel.Size      = new Size(this._LeftContainer.Panel1.ClientSize.Width, 15);
		PathsListLabel.Anchor    = AnchorStyles.Top | AnchorStyles.Left  | AnchorStyles.Right;
		PathsListLabel.BackColor = this.BackColor;
		PathsListLabel.Text      = "Paths for search:";
		
		this._LeftContainer.Panel1.Controls.Add(PathsListLabel);
		
		this._PathsList = new TextBox();
		this._PathsList.Location  = new Point(0, PathsListLabel.Height);
		this._PathsList.Size = new Size(PathsListLabel.Width,
		                                this._LeftContainer.Panel1.ClientSize.Height - PathsListLabel.Height);
		
		this._PathsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this._PathsList.BorderStyle = BorderStyle.FixedSingle;
		
		this._PathsList.Multiline = true;
		this._PathsList.WordWrap  = false;
		
		this._PathsList.Font = new Font("Consolas", 10, FontStyle.Regular, GraphicsUnit.Point);
		
		this._PathsList.ContextMenuStrip = this._PathsListMenu;
		// On a right-click, Clear is enabled only when there is text, and Cut and Copy only when
		// there is a selection. Add (0) and Paste (4) are never disabled.
		this._PathsList.MouseDown       += (sender, e) => {
			if(e.Button.Equals(MouseButtons.Right)) {
				this._PathsList.ContextMenuStrip.Items[1].Enabled = this._PathsList.TextLength > 0;
				this._PathsList.ContextMenuStrip.Items[2].Enabled = this._PathsList.SelectionLength > 0;
				this._PathsList.ContextMenuStrip.Items[3].Enabled = this._PathsList.SelectionLength > 0;
			}
		};
		
		this._PathsList.AllowDrop = true;
		// Every drag is accepted on entry, and the DragDrop handler does the filtering.
		this._PathsList.DragEnter += (sender, e) => e.Effect = DragDropEffects.All;
		this._PathsList.DragDrop  += (sender, e) => {
			string[] items = (string[]) e.Data.GetData(DataFormats.FileDrop);
			// Only dropped folders are added. Dropped files fail Directory.Exists and are ignored.
			foreach(string path in items) if(Directory.Exists(path)) this.AddSourcePath(path);
		};
		
		this._LeftContainer.Panel1.Controls.Add(this._PathsList);
		
		this._FindFiltersMenu = new ContextMenuStrip();
		
		var FiltersListClear      = new ToolStripMenuItem();
		FiltersListClear.Text     = "Clear";
		FiltersListClear.Image    = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("clear.png"));
		FiltersListClear.Click   += (sender, e) => _FindFilters.Clear();
		this._FindFiltersMenu.Items.Add(FiltersListClear);
		
		var FiltersListCut      = new ToolStripMenuItem();
		FiltersListCut.Text     = "Cut";
		FiltersListCut.Image    = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("cut.png"));
		FiltersListCut.Click   += (sender, e) => _FindFilters.Cut();
		this._FindFiltersMenu.Items.Add(FiltersListCut);
		
		var FiltersListCopy     = new ToolStripMenuItem();
		FiltersListCopy.Text    = "Copy";
		FiltersListCopy.Image   = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("copy.png"));
		FiltersListCopy.Click  += (sender, e) => _FindFilters.Copy();
		this._FindFiltersMenu.Items.Add(FiltersListCopy);
		
		var FiltersListPaste    = new ToolStripMenuItem();
		FiltersListPaste.Text   = "Paste";
		FiltersListPaste.Image  = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("paste.png"));
		FiltersListPaste.Click += (sender, e) => _FindFilters.Paste();
		this._FindFiltersMenu.Items.Add(FiltersListPaste);
		
		var FiltersListLabel       = new Label();
		FiltersListLabel.Location  = new Point(0, 0);
		FiltersListLabel.Size      = new Size(this._LeftContainer.Panel2.ClientSize.Width, 15);
		FiltersListLabel.Anchor    = AnchorStyles.Top | AnchorStyles.Left  | AnchorStyles.Right;
		FiltersListLabel.BackColor = this.BackColor;
		FiltersListLabel.Text      = "Search filters:";
		
		this._LeftContainer.Panel2.Controls.Add(FiltersListLabel);
		
		this._FindFilters = new TextBox();
		this._FindFilters.Location  = new Point(0, FiltersListLabel.Height);
		this._FindFilters.Size = new Size(FiltersListLabel.Width,
		this._LeftContainer.Panel2.ClientSize.Height - FiltersListLabel.Height);
		
		this._FindFilters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this._FindFilters.BorderStyle = BorderStyle.FixedSingle;
		
		this._FindFilters.Multiline = true;
		this._FindFilters.WordWrap  = false;
		
		this._FindFilters.Font = new Font("Consolas", 10, FontStyle.Regular, GraphicsUnit.Point);
		
		this._FindFilters.ContextMenuStrip = this._FindFiltersMenu;
		// Same rule as the paths menu, shifted down one index because this menu has no Add item.
		this._FindFilters.MouseDown       += (sender, e) => {
			if(e.Button.Equals(MouseButtons.Right)) {
				this._FindFilters.ContextMenuStrip.Items[0].Enabled = this._FindFilters.TextLength > 0;
				this._FindFilters.ContextMenuStrip.Items[1].Enabled = this._FindFilters.SelectionLength > 0;
				this._FindFilters.ContextMenuStrip.Items[2].Enabled = this._FindFilters.SelectionLength > 0;
			}
		};
		
		this._LeftContainer.Panel2.Controls.Add(this._FindFilters);
		
		this._ResultsMenu = new ContextMenuStrip();
		
		var MenuResultsClear   = new ToolStripMenuItem();
		MenuResultsClear.Text  = "Clear";
		MenuResultsClear.Image = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("clear.png"));
		MenuResultsClear.Click += (sender, e) => {
			this._Results.Nodes.Clear();
			this.ResultMenuManageAbility();
		};
		this._ResultsMenu.Items.Add(MenuResultsClear);
		
		var MenuResultsSave   = new ToolStripMenuItem();
		MenuResultsSave.Text  = "Export";
		MenuResultsSave.Image = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("save.png"));
		MenuResultsSave.Click += SaveResultsClick;
		this._ResultsMenu.Items.Add(MenuResultsSave);
		
		this._ResultNodeMenu = new ContextMenuStrip();
		
		var MenuResultNodesCopy   = new ToolStripMenuItem();
		MenuResultNodesCopy.Text  = "Copy";
		MenuResultNodesCopy.Image = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("copy.png"));
		// A second-level node copies its own text. A top-level node copies all of its children's
		// texts, each followed by CRLF. A group with no children leaves buf empty, and the Length
		// check skips SetText, so the clipboard is left unchanged.
		MenuResultNodesCopy.Click+= (sender, e) => {
			var node = this._Results.SelectedNode;
			if(node != null) {
				string buf = "";
				if(node.Level == 1) buf = this._Results.SelectedNode.Text;
				else if(node.Level == 0) foreach(TreeNode nestedNode in node.Nodes) buf += nestedNode.Text + "\r\n";
				
				if(buf.Length > 0) Clipboard.SetText(buf);
			}
		};
		this._ResultNodeMenu.Items.Add(MenuResultNodesCopy);
		
		var MenuResultNodesDelete   = new ToolStripMenuItem();
		MenuResultNodesDelete.Text  = "Delete";
		MenuResultNodesDelete.Image = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("delete.png"));
		MenuResultNodesDelete.Click+= (sender, e) => {
			var node = this._Results.SelectedNode;
			// Removes the selected node together with its children, then updates Export in case
			// the tree is now empty.
			if(node != null) this._Results.Nodes.Remove(node);
			this.ResultMenuManageAbility();
		};
		this._ResultNodeMenu.Items.Add(MenuResultNodesDelete);
		
		var MenuResultOpenLocation   = new ToolStripMenuItem();
		MenuResultOpenLocation.Text  = "Open file location";
		MenuResultOpenLocation.Image = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("folder.png"));
		MenuResultOpenLocation.Click += (sender, e) => {
			var node = this._Results.SelectedNode;
			if(node != null && node.Level == 1) {
				// The folder is the text up to the last directory separator, so this relies on a
				// child text being a full file path.
				string path = node.Text.Substring(0, node.Text.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
				try {
					// The folder is passed to explorer in quotes, so a path containing spaces
					// stays one argument.
					System.Diagnostics.Process.Start("explorer", "\"" + path + "\"");
				} catch(Exception Error) {
					MessageBox.Show(String.Format("command \"explorer {0}\" execution error: {1}", path, Error.Message),
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		};
		this._ResultNodeMenu.Items.Add(MenuResultOpenLocation);
		
		// The keys "folder", "file" and "error" are the ImageKey values that FindTask assigns to
		// nodes.
		var ImageList = new ImageList();
		ImageList.ColorDepth = ColorDepth.Depth32Bit;
		ImageList.ImageSize  = new Size(16,16);
		ImageList.Images.Add("folder", Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("folder.png")));
		ImageList.Images.Add("file",   Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("file.png")));
		ImageList.Images.Add("error",  Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("error.png")));
		
		var ResultsListLabel       = new Label();
		ResultsListLabel.Location  = new Point(0, 0);
		ResultsListLabel.Size      = new Size(this._MainContainer.Panel2.ClientSize.Width, 15);
		ResultsListLabel.Anchor    = AnchorStyles.Top | AnchorStyles.Left  | AnchorStyles.Right;
		ResultsListLabel.BackColor = this.BackColor;
		ResultsListLabel.Text      = "Search results:";
		
		this._MainContainer.Panel2.Controls.Add(ResultsListLabel);
		
		this._Results = new TreeView();
		this._Results.Location  = new Point(0, ResultsListLabel.Height);
		this._Results.Size = new Size(ResultsListLabel.Width,
		this._MainContainer.Panel2.ClientSize.Height - ResultsListLabel.Height);
		
		this._Results.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this._Results.BorderStyle = BorderStyle.FixedSingle;
		
		this._Results.Font = new Font("Consolas", 10, FontStyle.Regular, GraphicsUnit.Point);
		
		this._Results.ItemHeight = 18;
		
		this._Results.ImageList = ImageList;
		this._Results.ContextMenuStrip = this._ResultsMenu;
		this._Results.ShowRootLines = true;
		this._Results.ShowPlusMinus = true;
		this._Results.Scrollable    = true;
		this._Results.ShowNodeToolTips = true;
		this._Results.MouseClick += (sender, e) => {
			if(e.Button.Equals(MouseButtons.Right)) {
				// A right-click selects the node under the pointer, or none on empty space, so the
				// node menu's Copy, Delete and Open act on that node. Open file location is
				// enabled only for a second-level node.
				this._Results.SelectedNode = this._Results.GetNodeAt(e.Location);
				this._ResultNodeMenu.Items[2].Enabled = this._Results.SelectedNode != null && this._Results.SelectedNode.Level == 1;
			}
		};
		
		this._MainContainer.Panel2.Controls.Add(this._Results);
		
		this._ActionsBox = new Panel();
		// The action panel sits 1 px below the main container inside the 50 px bottom strip, and
		// is anchored to the bottom so it follows resizing.
		this._ActionsBox.Location = new Point(0, this._MainContainer.Top + this._MainContainer.Height + 1);
		this._ActionsBox.Size = new Size(this.ClientSize.Width, 26);
		this._ActionsBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		
		this._SaveResults = new Button();
		this._SaveResults.Size     = new Size(75, 24);
		// Export sits 2 px from the right edge, Find sits 5 px to its left, and the progress bar
		// fills the space from x = 3 up to 5 px before Find.
		this._SaveResults.Location = new Point(this._ActionsBox.Width - this._SaveResults.Width - 2, 2);
		this._SaveResults.Anchor   = AnchorStyles.Bottom | AnchorStyles.Right;
		// The leading spaces leave room for the image, which is aligned middle-left.
		this._SaveResults.Text     = "    Export";
		this._SaveResults.Image    = Image.FromStream(Assembly.GetEntryAssembly().GetManifestResourceStream("save.png"));
		this._SaveResults.ImageAlign = ContentAlignment.MiddleLeft;
		this._SaveResults.Click   += SaveResultsClick;
		this._ActionsBox.Controls.Add(this._SaveResults);
		
		this._FindButton = new Button();
		this._FindButton.Size     = new Size(this._SaveResults.Width, this._SaveResults.Height);
		this._FindButton.Location = new Point(this._SaveResults.Left - this._FindButton.Width - 5, this._SaveResults.Top);
		this._FindButton.Anchor   = AnchorStyles.Bottom | AnchorStyles.Right;
		this._FindButton.Text     = "Find";
		this._FindButton.Click   += FindButtonClick;
		this._ActionsBox.Controls.Add(this._FindButton);
		
		this._SearchProgress = new ProgressBar();
		this._SearchProgress.Location = new Point(3, this._SaveResults.Top + 1);
		this._SearchProgress.Size     = new Size(this._FindButton.Left - 5 - 3, this._SaveResults.Height - 2);
		this._SearchProgress.Anchor   = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this._ActionsBox.Controls.Add(this._SearchProgress);
		
		this._StatusBar = new StatusStrip();
		this._StatusBar.Dock = DockStyle.Bottom;
		this._StatusBar.SizingGrip = false;
		// Labels are added left to right: elapsed, remaining, files and stage, with a grey "|"
		// label between each pair.
		this._StatusBar.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
		
		this._ElapsedInfo           = new ToolStripStatusLabel();
		this._ElapsedInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
		this._ElapsedInfo.Font      = new Font("Segoe UI", 9, FontStyle.Regular);
		this._ElapsedInfo.Alignment = ToolStripItemAlignment.Left;
		this._ElapsedInfo.TextAlign = ContentAlignment.MiddleLeft;
		this._StatusBar.Items.Add(this._ElapsedInfo);
		
		var split = new ToolStripStatusLabel();
		split.DisplayStyle = ToolStripItemDisplayStyle.Text;
		split.Font        = new Font("Segoe UI", 9, FontStyle.Bold);
		split.Alignment   = ToolStripItemAlignment.Left;
		split.TextAlign   = ContentAlignment.MiddleCenter;
		split.ForeColor   = Color.Gray;
		split.Text        = "|";
		this._StatusBar.Items.Add(split);
		
		this._RemainingInfo         = new ToolStripStatusLabel();
		this._RemainingInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
		this._RemainingInfo.Font    = new Font("Segoe UI", 9, FontStyle.Regular);
		this._RemainingInfo.Alignment = ToolStripItemAlignment.Left;
		this._RemainingInfo.TextAlign = ContentAlignment.MiddleLeft;
		this._StatusBar.Items.Add(this._RemainingInfo);
		
		var split2 = new ToolStripStatusLabel();
		split2.DisplayStyle = ToolStripItemDisplayStyle.Text;
		split2.Font        = new Font("Segoe UI", 9, FontStyle.Bold);
		split2.Alignment   = ToolStripItemAlignment.Left;
		split2.TextAlign   = ContentAlignment.MiddleCenter;
		split2.ForeColor   = Color.Gray;
		split2.Text        = "|";
		this._StatusBar.Items.Add(split2);
		
		this._FilesCountInfo         = new ToolStripStatusLabel();
		this._FilesCountInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
		this._FilesCountInfo.Font    = new Font("Segoe UI", 9, FontStyle.Regular);
		this._FilesCountInfo.Alignment = ToolStripItemAlignment.Left;
		this._FilesCountInfo.TextAlign = ContentAlignment.MiddleLeft;
		this._StatusBar.Items.Add(this._FilesCountInfo);
		
		var split3 = new ToolStripStatusLabel();
		split3.DisplayStyle = ToolStripItemDisplayStyle.Text;
		split3.Font        = new Font("Segoe UI", 9, FontStyle.Bold);
		split3.Alignment   = ToolStripItemAlignment.Left;
		split3.TextAlign   = ContentAlignment.MiddleCenter;
		split3.ForeColor   = Color.Gray;
		split3.Text        = "|";
		this._StatusBar.Items.Add(split3);
		
		this._StageInfo = new ToolStripStatusLabel();
		this._StageInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
		this._StageInfo.Font    = new Font("Segoe UI", 9, FontStyle.Regular);
		this._StageInfo.Alignment = ToolStripItemAlignment.Left;
		this._StageInfo.TextAlign = ContentAlignment.MiddleLeft;
		this._StatusBar.Items.Add(this._StageInfo);
		
		this._TimerUpdateInfo = new System.Timers.Timer();
		this._TimerUpdateInfo.Interval = 1000;
		// The timer stays off until FindTask enables it after the folder walk.
		this._TimerUpdateInfo.Enabled = false;
		// System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms while it is
		// enabled, so UpdateInfo is run on the UI thread through Invoke.
		this._TimerUpdateInfo.Elapsed += (sender, e) => {
			Invoke(new Action(this.UpdateInfo));
		};
		
		this.Controls.Add(this._MainContainer);
		this.Controls.Add(this._ActionsBox);
		this.Controls.Add(this._StatusBar);
		
		// The tree starts empty, so this disables Export. The labels show placeholders until
		// UpdateInfo first runs.
		this.ResultMenuManageAbility();
		this._ElapsedInfo.Text   = "Elapled: -:--:--";
		this._RemainingInfo.Text = "Remaining: -:--:--";
		this._FilesCountInfo.Text = "Files: -/-";
		
		#endregion
	}
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Each setter only replaces the field. The control already placed on the form and its event
	/// handlers stay as they were.
	/// </summary>
	public System.Windows.Forms.Button FindButton { get { return _FindButton; } set { _FindButton = value; } }
	
	public System.Windows.Forms.TextBox PathsList { get { return _PathsList; } set { _PathsList = value; } }
	
	public System.Windows.Forms.TextBox FindFilters { get { return _FindFilters; } set { _FindFilters = value; } }
	
	/// <summary>
	/// This flag and FindAbort2 both read and write _FindAbort, so setting either one stops a
	/// running search at its next check.
	/// </summary>
	public bool FindAbort { get { return _FindAbort; } set { _FindAbort = value; } }
	
	public bool FindAbort2 { get { return _FindAbort; } set { _FindAbort = value; } }
	
	public System.Windows.Forms.ContextMenuStrip ResultNodeMenu { get { return _ResultNodeMenu; } set { _ResultNodeMenu = value; } }
	
	/// <summary>
	/// These counter properties expose the same fields that FindTask writes and UpdateInfo reads,
	/// so setting them during a search changes the progress shown.
	/// </summary>
	public int TotalFilesCount { get { return _TotalFilesCount; } set { _TotalFilesCount = value; } }
	
	public int TotalFiltersCount { get { return _TotalFiltersCount; } set { _TotalFiltersCount = value; } }
	
	public int CompletedFilters { get { return _CompletedFilters; } set { _CompletedFilters = value; } }
	
	public System.DateTime StartTime { get { return _StartTime; } set { _StartTime = value; } }
	
	/// <summary>
	/// The Elapsed handler was attached only to the timer created in the constructor. A timer
	/// assigned here does not call UpdateInfo unless it gets its own handler.
	/// </summary>
	public System.Timers.Timer TimerUpdateInfo { get { return _TimerUpdateInfo; } set { _TimerUpdateInfo = value; } }
	
	public int CompletedFiles { get { return _CompletedFiles; } set { _CompletedFiles = value; } }
	
	public System.Windows.Forms.SplitContainer MainContainer { get { return _MainContainer; } set { _MainContainer = value; } }
	
	public System.Windows.Forms.SplitContainer LeftContainer { get { return _LeftContainer; } set { _LeftContainer = value; } }
	
	public System.Windows.Forms.ContextMenuStrip PathsListMenu { get { return _PathsListMenu; } set { _PathsListMenu = value; } }
	
	public System.Windows.Forms.TextBox PathsList2 { get { return _PathsList; } set { _PathsList = value; } }
	
	public System.Windows.Forms.ContextMenuStrip FindFiltersMenu { get { return _FindFiltersMenu; } set { _FindFiltersMenu = value; } }
	
	public System.Windows.Forms.TextBox FindFilters2 { get { return _FindFilters; } set { _FindFilters = value; } }
	
	public System.Windows.Forms.ContextMenuStrip ResultsMenu { get { return _ResultsMenu; } set { _ResultsMenu = value; } }
	
	public System.Windows.Forms.ContextMenuStrip ResultNodeMenu2 { get { return _ResultNodeMenu; } set { _ResultNodeMenu = value; } }
	
	public System.Windows.Forms.TreeView Results { get { return _Results; } set { _Results = value; } }
	
	public System.Windows.Forms.Panel ActionsBox { get { return _ActionsBox; } set { _ActionsBox = value; } }
	
	public System.Windows.Forms.Button SaveResults { get { return _SaveResults; } set { _SaveResults = value; } }
	
	public System.Windows.Forms.Button FindButton2 { get { return _FindButton; } set { _FindButton = value; } }
	
	public System.Windows.Forms.ProgressBar SearchProgress { get { return _SearchProgress; } set { _SearchProgress = value; } }
	
	public System.Windows.Forms.StatusStrip StatusBar { get { return _StatusBar; } set { _StatusBar = value; } }
	
	public System.Windows.Forms.ToolStripStatusLabel ElapsedInfo { get { return _ElapsedInfo; } set { _ElapsedInfo = value; } }
	
	public System.Windows.Forms.ToolStripStatusLabel RemainingInfo { get { return _RemainingInfo; } set { _RemainingInfo = value; } }
	
	public System.Windows.Forms.ToolStripStatusLabel FilesCountInfo { get { return _FilesCountInfo; } set { _FilesCountInfo = value; } }
	
	public System.Windows.Forms.ToolStripStatusLabel StageInfo { get { return _StageInfo; } set { _StageInfo = value; } }
	
	public System.Timers.Timer TimerUpdateInfo2 { get { return _TimerUpdateInfo; } set { _TimerUpdateInfo = value; } }
	
	#endregion

}

}
