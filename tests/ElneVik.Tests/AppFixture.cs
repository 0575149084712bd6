using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElneVik.Tests
{
    /// <summary>
    /// The app's classes in process: a fresh Personal folder (HOME), the platform stand-in's
    /// Forms.Init and a bare Application for the stored properties.
    /// </summary>
    public static class AppFixture
    {
        static readonly object Gate = new object();
        static bool started;

        public static void Start()
        {
            lock (Gate)
            {
                if (started)
                    return;
                string home = Path.Combine(Path.GetTempPath(), "elnevik-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);
                Xamarin.Forms.Forms.Init(null, null);
                new Xamarin.Forms.Application();
                started = true;
            }
        }
    }
}
