/*
 * Tests of the start: TestPbx.Show connects a window with profile 1 or 3 over a fresh sample model
 * and waits for it to be shown and loaded. The tests then check the cards and tab pages for each
 * profile, DisplayBlf and Disconnect called from the host's thread, the BlfClosing veto, and every
 * dialog opening on the window's UI thread. Each test closes its window in finally, and the
 * constructor clears the kept settings first.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The start: the host connects and shows the window with the PBX's users.</summary>
    public class StartTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public StartTests()
        {
            TestPbx.ForgetSettings();
        }

        /// <summary>
        /// Every card shown with profile 1 must carry this site GUID.
        /// </summary>
        const string LocalSite = "{6F1C2A10-0000-4000-8000-000000000001}";

        /// <summary>
        /// Finds the first control named tabControl anywhere under the window, on its UI thread.
        /// </summary>
        static int TabCount(BlfForm form)
        {
            return TestPbx.OnUi(form, () => ((TabControl)form.Controls.Find("tabControl", true)[0]).TabPages.Count);
        }

        [Fact]
        public void OperatorSeesEverySiteAndTheSitesTab()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // Profile 3 shows 9 cards and 3 tab pages; profile 1 shows 6 cards and 2 tab
                // pages.
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 9));
                Assert.Equal(3, TabCount(form));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void ProSeesOnlyTheLocalSiteAndNoSitesTab()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 1);
            try
            {
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 6));
                Assert.All(TestPbx.Cards(form), card => Assert.Equal(LocalSite, card.SiteGuid));
                Assert.Equal(2, TabCount(form));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        /// <summary>The host hides and shows the window from its own thread; Disconnect stops the supervision.</summary>
        [Fact]
        public void DisplayBlfHidesAndShowsAndDisconnectEndsSupervision()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // Called from the test thread, as the host calls it, not through OnUi.
                form.DisplayBlf(false);
                Assert.False(TestPbx.OnUi(form, () => form.Visible));
                form.DisplayBlf(true);
                Assert.True(TestPbx.OnUi(form, () => form.Visible));

                form.Disconnect();
                // A new device 106 is written into the data file just before device 105.
                File.WriteAllText(model.Path, File.ReadAllText(model.Path).Replace(
                    "<device number=\"105\"", "<device number=\"106\" firstname=\"Zoe\" name=\"Zola\" state=\"IN_SERVICE\"/><device number=\"105\""));
                // The wait gives the supervision time to pick up the file change; after
                // Disconnect, the new user must not appear.
                Thread.Sleep(1500);
                Assert.Null(form.getEmployee("Zola", "106"));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void ClosingAsksTheHostAndOnlyHidesOnItsVeto()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            int iAsked = 0;
            bool bAnswer = false;
            // The handler counts each request, and its answer decides whether the close is
            // allowed.
            form.BlfClosing += delegate(ref bool bAllowed) { iAsked++; bAllowed = bAnswer; };
            try
            {
                TestPbx.OnUi(form, () => form.Close());
                // Refused: the window is only hidden and stays undisposed.
                Assert.True(TestPbx.WaitFor(() => iAsked == 1));
                Assert.False(form.IsDisposed);
                Assert.False(TestPbx.OnUi(form, () => form.Visible));

                bAnswer = true;
                TestPbx.OnUi(form, () => form.Close());
                Assert.True(TestPbx.WaitFor(() => iAsked == 2));
                Assert.True(TestPbx.WaitFor(() => form.IsDisposed));
            }
            finally
            {
                // On a window already disposed, Close only waits.
                TestPbx.Close(form);
            }
        }

        /// <summary>The window with its cards, then every dialog: each reads its resources as it opens.</summary>
        [Fact]
        public void EveryWindowOpensWithItsResources()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 9));
                // On the window's thread, as the window opens its dialogs (a third UI thread of the
                // test's own would race the window's in Mono's X11 driver).
                TestPbx.OnUi(form, delegate
                {
                    // Each dialog is built and shown on the window's thread; FormSyncProgress
                    // needs the window's central services.
                    foreach (Form dialog in new Form[] { new Properties(), new Message("text", "topic"), new OperatorPassword(),
                        new SiteProperties(), new AddSiteForm(), new FormSyncProgress(form.CentralServices) })
                    {
                        dialog.Show();
                        // DoEvents lets the show be processed before Visible is checked; the
                        // dialog's Name is the failure message.
                        Application.DoEvents();
                        Assert.True(dialog.Visible, dialog.Name);
                        dialog.Close();
                    }
                });
            }
            finally
            {
                TestPbx.Close(form);
            }
        }
    }
}
