/*
 * Drives the host's administration calls through CSAdmin against a PBX model loaded by TestPbx,
 * then checks the results in the return codes and in the model itself. Calls that open dialogs run
 * on the form's thread through TestPbx.OnUi. The test thread answers the password dialog and polls
 * with TestPbx.WaitFor. Modal windows are found by scanning Application.OpenForms. Each test that
 * shows a window closes it in its finally block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The host's administration calls (ICSAdmin), made on the window's thread as the host makes them.</summary>
    public class AdminTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public AdminTests()
        {
            // xUnit builds a new instance of the class for every [Fact], so this runs before each
            // test.
            TestPbx.ForgetSettings();
        }

        [Fact]
        public void SetOXOTimeAsksThePasswordThenSetsThePbxClockAndLogsOut()
        {
            Stubs.PbxModel model = TestPbx.Load();
            // Kept before the call for two checks: a wrong password must leave the clock at this
            // value, and after logout this is the value that the refused change tries to set.
            DateTime sampleClock = model.Clock;
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // Forgotten first so that the call asks for the password; the next lines answer it
                // from the test thread.
                Dialogs.ForgetOperatorPassword();
                // Run on the window's thread, as the host makes the call.
                TestPbx.OnUi(form, () => new CSAdmin().SetOXOTime());
                // A wrong password gives this error text, and the PBX clock must stay untouched.
                Assert.Equal("ERROR - Bad Password", Dialogs.AnswerPassword("999"));
                Assert.Equal(sampleClock, model.Clock);
                Dialogs.AnswerPassword("1234");
                // The test waits for the dialog to close before reading the clock, which must then
                // be within 30 seconds of the machine's time.
                Assert.True(TestPbx.WaitFor(() => Dialogs.Find<OperatorPassword>() == null));
                Assert.True(Math.Abs((model.Clock - DateTime.Now).TotalSeconds) < 30);
                // logged out: a clock change without the administrator session is refused
                Assert.Equal(5, form.CentralServices.SetOXOTime(sampleClock));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void GetOXOTimeGivesThePbxClock()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.NewForm(model, 3);
            string text = new CSAdmin().GetOXOTime();
            // The text is parsed in the current culture and must lie within 30 seconds of the
            // model's clock; on failure it appears in the assertion message.
            Assert.True(Math.Abs((DateTime.Parse(text) - model.Clock).TotalSeconds) < 30, text);
        }

        [Fact]
        public void PhonebookSyncStateComparesEverySitesDateAndInfo()
        {
            Stubs.PbxModel model = TestPbx.Load();
            TestPbx.NewForm(model, 3);
            CSAdmin admin = new CSAdmin();
            // the sample's sites have one date but no sync info yet
            Assert.Equal(-1, admin.GetPhonebookSyncState(""));
            // With sync info on every site and the one date the sites share, the expected state is
            // 0.
            foreach (Stubs.PbxSite site in model.Sites)
            {
                site.Node["SyncInfo"] = "PIMphony has updated";
            }
            Assert.Equal(0, admin.GetPhonebookSyncState(""));
            // the server's PBX out of service: the network can't be read, so no site's state is known
            model.Sites[0].Status = "OUT_OF_SERVICE";
            Assert.Equal(-2, admin.GetPhonebookSyncState(""));
            // The status is restored so that the next case differs only by date: another
            // LastSyncDate on the second site brings back -1.
            model.Sites[0].Status = "CONNECTED_READY";
            model.Sites[1].Node["LastSyncDate"] = "2026-12-02 02:00:00";
            Assert.Equal(-1, admin.GetPhonebookSyncState(""));
            // A date that can't be read gives -2, the same code as a network that can't be read.
            model.Sites[1].Node["LastSyncDate"] = "not a date";
            Assert.Equal(-2, admin.GetPhonebookSyncState(""));
        }

        [Fact]
        public void PhonebookSyncWindowListsSynchronisesExportsAndQuits()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            // A fresh directory per run, so the first export finds no existing file and raises no
            // replace prompt; the second export relies on one.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(TestPbx.Home, Guid.NewGuid().ToString("N"))).FullName, "export.xml");
            // a control touched off its window's thread throws, as it would under .NET's debugger
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                CSAdmin admin = new CSAdmin();
                Dialogs.ForgetOperatorPassword();
                // The password is forgotten first so that PhonebookSync opens the dialog; the sync
                // window is awaited once the dialog is answered.
                TestPbx.OnUi(form, () => admin.PhonebookSync());
                Dialogs.AnswerPassword("1234");
                FormSyncProgress sync = Dialogs.Wait<FormSyncProgress>();
                // Item 0 holds the file commands used below (1 export, 2 quit), and item 1 holds
                // the sync commands (0 status, 1 start).
                Menu.MenuItemCollection file_ = sync.Menu.MenuItems[0].MenuItems, synchro = sync.Menu.MenuItems[1].MenuItems;
                // The control is looked up on the window's own thread because the cross-thread
                // check is on; the site lines are the children of this panel.
                Control sites = TestPbx.OnUi(sync, () => Dialogs.Control<Control>(sync, "flowLayoutControl"));

                // Status: one line per site
                TestPbx.OnUi(sync, () => synchro[0].PerformClick());
                // Two site lines for the sample's two sites, and the window idle again before the
                // next command is sent.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(sync, () => sites.Controls.Count) == 2 && Idle(sync)), "sites");
                // Start: every site synchronised, the end reported in a message box
                TestPbx.OnUi(sync, () => synchro[1].PerformClick());
                Form done = null;
                // The assignment inside the polled lambda keeps the found box in done.
                Assert.True(TestPbx.WaitFor(() => (done = FindMessageBox()) != null), "message box");
                Assert.Equal(0, admin.GetPhonebookSyncState(""));
                // BeginInvoke makes Close run on the box's own thread.
                done.BeginInvoke(new Action(done.Close));
                // a site's info popup
                SiteStatusComponent paris = TestPbx.OnUi(sync, () => (SiteStatusComponent)sites.Controls[0]);
                // The link handler is private, so it is called by reflection on the window's
                // thread, with a null sender and null arguments.
                TestPbx.OnUi(sync, () => typeof(SiteStatusComponent).GetMethod("labelSite_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(paris, new object[] { null, null }));
                FormInfoPopup popup = Dialogs.Wait<FormInfoPopup>();
                Assert.Contains("Synchronized on", TestPbx.OnUi(sync, () => popup.InfoText.Text));
                // Export: the save dialog gets the file name, the speed dial and phone book are written
                TestPbx.OnUi(sync, () =>
                {
                    // The private save dialog is pointed at the fresh directory and file name
                    // before the export opens it, so accepting it writes there.
                    SaveFileDialog dialog = (SaveFileDialog)typeof(FormSyncProgress).GetField("saveFileDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sync);
                    dialog.InitialDirectory = Path.GetDirectoryName(file);
                    dialog.FileName = Path.GetFileName(file);
                });
                // Queued with BeginInvoke so the test thread does not wait on this click, which
                // leads to the save dialog that the test must accept.
                sync.BeginInvoke(new Action(() => file_[1].PerformClick()));
                Form save = null;
                // The save dialog is recognised as a visible form with an accept button and the
                // speed dial named in its title.
                Assert.True(TestPbx.WaitFor(() => (save = FindForm(f => f.AcceptButton != null && f.Text.Contains("Collective Speed Dial"))) != null));
                TestPbx.OnUi(save, () => ((Button)save.AcceptButton).PerformClick());
                Assert.True(TestPbx.WaitFor(() => File.Exists(file) && new FileInfo(file).Length > 0));
                string xml = null;
                // The file can exist before it is complete or while the writer still holds it, so
                // reading is retried until the closing OxoPhoneBook tag appears; an IOException
                // counts as not yet.
                Assert.True(TestPbx.WaitFor(() => { try { xml = File.ReadAllText(file); return xml.Contains("</OxoPhoneBook>"); } catch (IOException) { return false; } }));
                // Both parts of the export are checked: a speed dial entry and a phone book
                // number.
                Assert.Contains("<speedDialingNumber>8013</speedDialingNumber>", xml);
                Assert.Contains("<dirNumber>4202</dirNumber>", xml);
                // Export again onto that file while another program holds it: a failure in the log, no second success
                TextBox log = TestPbx.OnUi(sync, () => Dialogs.Control<TextBox>(sync, "textBoxLog"));
                // FileShare.None keeps the file locked for the whole block, so the second export
                // can't open it.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    sync.BeginInvoke(new Action(() => file_[1].PerformClick()));
                    Assert.True(TestPbx.WaitFor(() => (save = FindForm(f => f.AcceptButton != null && f.Text.Contains("Collective Speed Dial"))) != null));
                    // BeginInvoke again, because accepting leads to the replace prompt, which is
                    // another modal box.
                    save.BeginInvoke(new Action(((Button)save.AcceptButton).PerformClick));
                    // the file exists: "replace it?", OK
                    Form replace = null;
                    Assert.True(TestPbx.WaitFor(() => (replace = FindMessageBox()) != null), "replace");
                    TestPbx.OnUi(replace, () => ((Button)replace.AcceptButton).PerformClick());
                    // The failed write is reported in the log window's text.
                    Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(sync, () => log.Text).Contains("Unexpected exception")), "failure logged");
                }
                // Exactly one success line, from the first export; the failed second export adds
                // none.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(TestPbx.OnUi(sync, () => log.Text), "Exportation Done"));
                // Quit
                Assert.True(TestPbx.WaitFor(() => Idle(sync)));
                // Quit is sent only once the window is idle, and the window is then awaited until
                // it is disposed.
                TestPbx.OnUi(sync, () => file_[2].PerformClick());
                Assert.True(TestPbx.WaitFor(() => sync.IsDisposed));
            }
            finally
            {
                // The flag is static for the whole process; it is reset here so that later tests
                // run without it, whatever happened above.
                Control.CheckForIllegalCrossThreadCalls = false;
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void CollectiveSpeedDialExportAndImportGoThroughAnXmlFile()
        {
            Stubs.PbxModel model = TestPbx.Load();
            TestPbx.NewForm(model, 3);
            CSAdmin admin = new CSAdmin();
            // A unique file name under TestPbx.Home, so runs never share the file.
            string file = Path.Combine(TestPbx.Home, Guid.NewGuid().ToString("N") + ".xml");

            Assert.Equal(0, admin.CollectiveSpeedDialExport(file, "XML"));
            string xml = File.ReadAllText(file);
            Assert.Contains("<externalCallNumber>0140000001</externalCallNumber>", xml);
            // The file is edited as text: one entry is renamed and a short number moves from 13 to
            // 14, and the import must take in both changes.
            File.WriteAllText(file, xml.Replace("Pharmacie", "Poste").Replace("<shortNumber>13<", "<shortNumber>14<"));

            Assert.Equal(0, admin.CollectiveSpeedDialImport(file, "XML"));
            // Exported again to read the imported model back through the file.
            Assert.Equal(0, admin.CollectiveSpeedDialExport(file, "XML"));
            xml = File.ReadAllText(file);
            Assert.Contains("<name>Poste</name>", xml);
            Assert.Contains("<shortNumber>14</shortNumber>", xml);
            // An empty first name stays empty through the export and the import.
            Assert.Equal("", model.SpeedDial[0].Firstname);

            // a missing file, a file of another kind, or a place that can't be written: an error, nothing changed
            Assert.NotEqual(0, admin.CollectiveSpeedDialImport(file + ".missing", "XML"));
            // The PBX data file is XML, but it is not a speed dial export.
            Assert.NotEqual(0, admin.CollectiveSpeedDialImport(model.Path, "XML"));
            Assert.NotEqual(0, admin.CollectiveSpeedDialExport(Path.Combine(file + ".missing", "x.xml"), "XML"));
            // The failed calls leave the imported speed dial as it was: two entries, with the
            // renamed one still second.
            Assert.Equal(2, model.SpeedDial.Count);
            Assert.Equal("Poste", model.SpeedDial[1].Name);
        }

        /// <summary>The window ignores a command while another one runs.</summary>
        static bool Idle(FormSyncProgress sync)
        {
            // Reads the window's private working flag; the tests wait on it before sending the
            // next command.
            return !(bool)typeof(FormSyncProgress).GetField("m_bWorkingInProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sync);
        }

        static Form FindMessageBox()
        {
            // Message boxes are matched by their class name, whatever their title.
            return FindForm(f => f.GetType().Name.Contains("MessageBox"));
        }

        static Form FindForm(Func<Form, bool> match)
        {
            // Application.OpenForms can change while it is walked if a form opens or closes on
            // another thread. The enumeration then throws InvalidOperationException and null is
            // returned, so a WaitFor caller simply tries again.
            try
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Forms that are disposed or hidden but still listed are skipped.
                    if (!f.IsDisposed && f.Visible && match(f))
                    {
                        return f;
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            return null;
        }
    }
}
