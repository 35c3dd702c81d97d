using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    public static class HostName
    {
        /// <summary>Puts HOST on this machine at IP, TLS in front of 127.0.0.1:PORT (stubs/tls.sh).</summary>
        public static void Serve(string host, string ip, int port)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            Process.Start(new ProcessStartInfo("bash", string.Join(" ", Path.Combine(root, "stubs/tls.sh"), host, ip, port)) { UseShellExecute = false }).WaitForExit();
        }
    }
}
