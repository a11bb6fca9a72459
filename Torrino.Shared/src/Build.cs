using System;

namespace Torrino.Shared
{
    /// <summary>
    /// Copyright and version constants for all Torrino DL Channel Applications and Services
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// Torrino Application Version
        /// </summary>
        public static string Version = "611";

        /// <summary>
        /// Torrino Copyright Notice
        /// </summary>
        public static string Copyright = "DLP (c) Torrino Ltd 1998-2025 all rights reserved.";
    }
}
