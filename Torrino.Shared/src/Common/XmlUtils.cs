namespace Torrino.Shared.Common
{
    public static class XmlUtils
    {
        /// <summary>
        /// Removes the characters that would break an XML message: &amp; &lt; &gt; " and '.
        /// </summary>
        public static string StringRemoveXml(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            foreach (var c in new[] { "&", "<", ">", "\"", "'" })
            {
                value = value.Replace(c, "");
            }
            return value;
        }
    }
}
