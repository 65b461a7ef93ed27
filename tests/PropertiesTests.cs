/*
 * Tests of the user properties dialog, each driven as a user would drive it: a window is started
 * with profile 1 or 3 over a fresh sample PBX model, a card's context menu opens the dialog,
 * fields are set on the dialog's UI thread, and OK or Cancel closes it. The results are then
 * checked in the model's devices, on the card and in the registry. Open, Field and Click route
 * every control access through TestPbx.OnUi, so the tests run from the test thread without
 * touching controls across threads. Every test closes its window in finally, and the constructor
 * clears the kept settings first.
 */
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The user properties dialog, opened from a card's menu as the user opens it.</summary>
    public class PropertiesTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public PropertiesTests()
        {
            TestPbx.ForgetSettings();
        }

        /// <summary>
        /// Indexes into the MenuItems of the context menu on a card's m_Name control; Open clicks
        /// the item at the given index.
        /// </summary>
        const int MenuSettings = 11, MenuProperties = 12;

        /// <summary>Clicks the card's menu item and returns the dialog once it has loaded the user's data.</summary>
        static Properties Open(BlfForm form, string edn, int menuItem)
        {
            // Cards lists only visible cards, so the card for that number must be shown on the
            // window.
            UserControl card = TestPbx.Cards(form).Find(c => c.Edn == edn);
            // The click runs on the window's UI thread, which owns the card and its menu.
            TestPbx.OnUi(form, () => Dialogs.Control<Control>(card, "m_Name").ContextMenu.MenuItems[menuItem].PerformClick());
            Properties dlg = Dialogs.Wait<Properties>();
            // The tab control turning enabled is the sign that the dialog has loaded the user's
            // data. WaitFor gives up after about ten seconds, and the assert then fails.
            Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(dlg, () => Dialogs.Control<TabControl>(dlg, "tabControl1").Enabled)));
            return dlg;
        }

        /// <summary>
        /// Looks up a named child control of the dialog on its UI thread. When called inside an
        /// OnUi block, the Invoke is already on the owning thread and runs directly.
        /// </summary>
        static T Field<T>(Properties dlg, string name) where T : Control
        {
            return TestPbx.OnUi(dlg, () => Dialogs.Control<T>(dlg, name));
        }

        static void Click(Properties dlg, string button)
        {
            TestPbx.OnUi(dlg, () => Field<Button>(dlg, button).PerformClick());
        }

        [Fact]
        public void AnotherUserIsShownReadOnly()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 1);
            try
            {
                Properties dlg = Open(form, "101", MenuProperties);
                TestPbx.OnUi(dlg, () =>
                {
                    Assert.Equal("Bernard", Field<TextBox>(dlg, "textLastName").Text);
                    Assert.Equal("bruno.bernard@example.org", Field<TextBox>(dlg, "textEmail").Text);
                    Assert.Equal("Paris", Field<TextBox>(dlg, "textSite").Text);
                    Assert.Equal("0100000101", Field<TextBox>(dlg, "textHome").Text);
                    Assert.Equal("Unlocked", Field<TextBox>(dlg, "textLockState").Text);
                    // None of these editable fields may be enabled for this card; the name is
                    // passed as the assert's message, so a failure shows which control was left
                    // enabled.
                    foreach (string name in new[] { "textFirstName", "textEmail", "textHome", "comboForwardState", "checkChangeLock" })
                    {
                        Assert.False(Field<Control>(dlg, name).Enabled, name);
                    }
                });
                Click(dlg, "btnOk");
                // OK closes the dialog, so its disposal shows that the save went through.
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void OwnCardSavesMailForwardAndNomadicAndTheCardShowsTheForward()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 1);
            // a control touched off its window's thread throws, as it would under .NET's debugger
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                Properties dlg = Open(form, "100", MenuSettings);
                TestPbx.OnUi(dlg, () => Assert.Equal(2, Field<ComboBox>(dlg, "comboCallBarring").SelectedIndex));   // stored low barring
                TestPbx.OnUi(dlg, () =>
                {
                    Assert.False(Field<TextBox>(dlg, "textFirstName").Enabled);
                    Field<TextBox>(dlg, "textEmail").Text = "anna@example.net";
                    Field<RadioButton>(dlg, "radioNewFwdMode").Checked = true;
                    ComboBox forward = Field<ComboBox>(dlg, "comboForwardState");
                    forward.SelectedIndex = 1;      // Immediate, to the mobile's label
                    // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so
                    // the dialog's handler is called directly. It is what reacts to the chosen
                    // forward state.
                    typeof(Properties).GetMethod("comboForwardState_SelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(dlg, new object[] { forward, System.EventArgs.Empty });
                    // The forward goes to the number shown in labelCellular; the assert on
                    // Destination below expects it to be 0600000100.
                    Field<ComboBox>(dlg, "comboTextFwd").Text = Field<Label>(dlg, "labelCellular").Text;
                    Field<RadioButton>(dlg, "radioNomadicEnable").Checked = true;
                    Field<ComboBox>(dlg, "comboTextNomadic").Text = "0100000999";
                });
                Click(dlg, "btnOk");
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));

                // The saved values are read back from the model that the window was started on.
                Stubs.PbxDevice anna = model.FindDevice("100", null);
                Assert.Equal("anna@example.net", anna.Email);
                Assert.Equal("0600000100", anna.Destination);
                Assert.Equal("0100000999", anna.NomadDestination);
                UserControl card = TestPbx.Cards(form).Find(c => c.Edn == "100");
                // The card updates on its own thread and may lag behind the save, so the check
                // waits for it. The card's current text is the failure message.
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => card.CurrentPhoneSetStateText).Contains("0600000100")),
                    TestPbx.OnUi(form, () => card.CurrentPhoneSetStateText));

                // a text forward: the text is kept first in the list of messages
                dlg = Open(form, "100", MenuSettings);
                // The same device object anna is checked again below, so the second save must
                // update it.
                TestPbx.OnUi(dlg, () =>
                {
                    Field<RadioButton>(dlg, "radioNewFwdMode").Checked = true;
                    ComboBox forward = Field<ComboBox>(dlg, "comboForwardState");
                    forward.SelectedIndex = 3;      // Text
                    typeof(Properties).GetMethod("comboForwardState_SelectionChangeCommitted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(dlg, new object[] { forward, System.EventArgs.Empty });
                    Field<ComboBox>(dlg, "comboTextFwd").Text = "Back at two";
                });
                Click(dlg, "btnOk");
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));
                Assert.Equal("Back at two", anna.Destination);
                // The text also goes into the ProgButFwdMsg0 value of the Settings key, the same
                // key that ForgetSettings deletes.
                Assert.Equal("Back at two", new cRegistry().GetValue(@"Software\Lormevan\4902\AOCPhone\Settings", "ProgButFwdMsg0", ""));
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void OperatorSavesOnlyAfterTheOperatorPassword()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // With no operator password kept from an earlier test, OK must ask for it.
                Dialogs.ForgetOperatorPassword();
                Properties dlg = Open(form, "200", MenuProperties);
                TestPbx.OnUi(dlg, () =>
                {
                    Field<CheckBox>(dlg, "checkChangeLock").Checked = true;
                    Field<CheckBox>(dlg, "checkNomadicRight").Checked = true;
                    Field<ComboBox>(dlg, "comboCallBarring").SelectedIndex = 0;     // very high
                });
                Click(dlg, "btnOk");
                // A wrong password is refused and nothing is written: User_pwdStatus is absent and
                // the dialog stays open for another try.
                Assert.Equal("ERROR - Bad Password", Dialogs.AnswerPassword("999"));
                Stubs.PbxDevice gabriel = model.FindDevice("200", null);
                Assert.False(gabriel.Profile.ContainsKey("User_pwdStatus"));
                Assert.False(dlg.IsDisposed);

                // After the right password the pending save goes through and the dialog closes.
                Dialogs.AnswerPassword("1234");
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));
                Assert.Equal("1", gabriel.Profile["User_pwdStatus"]);
                Assert.Equal("1", gabriel.Profile["User_nomadicRight"]);
                // Call barring index 0 from the combo is stored as Barring "4".
                Assert.Equal("4", gabriel.UserState["Barring"]);
                // logged out after the save
                Assert.Equal(5, form.CentralServices.SetOXOTime(System.DateTime.Now));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void ReopeningShowsTheSavedValuesCancelKeepsThemAndABadFirstNameIsRefused()
        {
            Stubs.PbxModel model = TestPbx.Load();
            // The set type is changed in the model before the window starts, so the dialog loads
            // it when it opens.
            model.FindDevice("101", null).Profile["User_setType"] = "TERM_SIP";     // forward and nomadic right only shown
            BlfForm form = TestPbx.Show(model, 3);
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                Dialogs.ForgetOperatorPassword();
                Properties dlg = Open(form, "101", MenuSettings);
                TestPbx.OnUi(dlg, () =>
                {
                    Assert.False(Field<ComboBox>(dlg, "comboForwardState").Enabled);
                    Assert.False(Field<CheckBox>(dlg, "checkNomadicRight").Enabled);
                    Assert.True(Field<RadioButton>(dlg, "radioCurrentFwdMode").Checked);
                });
                // Opening this card must not bring up a Message dialog.
                Assert.Null(Dialogs.Find<Message>());
                TestPbx.OnUi(dlg, () => Field<TextBox>(dlg, "textEmail").Text = "bruno@example.net");
                Click(dlg, "btnOk");
                // Profile 3 asks for the operator password on OK, as in the previous test.
                Dialogs.AnswerPassword("1234");
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));

                dlg = Open(form, "101", MenuProperties);
                TestPbx.OnUi(dlg, () => Assert.Equal("bruno@example.net", Field<TextBox>(dlg, "textEmail").Text));
                TestPbx.OnUi(dlg, () => Field<TextBox>(dlg, "textEmail").Text = "nobody@example.net");
                // Cancel must drop the typed address; the next open still shows the saved one.
                Click(dlg, "btnCancel");
                Assert.True(TestPbx.WaitFor(() => dlg.IsDisposed));

                dlg = Open(form, "101", MenuProperties);
                TestPbx.OnUi(dlg, () =>
                {
                    Assert.Equal("bruno@example.net", Field<TextBox>(dlg, "textEmail").Text);
                    Field<TextBox>(dlg, "textFirstName").Text = "2nd";
                    Field<TextBox>(dlg, "textEmail").Text = "second@example.net";
                    // OK is clicked inside the same UI block, so the error label can be checked at
                    // once after the refused first name.
                    Field<Button>(dlg, "btnOk").PerformClick();
                    Assert.True(Field<Label>(dlg, "ErrorLbl").Visible);
                });
                Assert.False(dlg.IsDisposed);
                // The refused save leaves the model's email at the earlier saved value.
                Assert.Equal("bruno@example.net", model.FindDevice("101", null).Email);
                // The dialog is still open after the refusal and is closed here before the window
                // is closed.
                Click(dlg, "btnCancel");
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                TestPbx.Close(form);
            }
        }
    }
}
