using System.Collections;
using AocDial.Supervision;
using Xunit;

namespace vellaTra.Tests
{
    public class BlfFormTests
    {
        [Fact]
        public void AddedUsersAreFoundByNameAndNumber()
        {
            Stubs.PbxModel model = TestPbx.Load();
            BlfForm form = TestPbx.NewForm(model, 3);
            SupervisionManager supervision = form.Session.Supervision;
            Assert.True(supervision.Connect());
            foreach (Site site in supervision.PbxList)
            {
                foreach (Device device in site.Devices)
                {
                    form.AddUsers(device, site.GUID);
                }
            }
            Assert.Equal("100", form.FindUserFromNameEdn("Martin,Anna", "100").Edn);
            Assert.Equal("Bernard", form.FindUserFromNameEdn("Bernard", "101").LastName);
            Assert.Equal("Simon", form.FindUserFromNameEdn("Gabriel Simon", "200").LastName);
            Assert.Null(form.FindUserFromNameEdn("Gabriel Simon", "101"));
            supervision.Disconnect();
        }
    }
}
