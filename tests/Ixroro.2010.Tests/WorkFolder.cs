using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixroro2010.Tests
{
    /// <summary>
    /// Each test runs in its own temporary current directory, where the code's c:\ paths become
    /// file names.
    /// </summary>
    public abstract class WorkFolder : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ixroro-" + Guid.NewGuid().ToString("N"));

        protected WorkFolder()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
