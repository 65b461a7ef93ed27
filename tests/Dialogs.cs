// Test helpers for the dialogs that the code shows on its own (properties, operator password,
// synchronisation window): found in Application.OpenForms and answered on their UI thread.
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    static class Dialogs
    {
        /// <summary>Waits for a shown form of that type.</summary>
        public static T Wait<T>() where T : Form
        {
            T found = null;
            Assert.True(TestPbx.WaitFor(() => (found = Find<T>()) != null), typeof(T).Name + " was not shown");
            return found;
        }

        public static T Find<T>() where T : Form
        {
            try
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f is T && !f.IsDisposed && f.Visible)
                    {
                        return (T)f;
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                // the collection changed while it was read: try again later
            }
            return null;
        }

        /// <summary>A control of the form by its name (read it on the form's UI thread).</summary>
        public static T Control<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>Forgets the operator password that the code keeps for the whole session.</summary>
        public static void ForgetOperatorPassword()
        {
            typeof(OperatorPassword).GetField("m_szValidPassword", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }

        /// <summary>Types the password in the shown operator password dialog and clicks Ok; returns its message.</summary>
        public static string AnswerPassword(string password)
        {
            OperatorPassword dlg = Wait<OperatorPassword>();
            return TestPbx.OnUi(dlg, () =>
            {
                Label message = Control<Label>(dlg, "lblMsg");
                Control<TextBox>(dlg, "textOperatorPassword").Text = password;
                Control<Button>(dlg, "btnOk").PerformClick();
                return message.Text;
            });
        }
    }
}
