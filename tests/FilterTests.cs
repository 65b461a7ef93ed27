/*
 * Tests of the operator window's filter tabs (persons, teams, sites) and of its card panel menu,
 * driven as a user would drive them. Each test loads the sample model through TestPbx, shows the
 * window, waits for its nine cards and then acts on it. Context menus are opened by invoking their
 * OnPopup and clicking an item, list entries are selected, and drags and key or mouse events are
 * raised through protected On... methods by reflection. Control reads and writes go through
 * TestPbx.OnUi on the window's thread, and changes that arrive later are polled with
 * TestPbx.WaitFor. Password and message dialogs are found in Application.OpenForms and answered
 * there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The panel menu and the filter tabs: persons, groups (teams), sites.</summary>
    public class FilterTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public FilterTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test. Without
            // it, teams written to the config file by the persistence test would show up in later
            // tests.
            TestPbx.ForgetSettings();
        }

        [Fact]
        public void PanelMenuTitlesCardsByPhoneAndSortsThemDescending()
        {
            // The model is kept because the test later edits its file, and the window follows that
            // edit.
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                // The panel is looked up on the UI thread because its context menu holds the title
                // and sort items clicked below.
                Control panel = TestPbx.OnUi(form, () => Find(form, "m_BlfPanel"));
                // Before any menu click the cards are titled by last name then first name; menu
                // item 3 returns to this order at the end.
                Assert.Equal("Bernard Bruno", Titles(form)[0]);
                // the supervision may give a device no name (null; the stand-in gives empty names):
                // its card is hidden and sorted with the others
                UserControl leroy = Card(form, "104");
                // Clears the private name field of the device behind card 104 by reflection, so
                // titling and sorting must cope with a device that has no name.
                typeof(AocDial.Supervision.Device).GetField("m_Name", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(leroy.Device, null);
                // Item 1 titles cards as "number - name". The nameless card is not among the first
                // two titles.
                ClickMenu(form, panel, 1);
                Assert.Equal(new[] { "100 - Martin", "101 - Bernard" }, Titles(form).GetRange(0, 2));
                // Item 4 reverses the order, so the highest number comes first.
                ClickMenu(form, panel, 4);
                Assert.Equal("202 - Michel", Titles(form)[0]);
                // Item 0 goes back to name titles while keeping the descending order.
                ClickMenu(form, panel, 0);
                Assert.Equal(new[] { "Simon Gabriel", "Moreau Felix" }, Titles(form).GetRange(0, 2));
                // Item 3 sorts ascending again, which restores the first title seen at the start.
                ClickMenu(form, panel, 3);
                Assert.Equal("Bernard Bruno", Titles(form)[0]);
                // it and a card beside it go with their devices
                Select(form, Filter(form, "m_PersonsFilter"), null);
                // EditFile rewrites the model file. The window learns of the change through its
                // supervision and not at once, so the result is polled.
                TestPbx.EditFile(model, doc =>
                {
                    System.Xml.XmlNode device = doc.SelectSingleNode("//device[@number='105']");
                    device.ParentNode.RemoveChild(device);
                    device = doc.SelectSingleNode("//device[@number='104']");
                    device.ParentNode.RemoveChild(device);
                });
                // Both conditions must hold: card 105 is gone from the card list, and the nameless
                // 104 card no longer has a parent. The parent is read on the UI thread.
                Assert.True(TestPbx.WaitFor(() => Card(form, "105") == null && TestPbx.OnUi(form, () => leroy.Parent) == null));
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the window open for the
                // tests that follow.
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void PersonsLetterShowsTheUsersWhoseLastNameStartsWithIt()
        {
            // The model is kept so that device 200 can be removed from its file later.
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                FilterControl persons = Filter(form, "m_PersonsFilter");
                // One entry for each initial of the sample users' last names, in alphabetical
                // order. A letter shared by several users appears once.
                Assert.Equal(new[] { "B", "D", "L", "M", "S" }, TestPbx.OnUi(form, () => ToList(persons.GetList())));
                Select(form, persons, "M");
                // Only the users whose last name starts with M are shown, sorted by last name.
                Assert.Equal(new[] { "Martin Anna", "Michel Ines", "Moreau Felix" }, Titles(form));
                // Selecting the first entry brings back all nine cards.
                TestPbx.OnUi(form, () => List(persons).SelectedIndex = 0);
                Assert.Equal(9, TestPbx.Cards(form).Count);
                // the selected letter's only user goes: nothing is selected, and a search still runs
                Select(form, persons, "S");
                // Device 200 is the only user under S, so removing it leaves the selected letter
                // with nobody.
                TestPbx.EditFile(model, doc =>
                {
                    System.Xml.XmlNode device = doc.SelectSingleNode("//device[@number='200']");
                    device.ParentNode.RemoveChild(device);
                });
                // Once the letter's last user is gone, the list clears its selection (index -1).
                // The update arrives asynchronously, so it is polled.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => List(persons).SelectedIndex == -1)));
                // SearchUser is reached through the IBlfForm interface. A name that matches no
                // user returns false.
                Assert.False(((IBlfForm)form).SearchUser("Zed"));
                // After the failed search the first entry is selected, so the search does run even
                // with no selection.
                Assert.Equal(0, TestPbx.OnUi(form, () => List(persons).SelectedIndex));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void TeamsAreAddedFilledRenamedEmptiedAndRemoved()
        {
            // The model is not needed here because no file is edited.
            BlfForm form = Show(TestPbx.Load());
            try
            {
                // The cast gives the team-specific members: Contains and the drag state read in
                // the next test.
                GroupFilterControl groups = (GroupFilterControl)Filter(form, "m_GroupsFilter");
                // Showing the tab without choosing an entry is enough for the list's menu to act.
                Select(form, groups, null);
                // Item 0 adds a team named "New Group" and opens the in-place edit box on it;
                // Rename checks both.
                ClickMenu(form, groups, 0);
                Rename(form, groups, "New Group", "Sales");
                UserControl anna = Card(form, "100");
                UserControl bruno = Card(form, "101");
                // Dropping a card on the team entry's screen point makes its user a member.
                Drop(form, groups, anna, ItemPoint(form, groups, "Sales"));
                Drop(form, groups, bruno, ItemPoint(form, groups, "Sales"));
                Select(form, groups, "Sales");
                // Titles reads column by column, so the two members appear sorted by last name.
                Assert.Equal(new[] { "Bernard Bruno", "Martin Anna" }, Titles(form));

                // Insert renames the selected team; its members follow.
                TestPbx.OnUi(form, () => Raise(List(groups), "OnKeyUp", new KeyEventArgs(Keys.Insert)));
                // The Insert key opened the edit box with the selected team's current name, which
                // Rename asserts before typing the new one.
                Rename(form, groups, "Sales", "Support");
                // The member's Group property follows the rename without another drop.
                Assert.Equal("Support", TestPbx.OnUi(form, () => anna.Group));

                // A card dropped on the trash leaves its team; Remove empties the team.
                Drop(form, groups, bruno, TrashPoint(form, groups));
                // A card that leaves its team has an empty Group, not null.
                Assert.Equal("", TestPbx.OnUi(form, () => bruno.Group));
                Select(form, groups, "Support");
                // Item 2 is Remove. Afterwards the remaining member has no team and the list has
                // no entries left.
                ClickMenu(form, groups, 2);
                Assert.Equal("", TestPbx.OnUi(form, () => anna.Group));
                Assert.Empty(TestPbx.OnUi(form, () => ToList(groups.GetList())));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void ATeamDraggedFromTheListOntoTheTrashIsRemoved()
        {
            // Same start as the previous test: one team with one member.
            BlfForm form = Show(TestPbx.Load());
            try
            {
                GroupFilterControl groups = (GroupFilterControl)Filter(form, "m_GroupsFilter");
                Select(form, groups, null);
                ClickMenu(form, groups, 0);
                Rename(form, groups, "New Group", "Sales");
                UserControl anna = Card(form, "100");
                Drop(form, groups, anna, ItemPoint(form, groups, "Sales"));

                // A press on the team in the list arms the drag (the list box's mouse events
                // reach the group control); a press on "All" does not.
                FieldInfo box = typeof(GroupFilterControl).GetField("m_dragBoxFromMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                // The "All" entry is listed as its localized text with a leading space, so the
                // point is found by that exact string.
                Point all = TestPbx.OnUi(form, () => List(groups).PointToClient(ItemPoint(form, groups, " " + cLocalizeBlf.Localizer.GetString("2301=All"))));
                // Pressing on "All" leaves the drag rectangle empty, so "All" can never be
                // dragged.
                TestPbx.OnUi(form, () => Raise(List(groups), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, all.X, all.Y, 0)));
                Assert.Equal(Rectangle.Empty, box.GetValue(groups));
                Point sales = TestPbx.OnUi(form, () => List(groups).PointToClient(ItemPoint(form, groups, "Sales")));
                // Pressing on a team entry arms the drag: the control stores a non-empty rectangle
                // around the press point.
                TestPbx.OnUi(form, () => Raise(List(groups), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, sales.X, sales.Y, 0)));
                Assert.NotEqual(Rectangle.Empty, box.GetValue(groups));
                // Releasing the button clears the rectangle again, so a drag has to start between
                // the press and the release.
                TestPbx.OnUi(form, () => Raise(List(groups), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, sales.X, sales.Y, 0)));
                Assert.Equal(Rectangle.Empty, box.GetValue(groups));

                // The dragged team's name dropped on the trash removes the team.
                Drop(form, groups, "Sales", TrashPoint(form, groups));
                // Removing the team also clears its member's Group.
                Assert.Equal("", TestPbx.OnUi(form, () => anna.Group));
                // Contains checks the team list itself, not only the cards.
                Assert.False(TestPbx.OnUi(form, () => groups.Contains("Sales")));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void TeamsAreKeptInBlfConfigAndComeBackAtTheNextStart()
        {
            // A second window is shown from a fresh load to act as the next start.
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                GroupFilterControl groups = (GroupFilterControl)Filter(form, "m_GroupsFilter");
                Select(form, groups, null);
                ClickMenu(form, groups, 0);
                Rename(form, groups, "New Group", "Night");
                // Dropping card 200 on the team makes it the team's only member.
                Drop(form, groups, Card(form, "200"), ItemPoint(form, groups, "Night"));
            }
            finally
            {
                // Teams are written to the config file by the time the window is closed, as the
                // next assertion shows.
                TestPbx.Close(form);
            }
            // GetConfigFileName is the same file that the second start reads back.
            Assert.Contains("Night", File.ReadAllText(General.GetConfigFileName()));
            // The constructor does not run again inside a test, so the config file written above
            // is still in place for this start.
            form = Show(TestPbx.Load());
            try
            {
                GroupFilterControl groups = (GroupFilterControl)Filter(form, "m_GroupsFilter");
                Select(form, groups, "Night");
                // The team came back with its membership, so a single member is listed.
                Assert.Equal(new[] { "Simon Gabriel" }, Titles(form));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void SitesListMarksTheLocalAndOutOfServiceSitesAndShowsASitesUsers()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                // Lists are read on the UI thread through GetList.
                FilterControl sites = Filter(form, "m_SitesFilter");
                // Site names are sorted alphabetically, whatever order the model gives them.
                Assert.Equal(new[] { "Lyon", "Paris" }, TestPbx.OnUi(form, () => ToList(sites.GetList())));
                // LocalSite is the site flagged as local in the model, not the one that happens to
                // be selected.
                Assert.Equal("Paris", TestPbx.OnUi(form, () => sites.LocalSite));
                // The out-of-service names are kept in a private collection, which is read by
                // reflection.
                FieldInfo outOfService = typeof(FilterControl).GetField("m_colSitesOutOfService", BindingFlags.Instance | BindingFlags.NonPublic);
                // In the sample every site is ready, so the collection starts empty.
                Assert.Empty((StringCollection)outOfService.GetValue(sites));
                // The replaced text matches only the remote site's connected-and-ready attributes,
                // so only that site's status changes in the file.
                File.WriteAllText(model.Path, File.ReadAllText(model.Path).Replace("location=\"REMOTE\" reference=\"false\" status=\"CONNECTED_READY\"", "location=\"REMOTE\" reference=\"false\" status=\"OUT_OF_SERVICE\""));
                // The window sees the file change asynchronously, hence the poll with a message if
                // it never happens.
                Assert.True(TestPbx.WaitFor(() => ((StringCollection)outOfService.GetValue(sites)).Contains("Lyon")), "Lyon was not marked out of service");
                Select(form, sites, "Lyon");
                // Selecting the site lists only its users, sorted by last name.
                Assert.Equal(new[] { "Laurent Hugo", "Michel Ines", "Simon Gabriel" }, Titles(form));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void SitePropertiesRenameTheSiteOnItsCardsAndInTheList()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            // the read and the write threads touch no control off its window's thread
            Control.CheckForIllegalCrossThreadCalls = true;
            // The cross-thread check is switched on before the try, so the finally always switches
            // it back off.
            try
            {
                FilterControl sites = Filter(form, "m_SitesFilter");
                // The site is selected first because menu item 0 (properties) acts on the selected
                // site.
                Select(form, sites, "Lyon");
                // A port that is no number: the error is shown and nothing is committed.
                ClickMenu(form, sites, 0);
                // The properties form is found by its Name, because it may run on another thread.
                Form props = WaitForForm("SiteProperties");
                // panel1 becomes enabled once the site's properties have been read; typing before
                // that would be overwritten.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => Find(props, "panel1").Enabled)), "properties not read");
                TestPbx.OnUi(form, delegate
                {
                    Find(props, "m_textSiteName").Text = "Lyon Sud";
                    // A port that is not a number, so the Ok click must fail validation.
                    Find(props, "m_textPort").Text = "8o";
                    ((Button)Find(props, "btnOk")).PerformClick();
                });
                // No password dialog appears if a password was already accepted in this process;
                // the wait then ends when the error message shows.
                AnswerPassword(form, () => OpenForm("Message") != null);
                // The error has to be closed before the properties form can close.
                CloseMessage();
                Assert.True(TestPbx.WaitFor(() => props.IsDisposed), "properties not closed");
                // The model still has the old name, so the rejected port stopped the rename from
                // being committed as well.
                Assert.Equal("Lyon", model.FindSite("{6F1C2A10-0000-4000-8000-000000000002}").Name);
                ClickMenu(form, sites, 0);
                props = WaitForForm("SiteProperties");
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => Find(props, "panel1").Enabled)), "properties not read");
                // The read-back address shows that the properties form loaded the selected site.
                Assert.Equal("127.0.0.2", TestPbx.OnUi(form, () => Find(props, "m_textIPAddress").Text));
                TestPbx.OnUi(form, delegate
                {
                    Find(props, "m_textSiteName").Text = "Lyon Sud";
                    ((Button)Find(props, "btnOk")).PerformClick();
                });
                // Here success is the properties form closing, since no message is expected.
                AnswerPassword(form, () => props.IsDisposed);
                Assert.True(TestPbx.WaitFor(() => props.IsDisposed), "properties not closed");
                Assert.Equal("Lyon Sud", model.FindSite("{6F1C2A10-0000-4000-8000-000000000002}").Name);
                // The list drops the old name and shows the new one; it is polled because the
                // update arrives asynchronously.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => List(sites).Items.Contains("Lyon Sud") && !List(sites).Items.Contains("Lyon"))));
                // Every card shown at this point carries the new site name, which shows that the
                // cards were renamed too.
                Assert.All(TestPbx.Cards(form), c => Assert.Equal("Lyon Sud", c.PcxSite));
            }
            finally
            {
                // CheckForIllegalCrossThreadCalls is static and so would carry over to later
                // tests; it is reset before the window is closed.
                Control.CheckForIllegalCrossThreadCalls = false;
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void AddSiteDetectsTheServersAndAddsTheChosenOneWithItsUsers()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            // the add thread touches no control off its window's thread
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                FilterControl sites = Filter(form, "m_SitesFilter");
                // Item 2 is Add Site; with no selection it still opens the add form.
                ClickMenu(form, sites, 2);
                Form add = WaitForForm("AddSiteForm");
                // A name that no server answers to: its error is shown and the form stays open.
                TestPbx.OnUi(form, delegate
                {
                    // A server name that nothing answers to, so the add thread fails.
                    Find(add, "txtIPLANAdd").Text = "nosuchserver";
                    ((Button)Find(add, "btnOk")).PerformClick();
                });
                AnswerPassword(form, () => OpenForm("Message") != null);
                // The failure is reported with this message text, and closing the message lets the
                // add thread end.
                Assert.Equal("Unknown site", CloseMessage());
                // The Ok button is enabled again when the add thread ends, so its state is polled.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => Find(add, "btnOk").Enabled)), "the add thread did not end");
                // After a failure the form stays open so the user can try again.
                Assert.False(add.IsDisposed);
                // The detect button fills the ListPBX list synchronously in its click handler, so
                // the list is read within the same UI call.
                ListBox found = TestPbx.OnUi(form, delegate
                {
                    ((Button)Find(add, "btnVoIpDetect")).PerformClick();
                    return (ListBox)Find(add, "ListPBX");
                });
                // Detection finds two servers, listed by address.
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.3" }, TestPbx.OnUi(form, () => ToList(found.Items)));
                TestPbx.OnUi(form, delegate
                {
                    // Selecting the second server writes its address followed by ';' into the text
                    // box.
                    found.SelectedIndex = 1;
                    Assert.Equal("127.0.0.3;", Find(add, "txtIPLANAdd").Text);
                    ((Button)Find(add, "btnOk")).PerformClick();
                });
                // The add succeeds once the model holds a third site, which also ends the wait for
                // a password.
                AnswerPassword(form, () => model.Sites.Count == 3);
                Assert.True(TestPbx.WaitFor(() => model.Sites.Count == 3), "the site was not added");
                // The new site is appended last, at index 2.
                string guid = model.Sites[2].Guid;
                Assert.Equal("127.0.0.3", model.Sites[2].IPAddress);
                // Supervision knows the new site by its guid before its cards are counted.
                Assert.True(TestPbx.WaitFor(() => form.Session.Supervision.PbxList.GetSiteFromGuid(guid) != null), "the site is not supervised");
                // The PBX found there joins with its users: their cards and its name in the list.
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 11), "the new site's cards are not shown");
                // The new site's name comes from the PBX found there, not from the typed address.
                Assert.Contains("Marseille", TestPbx.OnUi(form, () => ToList(sites.GetList())));
                // The selection's trailing ';' only ends the name: all was added, so the form
                // closes with no error shown.
                Assert.True(TestPbx.WaitFor(() => add.IsDisposed), "the form did not close");
                // OpenForm returns null here because no message form is open.
                Assert.Null(OpenForm("Message"));
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void RemoveSiteRemovesTheSiteAndItsCards()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                // The password is forgotten first so that the dialog surely shows and the
                // selection can be changed while it is open.
                FilterControl sites = Filter(form, "m_SitesFilter");
                // The site chosen in the menu is removed, whatever is selected when the password is typed.
                Dialogs.ForgetOperatorPassword();
                // This is the site the menu acts on.
                Select(form, sites, "Paris");
                // Item 3 is Remove Site.
                ClickMenu(form, sites, 3);
                Dialogs.Wait<OperatorPassword>();
                // Changing the selection while the password is asked must not change which site is
                // removed.
                Select(form, sites, "Lyon");
                // Removal is done when the model has one site left.
                AnswerPassword(form, () => model.Sites.Count == 1);
                // Only the remaining site's three users keep their cards.
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 3), "the site's cards are still shown");
                // The window may handle this check while it still removes the site (Mono pumps
                // messages as it shows the tabs again), so the list is waited for too.
                TestPbx.WaitFor(() => TestPbx.OnUi(form, () => sites.GetList().Count) == 1);
                // Only the other site stays in the list.
                Assert.Equal(new[] { "Lyon" }, TestPbx.OnUi(form, () => ToList(sites.GetList())));
                // The removed site's guid is no longer in the model.
                Assert.Null(model.FindSite("{6F1C2A10-0000-4000-8000-000000000001}"));
                // The removal thread lays the panel out last: let it end before the window closes.
                System.Threading.Thread.Sleep(500);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void UpdateCommitsTheNetworkAndShowsTheResult()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = Show(model);
            try
            {
                // The site menu's items are driven directly here, not through ClickMenu, so
                // Enabled can be checked after a profile change.
                FilterControl sites = Filter(form, "m_SitesFilter");
                // Add Site and Update follow the profile each time the menu opens.
                TestPbx.OnUi(form, delegate
                {
                    // With profile 2, OnPopup disables item 4 (Update); the state is set on each
                    // popup, not when the menu is built.
                    form.Profile = 2;
                    sites.ContextMenu.GetType().GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sites.ContextMenu, new object[] { EventArgs.Empty });
                    Assert.False(sites.ContextMenu.MenuItems[4].Enabled);
                    // Profile 3 is set back so that ClickMenu finds Update enabled.
                    form.Profile = 3;
                });
                // The password dialog closed from its title bar tells its owner that it was cancelled.
                Dialogs.ForgetOperatorPassword();
                // Item 4 is Update; since the password was forgotten, the dialog shows.
                ClickMenu(form, sites, 4);
                OperatorPassword dialog = Dialogs.Wait<OperatorPassword>();
                int cancels = 0;
                // The handler is attached after the dialog shows, so only the close below is
                // counted.
                dialog.AdminLogCancel += delegate { cancels++; };
                TestPbx.OnUi(form, () => dialog.Close());
                // Closing the dialog from outside raises AdminLogCancel exactly once.
                Assert.Equal(1, cancels);
                // The cancel accepted no password, so a second click asks again.
                ClickMenu(form, sites, 4);
                AnswerPassword(form, () => OpenForm("Message") != null);
                // A successful update shows the localized success message, which CloseMessage
                // returns.
                Assert.Equal(cLocalizeBlf.Localizer.GetString("2372=Operation completed successfully."), CloseMessage());
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        // ---- helpers ----

        /// <summary>The operator's window, once it has loaded and shows the sample's nine cards.</summary>
        static BlfForm Show(Stubs.PbxModel model)
        {
            // The window is shown with profile 3, the profile under which the site menu's Update
            // item is enabled.
            BlfForm form = TestPbx.Show(model, 3);
            // Nine is the sample's card count; the cards appear asynchronously after the window
            // loads.
            Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 9), "the cards were not shown");
            return form;
        }

        static FilterControl Filter(BlfForm form, string name)
        {
            // Find searches nested controls, which reaches filters placed on tab pages. [0] throws
            // if the name is absent.
            return TestPbx.OnUi(form, () => (FilterControl)form.Controls.Find(name, true)[0]);
        }

        static List<string> ToList(System.Collections.IEnumerable items)
        {
            List<string> list = new List<string>();
            foreach (object o in items)
            {
                // Entries are turned into strings so that lists compare with string arrays.
                list.Add(o.ToString());
            }
            return list;
        }

        /// <summary>The titles of the shown cards, top to bottom.</summary>
        static List<string> Titles(BlfForm form)
        {
            return TestPbx.OnUi(form, delegate
            {
                List<UserControl> cards = TestPbx.Cards(form);
                // Sorting by Left and then by Top reads the cards column by column. For example,
                // cards at (0,0), (200,0) and (0,50) come out as (0,0), (0,50), (200,0).
                cards.Sort((a, b) => a.Left != b.Left ? a.Left.CompareTo(b.Left) : a.Top.CompareTo(b.Top));
                // The title is the text of each card's m_Name control.
                return cards.ConvertAll(c => Find(c, "m_Name").Text);
            });
        }

        static UserControl Card(BlfForm form, string edn)
        {
            // List.Find returns null when no card has that number, which the removal waits rely
            // on.
            return TestPbx.OnUi(form, () => TestPbx.Cards(form).Find(c => c.Edn == edn));
        }

        /// <summary>Raises a control's own event through its protected On... method.</summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            // The protected method is looked up on Control with the exact runtime type of e as its
            // only parameter, for example OnKeyUp(KeyEventArgs).
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>Types a new name in the in-place edit box over an entry, and leaves it.</summary>
        static void Rename(BlfForm form, FilterControl filter, string oldName, string newName)
        {
            TestPbx.OnUi(form, delegate
            {
                // The edit box must already be shown over the entry and must hold the old name.
                TextBox edit = (TextBox)Find(filter, "textEditBox");
                Assert.True(edit.Visible);
                Assert.Equal(oldName, edit.Text);
                edit.Text = newName;
                // Raising Leave commits the typed name, as leaving the box would.
                Raise(edit, "OnLeave", EventArgs.Empty);
            });
        }

        /// <summary>The screen point of a list entry, as a drop reports it.</summary>
        static Point ItemPoint(BlfForm form, FilterControl filter, string item)
        {
            return TestPbx.OnUi(form, delegate
            {
                ListBox list = List(filter);
                // IndexOf gives -1 for a missing entry, and GetItemRectangle then throws.
                Rectangle r = list.GetItemRectangle(list.Items.IndexOf(item));
                // Takes the centre of the entry in screen coordinates, as drag events report. An
                // entry at (0,15,120,15) gives client point (60,22).
                return list.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
            });
        }

        static Point TrashPoint(BlfForm form, FilterControl filter)
        {
            // A point 4 pixels inside the trash control, in screen coordinates.
            return TestPbx.OnUi(form, () => Find(filter, "Poubelle").PointToScreen(new Point(4, 4)));
        }

        /// <summary>What a drag ends with at that screen point: DragOver, then DragDrop if the
        /// control accepts it there.</summary>
        static void Drop(BlfForm form, Control target, object data, Point screen)
        {
            TestPbx.OnUi(form, delegate
            {
                DataObject dataObject = new DataObject(data);
                // Only Move is allowed. The control must set Effect to Move during DragOver, or
                // the assertion below fails before any drop.
                DragEventArgs over = new DragEventArgs(dataObject, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.None);
                Raise(target, "OnDragOver", over);
                Assert.Equal(DragDropEffects.Move, over.Effect);
                // The drop carries the effect that DragOver chose.
                Raise(target, "OnDragDrop", new DragEventArgs(dataObject, 0, screen.X, screen.Y, DragDropEffects.Move, over.Effect));
            });
        }

        static Control Find(Control root, string name)
        {
            // [0] throws if no control has that name, so a renamed control fails the test at once.
            return root.Controls.Find(name, true)[0];
        }

        static ListBox List(FilterControl filter)
        {
            // Each filter shows its entries in a list box named listFilter.
            return (ListBox)Find(filter, "listFilter");
        }

        /// <summary>Shows the filter's tab and clicks an entry of its list, as the user does.</summary>
        static void Select(BlfForm form, FilterControl filter, string item)
        {
            TestPbx.OnUi(form, delegate
            {
                TabControl tabs = (TabControl)Find(form, "tabControl");
                // A filter's parent is its tab page, so the page can be selected directly.
                tabs.SelectedTab = (TabPage)filter.Parent;
                if (item != null)
                {
                    // Setting SelectedItem raises the list's selection change, as a click would;
                    // null skips this and only shows the tab.
                    List(filter).SelectedItem = item;
                }
            });
        }

        /// <summary>Opens a control's context menu (its Popup) and clicks one of its items.</summary>
        static void ClickMenu(BlfForm form, Control control, int index)
        {
            TestPbx.OnUi(form, delegate
            {
                ContextMenu menu = control.ContextMenu;
                // OnPopup is what sets each item's Enabled state, so it runs before Enabled is
                // checked.
                menu.GetType().GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { EventArgs.Empty });
                // A disabled item fails the test instead of being clicked without effect.
                Assert.True(menu.MenuItems[index].Enabled);
                menu.MenuItems[index].PerformClick();
            });
        }

        static Form OpenForm(string name)
        {
            foreach (Form f in Application.OpenForms)
            {
                // Forms are matched by Name, and only visible forms that are not disposed count.
                if (f.Name == name && !f.IsDisposed && f.Visible)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>The open form of that name (dialogs may run on other threads).</summary>
        static Form WaitForForm(string name)
        {
            // The wait's result is not checked here; the assertion below reports the missing form
            // by name.
            TestPbx.WaitFor(() => OpenForm(name) != null);
            Form found = OpenForm(name);
            Assert.True(found != null, name + " was not shown");
            return found;
        }

        /// <summary>Clicks Ok on the message box that is shown (ShowDialog on a worker thread)
        /// and returns its text.</summary>
        static string CloseMessage()
        {
            Form message = WaitForForm("Message");
            string text = TestPbx.OnUi(message, delegate
            {
                // The label is read before the click, because the click closes the message.
                string shown = Find(message, "lblMsg").Text;
                ((Button)Find(message, "btnOk")).PerformClick();
                return shown;
            });
            // Either hidden or disposed counts as closed, because a dialog shown with ShowDialog
            // may only be hidden.
            Assert.True(TestPbx.WaitFor(() => !message.Visible || message.IsDisposed), "the message did not close");
            return text;
        }

        /// <summary>Types the sample's operator password if the password dialog (made on the
        /// window's thread) asks for it: it does not once a password was accepted in this process.</summary>
        static void AnswerPassword(BlfForm form, Func<bool> done)
        {
            Form dialog = null;
            // The wait ends as soon as done() holds or a visible password dialog is open,
            // whichever comes first.
            TestPbx.WaitFor(delegate
            {
                if (done())
                {
                    return true;
                }
                foreach (Form f in Application.OpenForms)
                {
                    if (f is OperatorPassword && f.Visible)
                    {
                        // When several dialogs match, the last one found is kept.
                        dialog = f;
                    }
                }
                return dialog != null;
            });
            // If done() became true first, no password was asked for and nothing is typed.
            if (dialog != null)
            {
                // The dialog was made on the window's thread, so it is answered through the
                // window's thread.
                TestPbx.OnUi(form, delegate
                {
                    Find(dialog, "textOperatorPassword").Text = "1234";
                    ((Button)Find(dialog, "btnOk")).PerformClick();
                });
            }
        }
    }
}
