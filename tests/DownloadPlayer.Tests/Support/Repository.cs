using System;
using System.IO;

namespace DownloadPlayer.Tests.Support
{
    /// <summary>
    /// Where the build put the player, its companions and the stand-in server.
    /// </summary>
    public static class Repository
    {
        public static readonly string Root = FindRoot();

        /// <summary>
        /// bin/&lt;configuration&gt;/, named after the folder the tests were built into.
        /// </summary>
        public static string Output => Path.Combine(Root, "bin", new DirectoryInfo(Tests).Parent.Name);

        private static string Tests => Path.GetDirectoryName(typeof(Repository).Assembly.Location);

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(Tests);
            while (!File.Exists(Path.Combine(folder.FullName, "DownloadPlayer.sln"))) folder = folder.Parent;
            return folder.FullName;
        }
    }
}
