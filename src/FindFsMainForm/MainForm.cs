/*
 * Lets the user collect folder paths and regular-expression filters, then runs the search off the
 * UI thread. FindButtonClick snapshots both text boxes and starts FindTask on a task. FindTask
 * first walks every folder into a flat list of file paths, then tests each path against each
 * filter and adds one timestamped node per run to the results tree. Worker code touches controls
 * only through Invoke. A System.Timers.Timer drives the status bar through LoadProgressUpdate
 * during the walk and FindProgressUpdate during matching; both read counters shared with the
 * worker, and those counters are reset by FindTask before each stage.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Drawing;
using System.Windows.Forms;
using Extensions;

namespace FindFsMainForm
{
    partial class MainForm
    {
        // Add path to user paths list
        internal void AddSourcePath(string path)
        {
            // Trailing line breaks are trimmed and exactly one CRLF is appended, so blank lines
            // never pile up: "C:\a\r\n\r\n" plus "C:\b" gives "C:\a\r\nC:\b", and an empty list
            // gets just "C:\b".
            string value = _PathsList.Text;
            if (value.Length > 0)   // add end of line if list is not empty
                value = value.TrimEnd('\r', '\n') + "\r\n";
            _PathsList.Text = value + path;
        }

        #region sources and filters list context menu handlers

        // add source path hanler
        public void AddSourcePathClick(object sender, EventArgs e)
        {
            var FindFolderDialog = new FolderBrowserDialog();
            // Cancelling the dialog adds nothing.
            if (FindFolderDialog.ShowDialog() == DialogResult.OK)
                AddSourcePath(FindFolderDialog.SelectedPath);
        }

        // sources list context menu manage
        public void PathsListMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Indexes follow the menu built in the constructor (0 Add folder, 1 Clear, 2 Cut,
                // 3 Copy, 4 Paste). Clear needs text, while Cut and Copy need a selection; Add
                // folder and Paste are never disabled here.
                _PathsList.ContextMenuStrip.Items[1].Enabled = _PathsList.TextLength > 0;
                _PathsList.ContextMenuStrip.Items[2].Enabled = _PathsList.SelectionLength > 0;
                _PathsList.ContextMenuStrip.Items[3].Enabled = _PathsList.SelectionLength > 0;
            }
        }

        // filters list context menu manage
        public void FindFiltersMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // This menu has no Add item, so the indexes shift by one (0 Clear, 1 Cut, 2 Copy,
                // 3 Paste).
                _FindFilters.ContextMenuStrip.Items[0].Enabled = _FindFilters.TextLength > 0;
                _FindFilters.ContextMenuStrip.Items[1].Enabled = _FindFilters.SelectionLength > 0;
                _FindFilters.ContextMenuStrip.Items[2].Enabled = _FindFilters.SelectionLength > 0;
            }
        }

        #endregion sources and filters list context menu handlers

        #region result finding

        // set results save and clear options ability
        internal void ResultMenuManageAbility()
        {
            // Items 0 and 1 of the results menu are Clear and Export. They share the Export
            // button's state, which is enabled only while the tree has at least one search node.
            _SaveResults.Enabled = _Results.Nodes.Count > 0;
            _ResultsMenu.Items[0].Enabled = _SaveResults.Enabled;
            _ResultsMenu.Items[1].Enabled = _SaveResults.Enabled;
        }

        // save results to file
        internal void SaveResultsClick(object sender, EventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "list";
            saveFileDialog.Filter = @"File names list (*.list)|*.list|Plain text file (*.txt)|*.txt";
            saveFileDialog.AddExtension = true;
            saveFileDialog.Title = "Select file";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // AppendText adds to an existing file instead of replacing it, so exporting twice
                // to the same file keeps both copies. Each top-level node is written as "[text]",
                // followed by its direct children and a blank line; deeper levels are not written.
                StreamWriter sw = File.AppendText(saveFileDialog.FileName);
                try
                {
                    foreach (TreeNode node in _Results.Nodes)
                    {
                        sw.WriteLine(string.Format("[{0}]", node.Text));
                        foreach (TreeNode subNode in node.Nodes)
                            sw.WriteLine(subNode.Text);
                        sw.WriteLine();
                    }
                }
                finally
                {
                    // The file is closed even when a write fails.
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        // copy result node clickboard command handler
        public void ResultCopyClick(object sender, EventArgs e)
        {
            var node = _Results.SelectedNode;
            if (node != null)
            {
                string s = "";
                // Level 2 is a file or error-detail line; its text is copied alone. Level 1 is a
                // filter or error-summary node; its children are joined with a CRLF after each
                // one. A level-0 search node leaves s empty, so the clipboard is left untouched.
                if (node.Level == 2)
                    s = _Results.SelectedNode.Text;
                else if (node.Level == 1)
                    foreach (TreeNode N in node.Nodes)
                        s += N.Text + "\r\n";
                if (s != "")
                    Clipboard.SetText(s);
            }
        }

        // manage result node context menu state
        public void ResultMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The node under the cursor is selected first, so the node menu acts on the
                // clicked node. GetNodeAt returns null on empty space.
                _Results.SelectedNode = _Results.GetNodeAt(e.Location);
                bool IsLeafNode = (_Results.SelectedNode != null && _Results.SelectedNode.Level == 2);
                // Copy is shown for leaf lines and for any node with children. Delete (item 1) is
                // left as it is.
                _ResultNodeMenu.Items[0].Visible = IsLeafNode || (_Results.SelectedNode != null && _Results.SelectedNode.Nodes.Count > 0);
                // Open file location is hidden for red nodes, because error details carry a
                // message rather than a file path.
                _ResultNodeMenu.Items[2].Visible = (IsLeafNode && _Results.SelectedNode.ForeColor != Color.Red);
            }
        }

        #endregion result finding

        #region search processing & updating

        // update files list loading progress
        internal void LoadProgressUpdate()
        {
            TimeSpan elapsed = DateTime.Now - _StartTime;
            string elapsedSt = string.Format("Elapsed: {0}:{1:d2}:{2:d2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
            string filesSt = string.Format("Files: {0}", _TotalFilesCount);
            // Timer Elapsed events run on a pool thread, so the strings are built there and only
            // the label assignments are marshalled to the UI thread.
            Invoke(new Action(() => {
                _ElapsedInfo.Text = elapsedSt;
                _FilesCountInfo.Text = filesSt;
                _StageInfo.Text = "Loading files list...";
            }),new object[0]);
        }

        // update progress from timer call
        internal void ProgressTimerLoadElapsed(object sender, ElapsedEventArgs e)
        {
            LoadProgressUpdate();
        }

        // build full list of files to analyse
        internal void BuildLinearFilesList(string path, List<string> FilesList, List<string> ErrorList)
        {
            // recursive function to build full FilesList
            // subdirectory files
            if (Directory.Exists(path) && !_FindAbort)
            {
                // If GetDirectories succeeds and GetFiles throws, dirs stays set, so subfolders
                // are still walked while this folder's files are skipped and its error is
                // recorded.
                string[] dirs = null, files = null;
                try
                {
                    dirs = Directory.GetDirectories(path);
                    files = Directory.GetFiles(path);
                }
                catch (Exception ex)
                {
                    ErrorList.Add(string.Format("\"{0}\" access error: {1}", path, ex.Message));
                }
                if (dirs != null)
                {
                    // The walk is depth-first, so a subfolder's files enter the list before the
                    // files of its parent. The abort flag is checked on entry to each folder.
                    foreach (string dir in dirs)
                        BuildLinearFilesList(dir, FilesList, ErrorList);
                }
                // add files to full list
                if (files != null)
                {
                    foreach (string file in files)
                        FilesList.Add(file);
                    // _TotalFilesLocker must already exist; FindTask creates it before the first
                    // call.
                    lock (_TotalFilesLocker)
                        _TotalFilesCount += files.Length;
                }
            }
        }

        // update results find progress
        internal void FindProgressUpdate()
        {
            // Example: 1000 files, 3 filters, 1 filter done and 250 files into the next gives
            // Total 3000 and Value 1250. The percent is 41.67, which rounds to 42. Math.Min keeps
            // the value within Total.
            int Total = _TotalFilesCount * _TotalFiltersCount,
                Value = Math.Min(_TotalFilesCount * _CompletedFilters + _CompletedFiles, Total);
            TimeSpan elapsed = DateTime.Now - _StartTime;
            int percent = Convert.ToInt32(100.0 * Value / Total);
            string remaining = "Remaining: ";
            string elapsedSt = string.Format("Elapsed: {0}:{1:d2}:{2:d2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
            string filesSt = string.Format("Files: {0}/{1}", _CompletedFiles, _TotalFilesCount);
            string filtersSt = string.Format("Apply filters: {0}/{1}", _CompletedFilters, _TotalFiltersCount);
            // calculate and format remaining time string
            if (Value > 0)
            {
                // The rate is measured in work units per tick. At 1250 units in 10 s, the
                // remaining 1750 units take 14 s, shown as "0:00:14".
                double rate = (double)Value / elapsed.Ticks;
                var rem = new TimeSpan(Convert.ToInt64((Total - Value) / rate));
                remaining += string.Format("{0}:{1:d2}:{2:d2}", rem.Hours, rem.Minutes, rem.Seconds);
            }
            else
                remaining += "-:--:--";
            // apply changes
            Invoke(new Action(() =>
            {
                _ElapsedInfo.Text = elapsedSt;
                _FilesCountInfo.Text = filesSt;
                _RemainingInfo.Text = remaining;
                _StageInfo.Text = filtersSt;
                _SearchProgress.Value = percent;
            }),
                      new object[0]);
        }

        internal void ProgressTimerFindElapsed(object sender, ElapsedEventArgs e)
        {
            FindProgressUpdate();
        }

        // search manager
        internal void FindTask(string[] paths, string[] filters)
        {
            // change state to abort
            _FindAbort = false;
            // FindTask runs on a worker task. The button, which the click handler disabled, is
            // re-enabled as Abort so that the next click sets _FindAbort.
            Invoke(new Action(() => { _FindButton.Text = @"Abort"; _FindButton.Enabled = true; }),
                      new object[0]);
            // files list loading
            List<string> FilesList = new List<string>();  // search base
            List<string> ErrorList = new List<string>();  // errors
            _StartTime = DateTime.Now;
            _ProgressTimer.Interval = 500;
            // The load handler is attached only for the walk and detached at the end of it.
            // Removing a new delegate works because delegates compare equal by target and method,
            // so only one update routine is attached at a time.
            _ProgressTimer.Elapsed += new ElapsedEventHandler(ProgressTimerLoadElapsed);
            _ProgressTimer.Enabled = true;
            _ProgressTimer.Start();
            // The counter and its lock are reset before the walk, because the timer may read the
            // counter as soon as it starts.
            _TotalFilesCount = 0;
            _TotalFilesLocker = new object();
            // Every line of the paths box is walked. Lines that are not existing directories fail
            // the Directory.Exists check and add nothing.
            foreach (string s in paths)
                BuildLinearFilesList(s, FilesList, ErrorList);
            _ProgressTimer.Stop();
            _ProgressTimer.Enabled = false;
            _ProgressTimer.Elapsed -= new ElapsedEventHandler(ProgressTimerLoadElapsed);
            // The walk is over, so the status bar is cleared before matching starts.
            Invoke(new Action(() =>
            {
                _ElapsedInfo.Text = "Elapsed: -:--:--";
                _RemainingInfo.Text = "Remaining: -:--:--";
                _FilesCountInfo.Text = "Files: -/-";
                _StageInfo.Text = "Ready for Finding";
            }),
                      new object[0]);
            // if not aborted
            if (!_FindAbort)
            {
                // create new node for new record in result tree view
                TreeNode FindNode = new TreeNode(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // Image keys must match the names registered in the tree's ImageList in the
                // constructor.
                FindNode.ImageKey = "find";
                FindNode.SelectedImageKey = "find";
                // show file list build errors
                if (ErrorList.Count > 0)
                {
                    var errData = new TreeNode();
                    errData.Text = string.Format("Files list build with {0} errors", ErrorList.Count);
                    errData.ImageKey = "error";
                    errData.SelectedImageKey = "error";
                    // Error nodes share the node menu; their red colour is what hides Open file
                    // location in ResultMouseClick.
                    errData.ContextMenuStrip = _ResultNodeMenu;
                    foreach (string s in ErrorList)
                    {
                        var errDetails = new TreeNode();
                        errDetails.Text = s;
                        errDetails.ForeColor = Color.Red;
                        errDetails.ImageKey = "folder";
                        errDetails.SelectedImageKey = "folder";
                        errDetails.ContextMenuStrip = _ResultNodeMenu;
                        errData.Nodes.Add(errDetails);
                    }
                    FindNode.Nodes.Add(errData);
                }
                // The search node is added to the tree before filtering starts. Filter nodes are
                // added to it later, each through Invoke.
                Invoke(new Action(() => { _Results.Nodes.Add(FindNode); _Results.TopNode = FindNode; }),
                        new object[0]);
                // files-search list identify
                _TotalFiltersCount = filters.Length;
                // Progress counters restart for the matching stage, and the elapsed time restarts
                // with them, so the remaining-time estimate covers only matching.
                _CompletedFilters = 0;
                _CompletedLocker = new object();
                _StartTime = DateTime.Now;
                _ProgressTimer.Interval = 500;
                _ProgressTimer.Elapsed += new ElapsedEventHandler(ProgressTimerFindElapsed);
                _ProgressTimer.Enabled = true;
                _ProgressTimer.Start();
                // search files list by each filter
                foreach (string s in filters)
                {
                    // _CompletedFiles counts per filter and feeds both the "Files: x/y" label and
                    // the overall progress value.
                    lock (_CompletedLocker)
                        _CompletedFiles = 0;
                    string errorMessage = "";
                    List<string> ResultsList = null;  // search results paths
                    try
                    {
                        // Each filter line is a case-insensitive regular expression tested against
                        // the full path. An invalid pattern throws here, and the catch below turns
                        // the exception into a red filter node.
                        var r = new Regex(s, RegexOptions.IgnoreCase);
                        ResultsList = new List<string>();
                        foreach (string n in FilesList)
                        {
                            if (r.IsMatch(n))
                                ResultsList.Add(n);
                            lock (_CompletedLocker)
                                _CompletedFiles++;
                            // Abort is checked after every file. The matches found so far are
                            // still reported as this filter's node.
                            if (_FindAbort)
                                break;
                        }
                    }
                    catch (Exception e) { errorMessage = e.Message; }
                    // The filter counts as completed even after an error or an abort, so progress
                    // keeps moving.
                    lock (_CompletedLocker)
                        _CompletedFilters++;
                    var FilterNode = new TreeNode();
                    FilterNode.ImageKey = "folder";
                    FilterNode.SelectedImageKey = "folder";
                    FilterNode.ContextMenuStrip = _ResultNodeMenu;
                    if (errorMessage == "")
                    {
                        FilterNode.Text = string.Format("Filter \"{0}\" {1} matches", s, ResultsList.Count);
                        if (ResultsList.Count > 0)
                            foreach (string S in ResultsList)
                            {
                                var SubNode = new TreeNode(S);
                                SubNode.ImageKey = "file";
                                SubNode.SelectedImageKey = "file";
                                SubNode.ContextMenuStrip = _ResultNodeMenu;
                                FilterNode.Nodes.Add(SubNode);
                            }
                        else
                            FilterNode.ToolTipText = "No results for this filter";
                    }
                    else
                    {
                        FilterNode.Text = string.Format("Filter \"{0}\" error: {1}", s, errorMessage);
                        FilterNode.ForeColor = Color.Red;
                    }
                    // FindNode is already in the tree, which belongs to the UI thread, so children
                    // must be added through Invoke.
                    Invoke(new Action(() => FindNode.Nodes.Add(FilterNode)), new object[0]);
                    // Breaking after the partial node is added leaves the remaining filters
                    // unreported.
                    if (_FindAbort)
                        break;
                }
                _ProgressTimer.Stop();
                _ProgressTimer.Enabled = false;
                _ProgressTimer.Elapsed -= new ElapsedEventHandler(ProgressTimerFindElapsed);
                Invoke(new Action(() =>
                {
                    _ElapsedInfo.Text = "Elapsed: -:--:--";
                    _RemainingInfo.Text = "Remaining: -:--:--";
                    _FilesCountInfo.Text = "Files: -/-";
                    _SearchProgress.Value = 0;
                }),
                          new object[0]);
                // result to clipboard handle
                if (!_FindAbort)
                    Invoke(new Action(()=>Clipboard.SetText(FindNode.Text.Replace(" ", "_").Replace(":", @"\·@"))),
                              new object[0]);
            }
            // redraw result tree
            if (!_FindAbort)
                Invoke(new Action(() => _Results.Update()),new object[0]);
            // end find task
            Invoke(new Action(() => {
                // This final block runs whether or not the run was aborted. It restores the Find
                // state and refreshes the Clear and Export availability for the new nodes.
                _StageInfo.Text = "Ready for Finding";
                _FindButton.Text = @"Find";
                _FindButton.Enabled = true;
                ResultMenuManageAbility();
            }),new object[0]);
        }

        // button Find click handler
        internal void FindButtonClick(object sender, EventArgs e)
        {
            // Disabling the button blocks repeated clicks until FindTask re-enables it through
            // Invoke. After an abort click, it stays disabled until the worker finishes.
            _FindButton.Enabled = false;
            if (_FindButton.Text == @"Find")
            {
                // Lines is read on the UI thread and handed over as arrays, so the worker never
                // reads the text boxes.
                string[] SearchPaths = _PathsList.Lines, SearchFilters = _FindFilters.Lines;
                // StartNew runs FindTask on a pool thread and returns at once, which keeps the
                // form responsive during the search.
                Task.Factory.StartNew(() => FindTask(SearchPaths,SearchFilters));
            }
            else // abort search
                _FindAbort = true;
        }

        #endregion search processing & updating
    }
}
