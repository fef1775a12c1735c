/*
 * Gives every test class a temporary directory, unique per instance, that is made the process's
 * current directory, plus helpers for reading shared files and picking a port. Dispose restores
 * the earlier directory and removes the folder. Parallel runs are disabled because the current
 * directory is shared by the whole process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixroro.Tests
{
    /// <summary>
    /// Each test runs in its own temporary current directory, where the code's c:\ paths become
    /// file names.
    /// </summary>
    public abstract class WorkFolder : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory in
        /// use before the switch.
        /// </summary>
        private readonly string _previous = Environment.CurrentDirectory;
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ixroro-" + Guid.NewGuid().ToString("N"));

        protected WorkFolder()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        protected static string[] ReadLines(string file)
        {
            // Sharing ReadWrite and Delete lets a file be read while another process still holds
            // it open. The text is split on '\n' only, with empty lines dropped.
            using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A local port nothing listens on.
        /// </summary>
        protected static int FreePort()
        {
            // Port 0 lets the system choose a free port, and the port is read before the listener
            // is closed.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            // A failed delete is ignored so that cleanup never fails a test.
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
