/*
 * xUnit tests that drive MainForm through its controls and internal members. Each test shows a
 * real form, builds its files under a random temp folder, fills the text boxes, and then clicks
 * buttons or raises protected event methods by reflection. Where the work runs on the window's
 * message loop, the test pumps that loop until the expected state appears. Parallel runs are
 * turned off because the tests share process-wide state: Control.CheckForIllegalCrossThreadCalls,
 * the PATH variable, the clipboard and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FindFsMainForm.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Showing the form creates its handles, which the events and menus below need; each test
        /// disposes the form through its using block.
        /// </summary>
        static MainForm NewForm()
        {
            var form = new MainForm();
            form.Show();
            return form;
        }

        // root/one.txt, root/sub/two.TXT, root/sub/deep/three.txt, root/sub/deep/x.log
        static string NewTree()
        {
            // GetRandomFileName gives each call its own folder, so no test sees another's files.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
            // The files are empty because only their paths matter to the filters; two.TXT is upper
            // case so a filter written in capitals must still match it.
            foreach (string name in new[] { "one.txt", "sub/two.TXT", "sub/deep/three.txt", "sub/deep/x.log" })
                File.WriteAllText(Path.Combine(root, name), "");
            return root;
        }

        /// <summary>
        /// Waits by pumping messages, not by blocking, and fails the test after 20 seconds instead
        /// of hanging; the 10 ms sleep keeps the loop from spinning.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < until, "timed out");
                // Without DoEvents the updates that the search posts to the window never run, so
                // done() would never become true.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Clicks Find and pumps the window's messages until the search has ended.
        static TreeNode Search(MainForm form, string root, params string[] filters)
        {
            form._PathsList.Text = root;
            // Filters go one per line in a multi-line box, so each array item is one filter.
            form._FindFilters.Lines = filters;
            form._FindButton.PerformClick();
            // Both Enabled and Text are checked, because the click handler reads the button's text
            // to choose between finding and aborting.
            Pump(() => form._FindButton.Enabled && form._FindButton.Text == "Find");
            // Each search appends a new top node, so the last node is the one just made.
            return form._Results.Nodes[form._Results.Nodes.Count - 1];
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // OnDragDrop and OnMouseDown are protected on Control, so reflection is the way to run
            // their handlers without real input.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void StartsWithIconImagesAndEmptyStatus()
        {
            using (var form = NewForm())
            {
                Assert.NotNull(form.Icon);
                Assert.NotNull(form._PathsListMenu.Items[0].Image);
                // The results tree starts with four images loaded into its list.
                Assert.Equal(4, form._Results.ImageList.Images.Count);
                Assert.False(form._SaveResults.Enabled);
                Assert.False(form._ResultsMenu.Items[0].Enabled);
                Assert.False(form._ResultsMenu.Items[1].Enabled);
                Assert.Equal("Elapsed: -:--:--", form._ElapsedInfo.Text);
                Assert.Equal("Remaining: -:--:--", form._RemainingInfo.Text);
                Assert.Equal("Files: -/-", form._FilesCountInfo.Text);
            }
        }

        [Fact]
        public void AddSourcePathAndDropAddFoldersOnTheirOwnLines()
        {
            string root = NewTree();
            using (var form = NewForm())
            {
                form.AddSourcePath("/a");
                // Blank lines at the end are dropped before the next path is added: "/a" plus two
                // newlines plus "/b" gives "/a\r\n/b".
                form._PathsList.Text += "\r\n\r\n";
                form.AddSourcePath("/b");
                Assert.Equal("/a\r\n/b", form._PathsList.Text);
                // The drop holds one file and one folder; only the folder is expected to be added,
                // as its own line.
                var data = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(root, "one.txt"), Path.Combine(root, "sub") });
                Raise(form._PathsList, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None));
                Assert.Equal(new[] { "/a", "/b", Path.Combine(root, "sub") }, form._PathsList.Lines);
            }
        }

        [Fact]
        public void TextBoxMenusFollowTextAndSelection()
        {
            using (var form = NewForm())
            {
                // paths menu: 0 Add folder, 1 Clear, 2 Cut, 3 Copy; filters menu: 0 Clear, 1 Cut, 2 Copy
                foreach (var box in new[] { Tuple.Create(form._PathsList, form._PathsListMenu, 1), Tuple.Create(form._FindFilters, form._FindFiltersMenu, 0) })
                {
                    TextBox text = box.Item1;
                    ToolStripItemCollection items = box.Item2.Items;
                    int clear = box.Item3;
                    // Mono's right-click opens the control's ContextMenu first, one that its getter hides.
                    Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text));
                    Assert.Same(box.Item2, text.ContextMenuStrip);
                    var right = new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0);
                    // The menu items are enabled on mouse down: Clear needs text, and Cut and Copy
                    // also need a selection.
                    Raise(text, "OnMouseDown", right);
                    Assert.False(items[clear].Enabled);
                    text.Text = "abc";
                    Raise(text, "OnMouseDown", right);
                    Assert.True(items[clear].Enabled);
                    Assert.False(items[clear + 1].Enabled);
                    Assert.False(items[clear + 2].Enabled);
                    // Selects "ab", which should enable Cut and Copy.
                    text.Select(0, 2);
                    Raise(text, "OnMouseDown", right);
                    Assert.True(items[clear + 1].Enabled);
                    Assert.True(items[clear + 2].Enabled);
                    // Clear empties the whole box, not only the selection.
                    items[clear].PerformClick();
                    Assert.Equal("", text.Text);
                }
            }
        }

        [Fact]
        public void FindAddsOneNodePerFilter()
        {
            string root = NewTree();
            // Result nodes are added on the window's thread: a search fails where the handle is
            // checked against the thread that uses it.
            Control.CheckForIllegalCrossThreadCalls = true;
            using (var form = NewForm())
            try
            {
                // Three filters give three cases: two matches, no match, and an unbalanced regex.
                TreeNode search = Search(form, root, "SUB.*TXT$", "nomatch", "([");
                Assert.Single(form._Results.Nodes);
                // The search node is named by its start time in the form yyyy-MM-dd HH:mm:ss.
                Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$"), search.Text);
                Assert.Equal(3, search.Nodes.Count);
                TreeNode found = search.Nodes[0], none = search.Nodes[1], invalid = search.Nodes[2];
                Assert.Equal("Filter \"SUB.*TXT$\" 2 matches", found.Text);
                // "SUB.*TXT$" matches regardless of case; sorting the texts keeps the test from
                // depending on listing order.
                Assert.Equal(new[] { Path.Combine(root, "sub", "deep", "three.txt"), Path.Combine(root, "sub", "two.TXT") },
                    found.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
                Assert.Equal("Filter \"nomatch\" 0 matches", none.Text);
                Assert.Equal("No results for this filter", none.ToolTipText);
                Assert.StartsWith("Filter \"([\" error: ", invalid.Text);
                Assert.Equal(Color.Red, invalid.ForeColor);
                Assert.Equal("Find", form._FindButton.Text);
                Assert.True(form._SaveResults.Enabled);
            }
            finally
            {
                // The flag is static, so it is restored here or later tests would run with it on.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }

        [Fact]
        public void AbortClickSetsTheFlagThatStopsTheListing()
        {
            string root = NewTree();
            using (var form = NewForm())
            {
                // Setting the text to "Abort" without a running search makes the click take the
                // abort branch.
                form._FindButton.Text = "Abort";
                form._FindButton.PerformClick();
                Assert.True(form._FindAbort);
                var files = new List<string>();
                // With the flag set, the listing returns no files even though the tree holds four.
                form.BuildLinearFilesList(root, files, new List<string>());
                Assert.Empty(files);
            }
        }

        [Fact]
        public void ProgressTurnsCountersIntoStatusTexts()
        {
            using (var form = NewForm())
            {
                // Ten seconds back, so Elapsed reads 0:00:10.
                form._StartTime = DateTime.Now.AddSeconds(-10);
                form._TotalFilesCount = 1000;
                form.LoadProgressUpdate();
                Assert.Equal("Elapsed: 0:00:10", form._ElapsedInfo.Text);
                Assert.Equal("Files: 1000", form._FilesCountInfo.Text);
                Assert.Equal("Loading files list...", form._StageInfo.Text);

                form._TotalFiltersCount = 3;
                form.FindProgressUpdate();
                // With no files of the current filter done, Remaining keeps its placeholder.
                Assert.Equal("Remaining: -:--:--", form._RemainingInfo.Text);
                form._CompletedFilters = 1;
                form._CompletedFiles = 250;
                form.FindProgressUpdate();
                Assert.Equal("Files: 250/1000", form._FilesCountInfo.Text);
                Assert.Equal("Apply filters: 1/3", form._StageInfo.Text);
                // The expected values fit a progress of (1 + 250/1000) / 3 ≈ 41.7%: the bar rounds
                // this to 42, and 10 s spent for 41.7% means 24 s in all, so 14 s remain.
                Assert.Equal("Remaining: 0:00:14", form._RemainingInfo.Text);
                Assert.Equal(42, form._SearchProgress.Value);
                // the count of the next filter may be read before it is reset: the bar stops at 100
                form._CompletedFilters = 3;
                // (3 + 250/1000) / 3 would be about 108%.
                form.FindProgressUpdate();
                Assert.Equal(100, form._SearchProgress.Value);
            }
        }

        [Fact]
        public void ExportWritesEachSearchToTheChosenFile()
        {
            string file = Path.Combine(NewTree(), "out.list");
            using (var form = NewForm())
            using (var answer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Two searches, the second with no children; each should be written as its
                // bracketed name, its child lines, then a blank line.
                var search = form._Results.Nodes.Add("first");
                search.Nodes.Add("a");
                search.Nodes.Add("b");
                form._Results.Nodes.Add("second");
                // Enables Save, which starts disabled while the results are empty.
                form.ResultMenuManageAbility();
                // Mono's save dialog is a form: type the name into its file name box and press Save.
                answer.Tick += (o, e) =>
                {
                    // The dialog is any open form other than the main window; until it appears,
                    // the timer keeps ticking.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(d => d != form);
                    if (dialog == null)
                        return;
                    // Stopped first, so the handler fills and closes the dialog only once.
                    answer.Stop();
                    var controls = All(dialog).ToList();
                    // The editable combo box is the file name box of the dialog.
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    controls.OfType<Button>().First(b => b.Text.Contains("Save")).PerformClick();
                };
                answer.Start();
                // The assertion reads the file right after this click, so the file must be written
                // by then; the timer has to answer the dialog while its message loop runs.
                form._SaveResults.PerformClick();
                Assert.Equal(new[] { "[first]", "a", "b", "", "[second]", "" }, File.ReadAllLines(file));
            }
        }

        /// <summary>
        /// Yields every descendant depth-first, parent before its children.
        /// </summary>
        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control nested in All(child))
                    yield return nested;
            }
        }

        [Fact]
        public void CopyTakesNodeTextAndClearEmptiesResults()
        {
            string root = NewTree();
            using (var form = NewForm())
            {
                TreeNode filter = Search(form, root, "SUB.*TXT$").Nodes[0];
                form._Results.SelectedNode = filter.Nodes[0];
                // Copy on a file node puts that node's text on the clipboard.
                form._ResultNodeMenu.Items[0].PerformClick();
                Assert.Equal(filter.Nodes[0].Text, Clipboard.GetText());
                form._Results.SelectedNode = filter;
                form._ResultNodeMenu.Items[0].PerformClick();
                // Copy on a filter node joins its children's texts, each followed by CRLF.
                Assert.Equal(filter.Nodes[0].Text + "\r\n" + filter.Nodes[1].Text + "\r\n", Clipboard.GetText());
                // Item 0 of the results menu clears every node and disables Save again.
                form._ResultsMenu.Items[0].PerformClick();
                Assert.Empty(form._Results.Nodes);
                Assert.False(form._SaveResults.Enabled);
            }
        }

        [Fact]
        public void DeleteRemovesTheSelectedNestedNode()
        {
            string root = NewTree();
            using (var form = NewForm())
            {
                TreeNode search = Search(form, root, "SUB.*TXT$", "nomatch");
                TreeNode filter = search.Nodes[0];
                form._Results.SelectedNode = filter.Nodes[0];
                // Delete removes the selected node even when it is nested two levels down.
                form._ResultNodeMenu.Items[1].PerformClick();
                Assert.Single(filter.Nodes);
                form._Results.SelectedNode = filter;
                form._ResultNodeMenu.Items[1].PerformClick();
                // Deleting the filter node leaves only its "nomatch" sibling under the search.
                Assert.Equal(new[] { "Filter \"nomatch\" 0 matches" }, search.Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void OpenFileLocationStartsExplorerWithTheFolder()
        {
            string root = NewTree(), bin = Path.Combine(NewTree(), "bin"), record = Path.Combine(bin, "record");
            Directory.CreateDirectory(bin);
            string explorer = Path.Combine(bin, "explorer");
            // The script writes its first argument to a .tmp file and renames it, so Pump never
            // sees a half-written record.
            File.WriteAllText(explorer, "#!/bin/sh\nprintf '%s' \"$1\" > \"" + record + ".tmp\" && mv \"" + record + ".tmp\" \"" + record + "\"\n");
            // chmod makes the script executable, so it can be started as a program.
            System.Diagnostics.Process.Start("chmod", "+x " + explorer).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting bin first on PATH makes a launch of "explorer" find the script.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                using (var form = NewForm())
                {
                    // "two" matches only sub/two.TXT, so the first file node is that file.
                    TreeNode file = Search(form, root, "two").Nodes[0].Nodes[0];
                    form._Results.SelectedNode = file;
                    form._ResultNodeMenu.Items[2].PerformClick();
                    Pump(() => File.Exists(record));
                    // The argument passed is the file's folder, not the file itself.
                    Assert.Equal(Path.Combine(root, "sub"), File.ReadAllText(record));
                }
            }
            finally
            {
                // PATH is process-wide and is restored even if the test fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
