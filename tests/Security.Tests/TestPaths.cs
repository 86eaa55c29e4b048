using System;
using System.IO;

namespace Security.Tests
{
    static class TestPaths
    {
        public static readonly string Root = FindRoot();

#if DEBUG
        public const string Configuration = "Debug";
#else
        public const string Configuration = "Release";
#endif

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Security.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
