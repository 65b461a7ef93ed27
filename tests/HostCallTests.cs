/*
 * Drives a loaded, shown BlfForm through its IBlfForm members and checks what the host reads back.
 * It covers card lookup by name and number, team counts and members from a written team config,
 * search filtering and highlighting, window bounds and state, and the attached style. It also
 * covers closing under a host veto, stacking and activation, and settings surviving a close and a
 * fresh show. Each test shows a window from TestPbx.Load and closes it in a finally block, so a
 * failed assertion does not leave the window open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>
    /// The host's calls on the window (IBlfForm), made from the test's thread as a COM host makes
    /// them from its own.
    /// </summary>
    public class HostCallTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public HostCallTests()
        {
            TestPbx.ForgetSettings();
        }

        /// <summary>
        /// The two site GUIDs form the part after "@" in each Person entry, so every team member is
        /// a number qualified by its site: 100 to 102 under Paris and 200 under Lyon in Teams.
        /// </summary>
        const string Paris = "{6F1C2A10-0000-4000-8000-000000000001}";
        const string Lyon = "{6F1C2A10-0000-4000-8000-000000000002}";
        /// <summary>Two teams, as GroupFilterControl.XmlSaveTeams writes them: Sales (assistant 101) and Support.</summary>
        const string Teams = "<Groups><Group Name=\"Sales\" Assistant=\"101\"><Person>100@" + Paris + "</Person><Person>101@" + Paris
            + "</Person><Person>200@" + Lyon + "</Person></Group><Group Name=\"Support\"><Person>102@" + Paris + "</Person></Group></Groups>";

        /// <summary>
        /// Searches the whole control tree by name and takes the first hit. A missing name throws
        /// IndexOutOfRangeException on the empty array, and a control of another type throws
        /// InvalidCastException, so a renamed control fails the test loudly instead of giving null.
        /// </summary>
        static T Find<T>(BlfForm form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void GetEmployeeFindsTheCardByNameAndNumber()
        {
            IBlfForm blf = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // A card is found only when both the name and the number match. The name may be
                // written last name, comma, first name; as the last name alone; or first name then
                // last name. The last assertion pairs a valid name with another card's number and
                // gets null.
                Assert.Equal("100", blf.getEmployee("Martin,Anna", "100").Edn);
                Assert.Equal("Bernard", blf.getEmployee("Bernard", "101").LastName);
                Assert.Equal("Simon", blf.getEmployee("Gabriel Simon", "200").LastName);
                Assert.Null(blf.getEmployee("Gabriel Simon", "101"));
            }
            finally
            {
                TestPbx.Close((BlfForm)blf);
            }
        }

        [Fact]
        public void SelectGroupCountsTheTeamAndHandsOutItsMembers()
        {
            TestPbx.WriteConfig(Teams);
            IBlfForm blf = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // Sales lists three Person entries across both sites, so the count is 3. The
                // members are sorted before comparing so the test does not depend on the order
                // getCurrentGroupItem gives them, and index 3, one past the end, gives null rather
                // than throwing.
                Assert.Equal(3, blf.SelectGroup("Sales"));
                string[] members = { blf.getCurrentGroupItem(0).Edn, blf.getCurrentGroupItem(1).Edn, blf.getCurrentGroupItem(2).Edn };
                Array.Sort(members);
                Assert.Equal(new[] { "100", "101", "200" }, members);
                Assert.Null(blf.getCurrentGroupItem(3));
            }
            finally
            {
                TestPbx.Close((BlfForm)blf);
            }
        }

        [Fact]
        public void GetGroupAssistantGivesTheTeamsAssistantOrNull()
        {
            TestPbx.WriteConfig(Teams);
            IBlfForm blf = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // Only Sales carries an Assistant attribute in Teams, naming 101, so Support has
                // no assistant and the call returns null.
                Assert.Equal("101", blf.getGroupAssistant("Sales").Edn);
                Assert.Null(blf.getGroupAssistant("Support"));
            }
            finally
            {
                TestPbx.Close((BlfForm)blf);
            }
        }

        /// <summary>Laurent (201) is a preferred card: it stays whatever the search.</summary>
        [Fact]
        public void SearchUserFiltersHighlightsASingleMatchAndRestores()
        {
            // PreferredUsers is appended after the Groups element in the same config, so both
            // teams and the preferred card 201 at Lyon are loaded together.
            TestPbx.WriteConfig(Teams + "<PreferredUsers><Person>201@" + Lyon + "</Person></PreferredUsers>");
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            IBlfForm blf = form;
            // The title is read before any search so the later checks can separate the search
            // suffix from the base title.
            string title = TestPbx.OnUi(form, () => form.Text);
            // Lists the last names of the visible cards, sorted and space-joined, so the checks do
            // not depend on the order the cards are laid out.
            Func<string> shown = delegate
            {
                string[] names = TestPbx.Cards(form).ConvertAll(card => card.LastName).ToArray();
                Array.Sort(names);
                return string.Join(" ", names);
            };
            try
            {
                // The one-letter search leaves three cards besides the preferred one, and the
                // title gains " - Searching " followed by the search text.
                blf.SearchUser("m");
                Assert.Equal("Laurent Martin Michel Moreau", shown());
                Assert.Equal(title + " - Searching m", TestPbx.OnUi(form, () => form.Text));

                // A search naming exactly one card highlights it in full view and switches to the
                // groups tab with that card's team selected: Sales for card 100.
                blf.SearchUser("Martin,Anna");
                UserControl anna = blf.getEmployee("Martin,Anna", "100");
                Assert.True(anna.Highlight && anna.FullView);
                Assert.Equal("tabPageGroups", TestPbx.OnUi(form, () => Find<TabControl>(form, "tabControl").SelectedTab.Name));
                Assert.Equal("Sales", TestPbx.OnUi(form, () => Find<FilterControl>(form, "m_GroupsFilter").SelectedItem));

                // An empty search undoes all of it: the 9 cards come back, highlight and full view
                // are cleared on the same card object, and the title returns to its first value.
                blf.SearchUser("");
                Assert.Equal(9, TestPbx.Cards(form).Count);
                Assert.False(anna.Highlight || anna.FullView);
                Assert.Equal(title, TestPbx.OnUi(form, () => form.Text));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        /// <summary>Left, Top, Width, Height as the host reads them; the window applies changes asynchronously.</summary>
        static void AssertBounds(string expected, IBlfForm blf)
        {
            // Joins the four host-read values in Left, Top, Width, Height order, for example "120
            // 90 700 500".
            Func<string> bounds = () => blf.Left + " " + blf.Top + " " + blf.Width + " " + blf.Height;
            // WaitFor's result is ignored here. The Assert.Equal after it is what fails, and it
            // reports the bounds actually read when the window never reached the expected ones.
            TestPbx.WaitFor(() => bounds() == expected);
            Assert.Equal(expected, bounds());
        }

        [Fact]
        public void PositionAndSizeBeforeAndAfterLoadAndTheWindowProperties()
        {
            // The delegate given to Show sets the first position and size on the form itself; the
            // first check confirms them, and the later steps set them again through the host
            // interface.
            IBlfForm blf = TestPbx.Show(TestPbx.Load(), 3, delegate(BlfForm form) { form.SetPosition(40, 30); form.SetSize(600, 400); });
            try
            {
                AssertBounds("40 30 600 400", blf);
                // Each single-property change keeps the other three values, as the step-by-step
                // strings show: setting Left to 150 changes only the first value.
                blf.SetPosition(120, 90);
                blf.SetSize(700, 500);
                AssertBounds("120 90 700 500", blf);
                blf.Left = 150;
                AssertBounds("150 90 700 500", blf);
                blf.Top = 100;
                AssertBounds("150 100 700 500", blf);
                blf.Width = 650;
                AssertBounds("150 100 650 500", blf);
                blf.Height = 450;
                AssertBounds("150 100 650 450", blf);
                // While minimized, the host still reads the width set before, 650, so minimizing
                // does not change the width it reports.
                blf.WindowState = FormWindowState.Minimized;
                Assert.Equal(FormWindowState.Minimized, blf.WindowState);
                Assert.Equal(650, blf.Width);
                blf.WindowState = FormWindowState.Normal;
                Assert.Equal(FormWindowState.Normal, blf.WindowState);
            }
            finally
            {
                TestPbx.Close((BlfForm)blf);
            }
        }

        [Fact]
        public void AttachedPinsTheWidthAndDropsTheTaskbarButton()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            IBlfForm blf = form;
            // Packs four things into one string for a single comparison: the minimum and maximum
            // widths, the two title-bar boxes, and whether the taskbar list holds a tab for the
            // window.
            Func<string> style = () => TestPbx.OnUi(form, () => ((Form)form).MinimumSize.Width + "-" + ((Form)form).MaximumSize.Width
                + " " + form.MaximizeBox + " " + form.MinimizeBox + " " + TaskbarList.TaskbarListClass.HasTab(form.Handle.ToInt32()));
            try
            {
                // Attaching pins both minimum and maximum width to the current width, giving for
                // example "500-500 False False False" at width 500, and removes both boxes and the
                // taskbar tab. Detaching restores 0-0, which in Windows Forms means no size limit,
                // and brings the boxes and tab back.
                blf.Attached = true;
                Assert.Equal(blf.Width + "-" + blf.Width + " False False False", style());
                blf.Attached = false;
                Assert.Equal("0-0 True True True", style());
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [System.Runtime.InteropServices.DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);

        /// <summary>The place of the window's top-level window among the screen's, bottom first, as the X server stacks them.</summary>
        static int StackPlace(IntPtr handle)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            IntPtr root, parent, children, top = handle;
            int count, place = -1;
            // Climbs from the window through its ancestors until the parent is the root, so top
            // ends as the window the X server stacks among the root's children, whatever nesting
            // lies below it.
            for (XQueryTree(display, top, out root, out parent, out children, out count); parent != root; XQueryTree(display, top, out root, out parent, out children, out count))
            {
                top = parent;
            }
            // Listing the root's children gives them in stacking order, so the index of the
            // top-level window is its place. For children A, top, B the place is 1, and a window
            // not found leaves -1.
            XQueryTree(display, root, out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                if (System.Runtime.InteropServices.Marshal.ReadIntPtr(children, i * IntPtr.Size) == top)
                {
                    place = i;
                }
            }
            XCloseDisplay(display);
            return place;
        }

        /// <summary>
        /// BringToFront is seen in the X server's stacking order; the activation comes as the window
        /// system's WM_ACTIVATE message (no window manager runs here).
        /// </summary>
        [Fact]
        public void CloseKeepsTheWindowOnTheHostsVetoBringToFrontAndFormActivated()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            IBlfForm blf = form;
            int iActivated = 0;
            form.FormActivated += delegate { iActivated++; };
            // This handler vetoes every close by setting bAllowed to false, so Close is expected
            // to hide the window and not dispose it.
            form.BlfClosing += delegate(ref bool bAllowed) { bAllowed = false; };
            try
            {
                blf.Close();
                Assert.True(TestPbx.WaitFor(() => !TestPbx.OnUi(form, () => form.Visible)));
                Assert.False(form.IsDisposed);

                // DisplayBlf(true) shows the vetoed window again. The plain Form shown after it
                // must first be seen above it, so the second wait proves that BringToFront really
                // changed the order.
                blf.DisplayBlf(true);
                Form other = TestPbx.OnUi(form, delegate { Form f = new Form(); f.Show(); return f; });
                Assert.True(TestPbx.WaitFor(() => StackPlace(form.Handle) < StackPlace(other.Handle)));
                blf.BringToFront();
                Assert.True(TestPbx.WaitFor(() => StackPlace(form.Handle) > StackPlace(other.Handle)));
                TestPbx.OnUi(other, () => other.Close());
                TestPbx.OnUi(form, delegate
                {
                    object[] args = { System.Windows.Forms.Message.Create(form.Handle, 0x0006 /*WM_ACTIVATE*/, (IntPtr)1 /*WA_ACTIVE*/, IntPtr.Zero) };
                    // WndProc is protected, so it is reached through reflection and handed a
                    // hand-made activate message on the UI thread. The count must then be exactly
                    // 1, so any other activation raised since the handler was attached would also
                    // fail the check.
                    typeof(BlfForm).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, args);
                });
                Assert.Equal(1, iActivated);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void SettingsAreKeptInTheRegistryForTheNextStart()
        {
            TestPbx.WriteConfig(Teams);
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // Position, size, splitter, tab and group are changed, and the wait makes sure the
                // move and resize have landed before Close, so the settings kept are the new ones.
                form.SetPosition(60, 50);
                form.SetSize(640, 480);
                TestPbx.OnUi(form, delegate
                {
                    Find<Splitter>(form, "splitter1").SplitPosition = 150;
                    Find<TabControl>(form, "tabControl").SelectedIndex = 1;
                    Find<FilterControl>(form, "m_GroupsFilter").SelectedItem = "Sales";
                });
                Assert.True(TestPbx.WaitFor(() => form.Left == 60 && form.Width == 640));
                TestPbx.Close(form);

                // The second Show builds a new window from a fresh load. The expected string shows
                // that the splitter position of 150 comes back as the tab control's width, index 1
                // as tabPageGroups, and Sales as the selected group.
                form = TestPbx.Show(TestPbx.Load(), 3);
                Assert.Equal("60 50 640 480 150 tabPageGroups Sales", TestPbx.OnUi(form, () => form.Left + " " + form.Top + " " + form.Width + " " + form.Height
                    + " " + Find<TabControl>(form, "tabControl").Width + " " + Find<TabControl>(form, "tabControl").SelectedTab.Name
                    + " " + Find<FilterControl>(form, "m_GroupsFilter").SelectedItem));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }
    }
}
