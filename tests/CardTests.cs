/*
 * Checks what a user does on a card of the supervision window: context menu items, icons, the name
 * and the lamp. Each action calls the control's own handler by reflection on the window's thread.
 * Outcomes are read from the lamp's tooltip, the host events the form raises (CallTransferred,
 * MakeConsultCall), the program's log file, the card's properties and the PBX model. Each test
 * shows a window on a freshly loaded model and closes it in a finally block. TestPbx.WaitFor
 * covers changes that may show up only later.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The actions of a card: its context menu, its icons, clicks on it.</summary>
    public class CardTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public CardTests()
        {
            // xUnit makes a new instance per [Fact], so settings are forgotten before every test;
            // the preferred-card test counts on them being kept between its two windows.
            TestPbx.ForgetSettings();
        }

        /// <summary>A mouse event on a part of the card, as the window system raises it.</summary>
        static void Mouse(Control c, string onEvent, int x, int y)
        {
            // The overload taking MouseEventArgs is picked by its parameter type; the event is one
            // left-button click at (x, y) in the control's coordinates, with no wheel movement.
            TestPbx.OnUi(c, () => c.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) }));
        }

        static void ClickOn(Control c)
        {
            // OnClick is protected, so it is reached by reflection; the tests use it to toggle the
            // card's MoreLessPic view.
            TestPbx.OnUi(c, () => c.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
                .Invoke(c, new object[] { EventArgs.Empty }));
        }

        static void Click(UserControl card, string menuItem)
        {
            // The item is found through the card's field of that name, then clicked on the card's
            // thread.
            MenuItem item = TestPbx.Field<MenuItem>(card, menuItem);
            TestPbx.OnUi(card, () => item.PerformClick());
        }

        /// <summary>Opens the card's context menu (its Popup sets the items up).</summary>
        static void Popup(UserControl card)
        {
            // OnPopup is protected on ContextMenu; calling it raises Popup without showing the
            // menu, and the tests read items such as the group submenu only after this.
            ContextMenu menu = TestPbx.Field<ContextMenu>(card, "contextMenu1");
            TestPbx.OnUi(card, () => typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty }));
        }

        static string Lamp(UserControl card)
        {
            // The lamp's state is read as its tooltip text, such as Ringing, In call or Ready in
            // the tests below.
            return TestPbx.OnUi(card, () => TestPbx.Field<ToolTip>(card, "toolTip1").GetToolTip(TestPbx.Field<Control>(card, "m_Status")));
        }

        static string Log()
        {
            // The path of the program's log file is held in the VELLATRA_LOG environment variable.
            return File.ReadAllText(Environment.GetEnvironmentVariable("VELLATRA_LOG"));
        }

        [Fact]
        public void CallRingsTheCalledUserAndPutsTheOwnCardInACall()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // Calling 200 from its menu: the called card's lamp shows the ring, and the own
                // card 100 shows an outgoing call with one call item.
                Click(TestPbx.Card(form, "200"), "menuCall");
                Assert.True(TestPbx.WaitFor(() => Lamp(TestPbx.Card(form, "200")) == "Ringing"));
                UserControl own = TestPbx.Card(form, "100");
                Assert.True(TestPbx.WaitFor(() => own.UserData.CallDirection == UserControl.eCallDirection.Outgoing));
                Assert.Equal(1, own.LocalExt.CallItems.Count);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void PickupTakesTheCallRingingAtALocalUser()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // 101 is already ringing when the window opens, and its pickup item must already
                // be enabled.
                UserControl ringing = TestPbx.Card(form, "101");
                Assert.True(TestPbx.OnUi(form, () => TestPbx.Field<MenuItem>(ringing, "menuPickup").Enabled));
                Click(ringing, "menuPickup");
                // After the pickup, the own card is in the call and the ringing card goes back to
                // Ready.
                Assert.True(TestPbx.WaitFor(() => Lamp(TestPbx.Card(form, "100")) == "In call"));
                Assert.True(TestPbx.WaitFor(() => Lamp(ringing) == "Ready"));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void TransferToVoiceMailFromTheMenuOrTheIconTellsTheHost()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            string transferred = null;
            // The host's event gives the caller and called numbers, joined here as caller>called.
            form.CallTransferred += delegate(string caller, string called) { transferred = caller + ">" + called; };
            try
            {
                Click(TestPbx.Card(form, "201"), "menuCall");
                Assert.True(TestPbx.WaitFor(() => Lamp(TestPbx.Card(form, "201")) == "Ringing"));
                // While the own call rings at 201, the voice-mail transfer on card 105 moves the
                // call away, so the own card has no call item left.
                Click(TestPbx.Card(form, "105"), "menuTransferVMB");
                Assert.True(TestPbx.WaitFor(() => transferred == "100>105"));
                Assert.Equal(0, TestPbx.Card(form, "100").LocalExt.CallItems.Count);

                Click(TestPbx.Card(form, "104"), "menuCall");
                // Read without waiting: the call item is there as soon as the menu click returns.
                Assert.Equal(1, TestPbx.Card(form, "100").LocalExt.CallItems.Count);
                // A mouse release on this icon of card 103 makes the same voice-mail transfer.
                Mouse(TestPbx.Field<Control>(TestPbx.Card(form, "103"), "pictureBox3"), "OnMouseUp", 5, 5);
                Assert.True(TestPbx.WaitFor(() => transferred == "100>103"));

                // An idle user without a forward (remote: the phone-book number): the voice mail
                // answers, the phone does not ring.
                Click(TestPbx.Card(form, "104"), "menuCall");
                Click(TestPbx.Card(form, "200"), "menuTransferVMB");
                // The remote user 200 is reached at its phone-book number, 4200, and its device in
                // the model stays IN_SERVICE.
                Assert.True(TestPbx.WaitFor(() => transferred == "100>4200"));
                Assert.Equal("IN_SERVICE", model.Sites[1].Devices.Find(d => d.Number == "200").State);
                Assert.Equal(0, TestPbx.Card(form, "100").LocalExt.CallItems.Count);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void ClickOnTheNameOrAPhoneAsksTheHostForAConsultCall()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            string consult = null;
            // Joined as number,first,last; a deflect adds a dt: prefix to the number.
            form.MakeConsultCall += delegate(string number, string first, string last) { consult = number + "," + first + "," + last; };
            try
            {
                // A release on the name of the local card 104 asks for a consult call at its
                // extension.
                Mouse(TestPbx.Field<Control>(TestPbx.Card(form, "104"), "m_Name"), "OnMouseUp", 5, 5);
                Assert.Equal("104,Emma,Leroy", consult);
                // Deflect / transfer from the menu, during a call.
                Click(TestPbx.Card(form, "200"), "menuCall");
                // The popup sets the menu up for the call in progress before the deflect item is
                // clicked.
                Popup(TestPbx.Card(form, "104"));
                Click(TestPbx.Card(form, "104"), "menuDeflect");
                Assert.Equal("dt:104,Emma,Leroy", consult);
                // A user of a remote site is called at the number of the phone book.
                Mouse(TestPbx.Field<Control>(TestPbx.Card(form, "200"), "m_Name"), "OnMouseUp", 5, 5);
                // The remote user is called at the phone-book number, not at the extension.
                Assert.Equal("4200,Gabriel,Simon", consult);
                // A phone icon of the full card.
                UserControl anna = TestPbx.Card(form, "100");
                // The full view is opened first so that the mobile icon can be used.
                ClickOn(TestPbx.Field<Control>(anna, "MoreLessPic"));
                Mouse(TestPbx.Field<Control>(anna, "pictureBoxMobile"), "OnMouseUp", 5, 5);
                // The mobile number goes without names; the next line makes sure it is not empty.
                Assert.Equal(anna.MobilePhone + ",,", consult);
                Assert.NotEqual(",,", consult);
                // Missing in the phone book: the "not found" popup, no call.
                consult = null;
                // Changed under the model's lock, which guards the model against the other threads
                // that use it.
                lock (model.Lock)
                {
                    model.PhoneBook.RemoveAll(e => e.Name == "Laurent");
                }
                // With the name gone from the phone book, the click makes no call and opens a
                // Message popup that names the user.
                Mouse(TestPbx.Field<Control>(TestPbx.Card(form, "201"), "m_Name"), "OnMouseUp", 5, 5);
                Assert.Null(consult);
                Assert.True(TestPbx.OnUi(form, () =>
                {
                    // The popup is found and closed on the window's thread; true tells the test
                    // that it was there.
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f is Message && ((Message)f).TextMessage == "\"Hugo Laurent\" not found")
                        {
                            f.Close();
                            return true;
                        }
                    }
                    return false;
                }));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void MailToStartsMailtoWithTheAddressOrLogsAMissingOne()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // The full view and the popup come first, and after them the mail item must be
                // enabled.
                UserControl anna = TestPbx.Card(form, "100");
                ClickOn(TestPbx.Field<Control>(anna, "MoreLessPic"));
                Popup(anna);
                Assert.True(TestPbx.OnUi(form, () => TestPbx.Field<MenuItem>(anna, "menuMailTo").Enabled));
                Click(anna, "menuMailTo");
                // The log records the click with the user's name, and the no-address remark must
                // not follow it.
                Assert.Contains("Clicked send mail to: Martin Anna", Log());
                Assert.DoesNotContain("Martin Anna no valid mail address", Log());
                // 103 has no mail address, so the log adds that remark after the same prefix.
                Click(TestPbx.Card(form, "103"), "menuMailTo");
                Assert.Contains("Clicked send mail to: Durand David no valid mail address", Log());
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void PreferredCardGoesToTheTopStripAndComesBackAtTheNextStart()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                UserControl card = TestPbx.Card(form, "200");
                // The card moves to the preferredPanel strip; its Visible and Parent are read on
                // the window's thread.
                Click(card, "menuPreferredCards");
                Assert.True(card.Preferred);
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => card.Visible && card.Parent.Name == "preferredPanel")));
                // On the screen too: its window sits in the strip's (not in a parking window).
                Assert.Equal(TestPbx.OnUi(form, () => card.Parent.PointToScreen(card.Location)), TestPbx.OnUi(form, () => card.PointToScreen(Point.Empty)));
            }
            finally
            {
                TestPbx.Close(form);
            }
            // A second window on the same model, with no settings forgotten in between, so the
            // first window's choice is read back at start.
            form = TestPbx.Show(model, 3);
            try
            {
                // All nine cards of the sample must be loaded before card 200 is checked.
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 9));
                UserControl card = TestPbx.Card(form, "200");
                Assert.True(card.Preferred);
                Assert.Equal("preferredPanel", TestPbx.OnUi(form, () => card.Parent.Name));
                // A second click undoes the choice, and the card returns to cardsPanel.
                Click(card, "menuPreferredCards");
                Assert.False(card.Preferred);
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => card.Visible && card.Parent.Name == "cardsPanel")));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void CardsJoinAndLeaveAGroupFromTheMenuWithOneAssistantAtMost()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                // The group list is a private field of the form; the group is added to it on the
                // window's thread.
                GroupFilterControl groups = TestPbx.Field<GroupFilterControl>(form, "m_GroupsFilter");
                TestPbx.OnUi(form, () => groups.AddToList("Sales"));
                UserControl anna = TestPbx.Card(form, "100");
                UserControl emma = TestPbx.Card(form, "104");
                foreach (UserControl card in new[] { anna, emma })
                {
                    // The popup builds the add-to-group submenu, and the Sales item is clicked
                    // there.
                    Popup(card);
                    MenuItem add = TestPbx.Field<MenuItem>(card, "menuAddToGroup");
                    TestPbx.OnUi(form, () => add.MenuItems.Cast<MenuItem>().First(m => m.Text == "Sales").PerformClick());
                    Assert.Equal("Sales", card.Group);
                }
                Click(anna, "menuIsAssistant");
                Assert.True(anna.IsAssistant);
                // A group keeps one assistant at most: making 104 the assistant takes the role
                // from 100, and the form then returns 104 for Sales.
                Click(emma, "menuIsAssistant");
                Assert.True(emma.IsAssistant);
                Assert.False(anna.IsAssistant);
                Assert.Same(emma, form.getGroupAssistant("Sales"));
                // A second click on the assistant item clears the role.
                Click(emma, "menuIsAssistant");
                Assert.False(emma.IsAssistant);

                Popup(anna);
                // A card in a group gets the remove item enabled, and removing the card leaves an
                // empty group name.
                Assert.True(TestPbx.OnUi(form, () => TestPbx.Field<MenuItem>(anna, "menuRemoveFromGroup").Enabled));
                Click(anna, "menuRemoveFromGroup");
                Assert.Equal("", anna.Group);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void MoreLessButtonTogglesTheFullView()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                UserControl card = TestPbx.Card(form, "100");
                // The compact height, read on the window's thread, is what the second toggle must
                // restore exactly.
                int iCompact = TestPbx.OnUi(form, () => card.Height);
                ClickOn(TestPbx.Field<Control>(card, "MoreLessPic"));
                Assert.True(card.FullView);
                Assert.True(TestPbx.OnUi(form, () => card.Height) > iCompact);
                // The full card carries the mail address from the sample data.
                Assert.Equal("anna.martin@example.org", card.Mail);
                ClickOn(TestPbx.Field<Control>(card, "MoreLessPic"));
                Assert.False(card.FullView);
                Assert.Equal(iCompact, TestPbx.OnUi(form, () => card.Height));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void HostReadsTheCardCopiesItAndUnsubscribesItsEvents()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // The host looks a card up by "last,first" and extension and reads it through
                // IUserControl. A missing home phone and no group read as empty strings, and the
                // state text joins the extension with the lamp state.
                IUserControl anna = form.getEmployee("Martin,Anna", "100");
                Assert.Equal("100", anna.Edn);
                Assert.Equal("Anna", anna.FirstName);
                Assert.Equal("Martin", anna.LastName);
                Assert.Equal("anna.martin@example.org", anna.Mail);
                Assert.Equal("0600000100", anna.MobilePhone);
                Assert.Equal("1100", anna.OfficePhone);
                Assert.Equal("", anna.HomePhone);
                Assert.Equal("", anna.Group);
                Assert.Equal("100 - Ready", anna.CurrentPhoneSetStateText);

                // The copy is made on the window's thread, which then owns the new control.
                UserControl copy = TestPbx.OnUi(form, () =>
                {
                    UserControl c = new UserControl();
                    ((UserControl)anna).Copy(c);
                    return c;
                });
                Assert.Equal("100", copy.Edn);
                Assert.Equal("0600000100", copy.MobilePhone);

                UserControl card = (UserControl)anna;
                int iStates = 0, iTexts = 0;
                // One counter per event; Unsubscribe stops the handlers added before it, and
                // handlers added afterwards are called again.
                card.StateChangedEvent += delegate { iStates++; };
                card.StateTextChangedEvent += delegate { iTexts++; };
                card.Unsubscribe("StateChangedEvent");
                // Forwarding to DND changes the card's text, and only the still-subscribed text
                // event counts it.
                TestPbx.SetDevice(model, "100", "forward", "DND");
                Assert.True(TestPbx.WaitFor(() => iTexts > 0));
                Assert.Equal(0, iStates);
                card.StateChangedEvent += delegate { iStates++; };
                card.Unsubscribe("StateTextChangedEvent");
                iTexts = 0;
                TestPbx.SetDevice(model, "100", "forward", "None");
                Assert.True(TestPbx.WaitFor(() => iStates > 0));
                Assert.Equal(0, iTexts);
                card.StateTextChangedEvent += delegate { iTexts++; };
                // "All" stops both events: the card still follows the model, as its state text
                // shows, but no handler runs.
                card.Unsubscribe("All");
                iStates = 0;
                TestPbx.SetDevice(model, "100", "forward", "DND");
                Assert.True(TestPbx.WaitFor(() => card.CurrentPhoneSetStateText == "100 - Do not disturb"));
                Assert.Equal(0, iStates + iTexts);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void PressOnTheNameOrLampArmsACardDragThatReleaseCancels()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                UserControl card = TestPbx.Card(form, "104");
                foreach (string part in new[] { "m_Name", "m_Status" })
                {
                    // Pressing on the name or the lamp arms a drag box of the system drag size
                    // that contains the press point; releasing without moving clears it back to
                    // Rectangle.Empty.
                    Control c = TestPbx.Field<Control>(card, part);
                    Mouse(c, "OnMouseDown", 8, 8);
                    Rectangle box = TestPbx.Field<Rectangle>(card, "m_dragBoxFromMouseDown");
                    Assert.Equal(SystemInformation.DragSize, box.Size);
                    Assert.True(box.Contains(8, 8), part);
                    Mouse(c, "OnMouseUp", 8, 8);
                    Assert.Equal(Rectangle.Empty, TestPbx.Field<Rectangle>(card, "m_dragBoxFromMouseDown"));
                }
            }
            finally
            {
                TestPbx.Close(form);
            }
        }
    }
}
