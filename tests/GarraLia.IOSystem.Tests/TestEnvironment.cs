using System;
using System.IO;

namespace GarraLia.IOSystem.Tests
{
    /// <summary>
    /// Points Mono's machine registry and the instance name at test-only places. Both are read
    /// once per process, so every test class calls Init before anything touches the registry.
    /// </summary>
    internal static class TestEnvironment
    {
        private static readonly object Sync = new object();
        private static bool _done;

        public static void Init()
        {
            lock (Sync)
            {
                if (_done) return;
                var registry = Path.Combine(Path.GetTempPath(), "GarraLia.IOSystem.Tests.registry");
                Directory.CreateDirectory(registry);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
                Environment.SetEnvironmentVariable("GarroTiaTestInstance", "IOSystemTests");
                _done = true;
            }
        }
    }
}
