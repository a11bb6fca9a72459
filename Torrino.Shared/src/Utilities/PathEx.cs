/*
 * Helpers for building folder path strings and cleaning file names.
 */
using System;
using System.IO;

namespace Torrino.Shared.Utilities
{
	public static class PathEx
	{
		/// <summary>
		/// Appends delimiter after every part, the last one included: ("/", "a", "b") gives "a/b/",
		/// and no parts give an empty string.
		/// </summary>
		public static string CombinePaths(string delimiter, params string[] paths)
		{
			var folder = "";
			foreach (var item in paths) {
				folder += item + delimiter;
			}
			return folder;
		}

		/// <summary>
		/// Remove invalid chars for filing
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string RemoveInvalidChars(string filename)
		{
			// Splitting on the platform's invalid file-name characters and joining with nothing
			// drops them, so "a/b" becomes "ab".
			var badChars = Path.GetInvalidFileNameChars();
			return string.Join("", filename.Split(badChars));
		}
	}
}
