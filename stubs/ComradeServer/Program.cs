// Stand-in for the gaming network's servers: starts StandInServer on this machine (see README, "Stand-ins").
using System;
using System.IO;
using System.Threading;

namespace ComradeServer
{
    public static class Program
    {
        /// <summary>ComradeServer.exe [http port] [data folder]</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (StandInServer server = new StandInServer(data, port))
            {
                server.Start();
                Console.WriteLine("ComradeServer listening on " + server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
