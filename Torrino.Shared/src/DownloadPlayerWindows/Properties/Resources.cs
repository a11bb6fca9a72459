/*
 * Exposes embedded Windows resources through one lazily built ResourceManager.
 */
using System.Drawing;
using System.Resources;

namespace DownloadPlayerWindows.Properties
{
    /// <summary>
    /// The resources of Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// Built on first access and reused after that. The base name must equal the embedded
        /// resource's full name, or lookups fail.
        /// </summary>
        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("DownloadPlayerWindows.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// GetObject returns null for a missing name, and the cast then gives a null Icon.
        /// </summary>
        internal static Icon icon_light => (Icon)ResourceManager.GetObject("icon_light");
    }
}
