using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    public static class HostName
    {
        /// <summary>The checkout's root folder, the one with Program.sln.</summary>
        public static string Root()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            return root;
        }

        /// <summary>Puts HOST on this machine at IP, TLS in front of 127.0.0.1:PORT (stubs/tls.sh).</summary>
        public static void Serve(string host, string ip, int port)
        {
            Process.Start(new ProcessStartInfo("bash", string.Join(" ", Path.Combine(Root(), "stubs/tls.sh"), host, ip, port)) { UseShellExecute = false }).WaitForExit();
        }
    }
}
