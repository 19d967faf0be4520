using System;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Tests
{
    // A context on the local backend address, with its files under a fresh temporary folder.
    internal static class TestContext
    {
        public static string NewRoot()
        {
            var root = Path.Combine(Path.GetTempPath(), "prilalio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        public static Task<Context> Create(string root = null)
        {
            return Context.Create(Platform.Linux, "ns", new Config { Environment = BackendEnvironment.Local, DiskIORoot = root ?? NewRoot() });
        }
    }
}
