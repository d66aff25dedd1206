using System;
using System.IO;
using ComradeServer;
using Xunit;

// One test at a time: Mono's WinForms and the fonts it draws with are not safe on two threads at once, and the
// tests share the program's statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Comrade.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/ComradeServer) once for the tests of the "StandIn" collection, on the
    /// port the program's settings name, over a copy of its data folder that a test may change.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const int Port = 18080;

        public StandInFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "comrade-standin-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(DataDir, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Server = new StandInServer(DataDir, Port);
            Server.Start();
        }

        public StandInServer Server { get; private set; }

        public string DataDir { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(DataDir, true);
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
