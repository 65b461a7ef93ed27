/*
 * Checks that the supervision view follows the PBX data. Edits made through TestPbx.EditFile and
 * TestPbx.SetDevice must reach a shown BlfForm as new lamp texts and state events, as added,
 * renamed or removed cards and sites, and as greying in the sites list, each awaited with
 * TestPbx.WaitFor. The last three tests skip the window. They connect a SupervisionManager from an
 * AocDial.Session on the loaded model, set a stub device's state and forward directly, and read
 * what UserData computes for the matching supervised device. Every test closes the window or
 * disconnects in a finally block.
 */
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Xml;
using AocDial.Supervision;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>Live lamps: changes of the PBX data file reach the cards and the site list.</summary>
    public class LampTests
    {
        /// <summary>Each test is a first start: nothing kept from another test.</summary>
        public LampTests()
        {
            TestPbx.ForgetSettings();
        }

        static string Lamp(UserControl card)
        {
            // The lamp's text is the tooltip that the card's toolTip1 holds for its m_Status
            // control.
            return TestPbx.OnUi(card, () => TestPbx.Field<ToolTip>(card, "toolTip1").GetToolTip(TestPbx.Field<Control>(card, "m_Status")));
        }

        [Fact]
        public void DeviceStateAndForwardShowOnTheLampAndRaiseTheStateEvents()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // The card is awaited before subscribing, so the handlers attach to the card
                // object that receives the later changes.
                Assert.True(TestPbx.WaitFor(() => TestPbx.Card(form, "104") != null));
                UserControl card = TestPbx.Card(form, "104");
                int iState = -1;
                string strText = null;
                card.StateChangedEvent += delegate(int s) { iState = s; };
                card.StateTextChangedEvent += delegate(string t) { strText = t; };
                // Setting the nomadic number 0199 first is what lets the POSTED row show "Nomadic
                // -> 0199".
                TestPbx.SetDevice(model, "104", "nomadic", "0199");
                // state, forward: lamp tooltip, state line, StateChangedEvent
                string[][] cases =
                {
                    new[] { "OFF_HOOK|INTERNAL|INCOMING", "None", "Ringing", "104 - Ringing", "0" },
                    new[] { "CONNECTED|EXTERNAL|OUTGOING", "None", "In call", "104 - In call", "1" },
                    new[] { "REMOTE", "None", "Unvailable", "104 - Unvailable", "3" },
                    new[] { "IN_SERVICE", "DND", "Do not disturb", "104 - Do not disturb", "5" },
                    new[] { "IN_SERVICE", "BUSY", "Forward to 500", "104 - Forward to 500", "2" },
                    new[] { "IN_SERVICE", "BUSY|VoiceMail", "Forward to Forward to Voice Mail", "104 - Forward to Voice Mail", "2" },
                    new[] { "IN_SERVICE", "DEFLECT", "On busy, forward to 500", "104 - Ready", "10" },
                    new[] { "OFF_HOOK|INTERNAL|INCOMING", "DEFLECT", "Ringing", "104 - Forward to 500", "2" },
                    new[] { "IN_SERVICE", "NOANSWER", "After delay, forward to 500", "104 - Ready", "10" },
                    new[] { "IN_SERVICE", "POSTED", "Nomadic -> 0199", "104 - Ready", "10" },
                    new[] { "IN_SERVICE", "None", "Ready", "104 - Ready", "10" },
                };
                // Each row writes both attributes, so no row inherits another's state. WaitFor
                // passes as soon as the values match, so each row must differ from the one before
                // it; otherwise it would pass on the previous row's values before its own edit is
                // applied.
                foreach (string[] c in cases)
                {
                    TestPbx.EditFile(model, doc =>
                    {
                        XmlElement device = (XmlElement)doc.SelectSingleNode("//device[@number='104']");
                        device.SetAttribute("state", c[0]);
                        device.SetAttribute("forward", c[1]);
                    });
                    // The failure message reports the lamp, state line and state actually seen,
                    // next to the row's state and forward.
                    Assert.True(TestPbx.WaitFor(() => Lamp(card) == c[2] && strText == c[3] && iState == int.Parse(c[4])), c[0] + " " + c[1] + ": " + Lamp(card) + " / " + strText + " / " + iState);
                    // The card's state text must equal the last text raised by
                    // StateTextChangedEvent. For example, a ringing device with DEFLECT reads "104
                    // - Forward to 500", while its idle row keeps "104 - Ready" with state 10 and
                    // shows the forward only on the lamp.
                    Assert.Equal(c[3], TestPbx.OnUi(card, () => card.CurrentPhoneSetStateText));
                }
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void DevicesAddedRenamedAndRemovedFollowOnTheCards()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                // The new device goes under the Lyon site with only a number and names. It must
                // produce a card and add the initial of its name attribute, "P", to the persons
                // filter list.
                TestPbx.EditFile(model, doc =>
                {
                    XmlElement device = doc.CreateElement("device");
                    device.SetAttribute("number", "203");
                    device.SetAttribute("firstname", "Jules");
                    device.SetAttribute("name", "Petit");
                    doc.SelectSingleNode("//site[@name='Lyon']").AppendChild(device);
                });
                Assert.True(TestPbx.WaitFor(() => TestPbx.Card(form, "203") != null));
                ListBox persons = TestPbx.Field<ListBox>(TestPbx.Field<FilterControl>(form, "m_PersonsFilter"), "listFilter");
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => persons.Items.Contains("P"))));

                // Changing the name attribute updates the existing card's m_Name in place, shown
                // in name-then-firstname order.
                TestPbx.SetDevice(model, "203", "name", "Petitjean");
                Control name = TestPbx.Field<Control>(TestPbx.Card(form, "203"), "m_Name");
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => name.Text) == "Petitjean Jules"));

                // Removing the device element removes its card and leaves the sample's 9 cards.
                TestPbx.EditFile(model, doc =>
                {
                    XmlNode device = doc.SelectSingleNode("//device[@number='203']");
                    device.ParentNode.RemoveChild(device);
                });
                Assert.True(TestPbx.WaitFor(() => TestPbx.Card(form, "203") == null));
                Assert.Equal(9, TestPbx.Cards(form).Count);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void SitesAddedAndRemovedBringAndTakeTheirCards()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                TestPbx.EditFile(model, doc =>
                {
                    // The new site has status OUT_OF_SERVICE and one device, 900, and is inserted
                    // right after Lyon.
                    XmlElement site = doc.CreateElement("site");
                    site.SetAttribute("guid", "{6F1C2A10-0000-4000-8000-000000000009}");
                    site.SetAttribute("name", "Nice");
                    site.SetAttribute("ip", "127.0.0.9");
                    site.SetAttribute("location", "REMOTE");
                    site.SetAttribute("status", "OUT_OF_SERVICE");
                    XmlElement device = doc.CreateElement("device");
                    device.SetAttribute("number", "900");
                    device.SetAttribute("firstname", "Nina");
                    device.SetAttribute("name", "Roux");
                    site.AppendChild(device);
                    doc.DocumentElement.InsertAfter(site, doc.SelectSingleNode("//site[@name='Lyon']"));
                });
                Assert.True(TestPbx.WaitFor(() => TestPbx.Card(form, "900") != null));
                // The card's PcxSite is the name of the site its device sits under.
                Assert.Equal("Nice", TestPbx.Card(form, "900").PcxSite);
                // an added site's status is applied at once
                Assert.True(TestPbx.OnUi(form, () => TestPbx.Field<StringCollection>(TestPbx.Field<FilterControl>(form, "m_SitesFilter"), "m_colSitesOutOfService").Contains("Nice")));

                TestPbx.EditFile(model, doc =>
                {
                    // Removing the site element takes its device's card with it, back to 9 cards.
                    XmlNode site = doc.SelectSingleNode("//site[@name='Nice']");
                    site.ParentNode.RemoveChild(site);
                });
                Assert.True(TestPbx.WaitFor(() => TestPbx.Card(form, "900") == null));
                Assert.Equal(9, TestPbx.Cards(form).Count);
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        [Fact]
        public void OperatorSeesASiteOutOfServiceGreyInTheSitesList()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.Show(model, 3);
            try
            {
                TabControl tabs = (TabControl)TestPbx.OnUi(form, () => form.Controls.Find("tabControl", true)[0]);
                // The last tab is selected before the list's DrawItem is watched, and the handler
                // counts only draws of the Lyon item.
                TestPbx.OnUi(form, () => tabs.SelectedIndex = tabs.TabPages.Count - 1);
                FilterControl filter = TestPbx.Field<FilterControl>(form, "m_SitesFilter");
                // These are the filter's own collection and ListBox, held by reference, so each
                // later wait sees their current contents.
                StringCollection outOfService = TestPbx.Field<StringCollection>(filter, "m_colSitesOutOfService");
                ListBox sites = TestPbx.Field<ListBox>(filter, "listFilter");
                // The list draws each item itself: grey when its site is out of service.
                int iLyonDrawn = 0;
                TestPbx.OnUi(form, () => sites.DrawItem += delegate(object sender, DrawItemEventArgs e)
                {
                    if (e.Index >= 0 && (string)sites.Items[e.Index] == "Lyon")
                    {
                        iLyonDrawn++;
                    }
                });
                TestPbx.EditFile(model, doc => ((XmlElement)doc.SelectSingleNode("//site[@name='Lyon']")).SetAttribute("status", "OUT_OF_SERVICE"));
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => outOfService.Contains("Lyon") && iLyonDrawn > 0)));
                // The counter is reset so that the second wait needs a fresh drawing of Lyon after
                // its return to CONNECTED_READY, not the drawing from going out of service.
                iLyonDrawn = 0;
                TestPbx.EditFile(model, doc => ((XmlElement)doc.SelectSingleNode("//site[@name='Lyon']")).SetAttribute("status", "CONNECTED_READY"));
                Assert.True(TestPbx.WaitFor(() => TestPbx.OnUi(form, () => !outOfService.Contains("Lyon") && iLyonDrawn > 0)));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }

        /// <summary>UserData's state rules, on the supervised devices of the sample PBX.</summary>
        static UserData Data(Stubs.PbxModel model, SupervisionManager supervision, string number, string state, string forward)
        {
            // The stub device is found across all model sites, and its state and forward are set
            // directly instead of through the data file. The supervised device with the same
            // number is then wrapped in a new UserData, so the properties read afterwards come
            // from that device. Null is returned when no supervised site lists the number.
            Stubs.PbxDevice d = model.Sites.Find(s => s.FindDevice(number) != null).FindDevice(number);
            d.State = state;
            d.Forward = forward;
            foreach (Site site in supervision.PbxList)
            {
                foreach (Device device in site.Devices)
                {
                    if (device.Number == number)
                    {
                        UserData data = new UserData();
                        data.Device = device;
                        return data;
                    }
                }
            }
            return null;
        }

        [Fact]
        public void ForwardKindsFollowTheirPriority()
        {
            Stubs.PbxModel model = TestPbx.Load();
            SupervisionManager supervision = new AocDial.Session(model).Supervision;
            // Connect is asserted before any device is read, and Disconnect runs in finally even
            // when an assertion fails. Each Data call below reuses device 104 and overwrites its
            // previous state and forward.
            Assert.True(supervision.Connect());
            try
            {
                // Immediate beats do not disturb; the kind kept for the card is the strongest FWD_ flag.
                UserData data = Data(model, supervision, "104", "IN_SERVICE", "BUSY|DND");
                Assert.Equal(2, data.PhoneState);
                Assert.Equal(DeviceForwardStates.FWD_DND, data.ForwardState);
                // Voice mail beats on busy (the card shows the voice mail).
                data = Data(model, supervision, "104", "IN_SERVICE", "DEFLECT|VoiceMail");
                Assert.Equal(6, data.PhoneState);
                Assert.Equal(DeviceForwardStates.VoiceMail, data.ForwardState);
                Assert.Equal(10, data.DestinationState);
                // No answer beats voice mail.
                data = Data(model, supervision, "104", "IN_SERVICE", "NOANSWER|VoiceMail");
                Assert.Equal(7, data.PhoneState);
                Assert.Equal(DeviceForwardStates.FWD_NOANSWER, data.ForwardState);
                // A text forward beats everything and shows no kind.
                data = Data(model, supervision, "104", "IN_SERVICE", "EXTERNAL|BUSY");
                Assert.Equal(8, data.PhoneState);
                Assert.Equal(DeviceForwardStates.None, data.ForwardState);
            }
            finally
            {
                supervision.Disconnect();
            }
        }

        [Fact]
        public void PostedShowsNomadicAndKeepsAForwardDestination()
        {
            Stubs.PbxModel model = TestPbx.Load();
            SupervisionManager supervision = new AocDial.Session(model).Supervision;
            Assert.True(supervision.Connect());
            try
            {
                UserData data = Data(model, supervision, "202", "IN_SERVICE", "POSTED");
                // Device 202 shows POSTED setting NomadicActivated in every case here, while the
                // two state numbers follow the other flags. They are 4 and 10 with POSTED alone, 2
                // and 2 with POSTED|BUSY, and 1 and 1 when connected.
                Assert.Equal(4, data.PhoneState);
                Assert.True(data.NomadicActivated);
                Assert.Equal(10, data.DestinationState);
                data = Data(model, supervision, "202", "IN_SERVICE", "POSTED|BUSY");
                Assert.Equal(2, data.PhoneState);
                Assert.True(data.NomadicActivated);
                Assert.Equal(2, data.DestinationState);
                data = Data(model, supervision, "202", "CONNECTED|INTERNAL|INCOMING", "POSTED");
                Assert.Equal(1, data.PhoneState);
                Assert.Equal(1, data.DestinationState);
                Assert.True(data.NomadicActivated);
            }
            finally
            {
                supervision.Disconnect();
            }
        }

        [Fact]
        public void RemoteDevicesAreUnavailableWithoutSettingsUnlessImmediateAndNoAnswer()
        {
            Stubs.PbxModel model = TestPbx.Load();
            SupervisionManager supervision = new AocDial.Session(model).Supervision;
            Assert.True(supervision.Connect());
            try
            {
                // A REMOTE device with DND loses settings, call and nomadic capability and reads 3
                // for both states. BUSY|NOANSWER on the same device still yields FWD_NOANSWER with
                // PhoneState 2, but settings stay off.
                UserData data = Data(model, supervision, "104", "REMOTE", "DND");
                Assert.Equal(3, data.PhoneState);
                Assert.Equal(3, data.DestinationState);
                Assert.False(data.SettingsCapability);
                Assert.False(data.CallCapability);
                Assert.False(data.NomadicActivated);
                data = Data(model, supervision, "104", "REMOTE", "BUSY|NOANSWER");
                Assert.Equal(2, data.PhoneState);
                Assert.Equal(DeviceForwardStates.FWD_NOANSWER, data.ForwardState);
                Assert.False(data.SettingsCapability);
                // Ringing on a remote site offers no pickup.
                data = Data(model, supervision, "200", "OFF_HOOK|INTERNAL|INCOMING", "None");
                Assert.False(data.PickupCapability);
                Assert.True(data.CallCapability);
            }
            finally
            {
                supervision.Disconnect();
            }
        }
    }
}
