// Test helpers: each test gets its own copy of the sample PBX data file, and Blf.config (under
// ApplicationData) goes to a temporary folder. Mono reads HOME once, as the test run starts, so
// the current user's registry stays there; the tests clear the window's settings with
// ForgetSettings, and two test runs at once share them.
using System;
using System.IO;
using System.Threading;
using vellaTra;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vellaTra.Tests
{
    static class TestPbx
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "vellaTra.Tests." + Guid.NewGuid().ToString("N"));

        static TestPbx()
        {
            Directory.CreateDirectory(Home);
            // The machine's registry goes under MONO_REGISTRY_PATH (the current user's stays, see above).
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Home, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
            Environment.SetEnvironmentVariable("VELLATRA_LOG", Path.Combine(Home, "vellaTra.log"));
            // As the example host: no X input method (see example/Program.cs).
            Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
        }

        /// <summary>A fresh copy of the sample data file, that a test may edit.</summary>
        public static string CopyDataFile()
        {
            string path = Path.Combine(Home, Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pbx.xml"), path);
            return path;
        }

        /// <summary>The model of a fresh copy of the sample data file.</summary>
        public static Stubs.PbxModel Load()
        {
            return Stubs.PbxModel.Load(CopyDataFile());
        }

        /// <summary>A window given its session and central services, as the host gives them.</summary>
        public static BlfForm NewForm(Stubs.PbxModel model, int profile)
        {
            BlfForm form = new BlfForm();
            form.Session = new AocDial.Session(model);
            form.CentralServices = new AocCS.CaocCentralServices(model);
            form.Profile = profile;
            return form;
        }

        /// <summary>
        /// As the example host does: on a host thread with its message loop, connects a new window
        /// and, on Connected(true), shows it; returns once the window is visible.
        /// </summary>
        public static BlfForm Show(Stubs.PbxModel model, int profile, Action<BlfForm> beforeConnect = null)
        {
            // A window left undisposed by an earlier test would, when finalized, clear the log
            // that every window shares (BlfForm.m_GLog) under this one.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            BlfForm form = null;
            bool bConnected = false;
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(delegate()
            {
                System.Windows.Forms.Control host = new System.Windows.Forms.Control();
                host.CreateControl();
                IntPtr handle = host.Handle;
                form = NewForm(model, profile);
                form.Connected += delegate(bool bSuccess)
                {
                    bConnected = bSuccess;
                    host.BeginInvoke(new Action(delegate { form.DisplayBlf(true); }));
                };
                if (beforeConnect != null)
                {
                    beforeConnect(form);
                }
                form.Connect();
                created.Set();
                // The host's message loop, until the window is gone (the window may run its own
                // loop nested in it, so an ExitThread could end only that one).
                while (!form.IsDisposed)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(10);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            created.WaitOne();
            Assert.True(WaitFor(() => bConnected), "Connected(true) was not raised");
            Assert.True(WaitFor(() => form.IsHandleCreated && OnUi(form, () => form.Visible)), "the window was not shown");
            // Visible turns true while the window still loads; the window's own flag says when the
            // show is done (DisplayBlf does nothing before).
            System.Reflection.FieldInfo shown = typeof(BlfForm).GetField("m_bBlfVisible", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(WaitFor(() => (bool)shown.GetValue(form)), "the window did not finish showing");
            // Then it applies its filter once more, from a timer 500 ms later; tests start after that.
            System.Windows.Forms.Timer startup = (System.Windows.Forms.Timer)typeof(BlfForm).GetField("StartUptimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            WaitFor(() => startup.Enabled);
            WaitFor(() => !startup.Enabled);
            // While it loads the window recreates its handle, and in between Invoke runs on the
            // caller: tests start once the handle belongs to the UI thread again.
            Assert.True(WaitFor(() => Field<bool>(form, "bIsLoaded") && form.InvokeRequired), "the window did not load");
            return form;
        }

        /// <summary>Runs f on the control's UI thread, as the window's own events do.</summary>
        /// <remarks>The window recreates its handle while it loads, so this waits for one first.</remarks>
        public static T OnUi<T>(System.Windows.Forms.Control control, Func<T> f)
        {
            for (int i = 0; ; i++)
            {
                WaitFor(() => control.IsHandleCreated || control.IsDisposed);
                try
                {
                    return (T)control.Invoke(f);
                }
                catch (InvalidOperationException) when (i < 20 && !control.IsDisposed)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public static void OnUi(System.Windows.Forms.Control control, Action f)
        {
            OnUi(control, () => { f(); return 0; });
        }

        /// <summary>Closes the window for good (the host allows it) and waits for its UI thread to end.</summary>
        public static void Close(BlfForm form)
        {
            form.BlfClosing += delegate(ref bool bAllowed) { bAllowed = true; };
            if (!form.IsDisposed)
            {
                OnUi(form, () => form.Close());
            }
            WaitFor(() => form.IsDisposed);
        }

        /// <summary>The cards that the window shows (on its UI thread).</summary>
        public static System.Collections.Generic.List<UserControl> Cards(BlfForm form)
        {
            return OnUi(form, delegate
            {
                System.Collections.Generic.List<UserControl> cards = new System.Collections.Generic.List<UserControl>();
                AddCards(form, cards);
                return cards;
            });
        }

        static void AddCards(System.Windows.Forms.Control parent, System.Collections.Generic.List<UserControl> cards)
        {
            foreach (System.Windows.Forms.Control c in parent.Controls)
            {
                if (c is UserControl)
                {
                    if (c.Visible)
                    {
                        cards.Add((UserControl)c);
                    }
                }
                else
                {
                    AddCards(c, cards);
                }
            }
        }

        /// <summary>Writes Blf.config where the window reads it, with the given nodes under its root.</summary>
        public static void WriteConfig(string nodes)
        {
            File.WriteAllText(General.GetConfigFileName(), "<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuration>" + nodes + "</Configuration>");
        }

        /// <summary>
        /// Forgets what the windows kept (the registry settings and Blf.config), so that the next
        /// start is a first one; for tests that leave a start tab, filter or teams behind.
        /// </summary>
        public static void ForgetSettings()
        {
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Lormevan\4902\AOCPhone\Settings", false);
            File.Delete(General.GetConfigFileName());
        }

        /// <summary>Edits the data file of the model (the live supervision follows it).</summary>
        public static void EditFile(Stubs.PbxModel model, Action<System.Xml.XmlDocument> edit)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(model.Path);
            edit(doc);
            doc.Save(model.Path);
        }

        /// <summary>Sets (or, with null, removes) an attribute of a device in the data file.</summary>
        public static void SetDevice(Stubs.PbxModel model, string number, string attribute, string value)
        {
            EditFile(model, doc =>
            {
                System.Xml.XmlElement device = (System.Xml.XmlElement)doc.SelectSingleNode("//device[@number='" + number + "']");
                if (value == null)
                {
                    device.RemoveAttribute(attribute);
                }
                else
                {
                    device.SetAttribute(attribute, value);
                }
            });
        }

        /// <summary>The shown card of that number, or null.</summary>
        public static UserControl Card(BlfForm form, string edn)
        {
            return Cards(form).Find(c => c.Edn == edn);
        }

        /// <summary>A private field of a control (its parts: menu items, pictures, tooltip).</summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                System.Reflection.FieldInfo field = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return (T)field.GetValue(o);
                }
            }
        }

        /// <summary>Waits until the condition holds, up to ten seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
