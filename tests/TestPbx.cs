// Test helpers: each test gets its own copy of the sample PBX data file, and the settings
// (Mono's registry, Blf.config under ApplicationData) go to a temporary folder.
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
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Home, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
            Environment.SetEnvironmentVariable("VELLATRA_LOG", Path.Combine(Home, "vellaTra.log"));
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

        /// <summary>Waits until the condition holds, up to a few seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
