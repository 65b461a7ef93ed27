using System.Windows.Forms;
using Xunit;

namespace vellaTra.Tests
{
    /// <summary>The start: the host connects and shows the window with the PBX's users.</summary>
    public class StartTests
    {
        [Fact]
        public void OperatorSeesEverySiteAndTheSitesTab()
        {
            BlfForm form = TestPbx.Show(TestPbx.Load(), 3);
            try
            {
                Assert.True(TestPbx.WaitFor(() => TestPbx.Cards(form).Count == 9));
                Assert.Equal(3, TestPbx.OnUi(form, () => ((TabControl)form.Controls.Find("tabControl", true)[0]).TabPages.Count));
            }
            finally
            {
                TestPbx.Close(form);
            }
        }
    }
}
