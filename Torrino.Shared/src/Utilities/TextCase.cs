/*
 * Converts strings between case styles. ConvertCase picks the conversion for a ChangeCase value
 * and returns an empty string for any value it doesn't handle. The word-based helpers split on
 * whitespace, so runs of spaces, tabs or newlines count as one break, and every helper returns
 * null for null.
 */
using System;
using System.Text;

namespace Torrino.Shared.Utilities
{
	public static class TextCase
	{
		/// <summary>
		/// Convert String Case
		/// </summary>
		/// <param name="stringToConvert"></param>
		/// <param name="caseToChange"></param>
		/// <returns></returns>
		public static string ConvertCase(string stringToConvert, ChangeCase caseToChange)
		{
			switch (caseToChange) {
				case ChangeCase.Ignore:
					return stringToConvert;
				case ChangeCase.CamelCase:
					return ToCamelCase(stringToConvert);
				case ChangeCase.LowerCase:
					return stringToConvert.ToLower();
				case ChangeCase.PascalCase:
					return ToPascalCase(stringToConvert);
				case ChangeCase.ProperCase:
					return ToProperCase(stringToConvert);
				case ChangeCase.UpperCase:
					return stringToConvert.ToUpper();
				case ChangeCase.NormalCase:
					return ToNormalCase(stringToConvert);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// First character of each word in upper case
		/// </summary>
		/// <param name="theString"></param>
		/// <returns></returns>
		public static string ToNormalCase(string theString)
		{
			if (theString == null) return null;
			if (theString.Length < 2) return theString.ToUpper();

			// An empty separator array splits on whitespace. Each word gets a capital first letter
			// and the rest in lowercase, joined by single spaces: "hELLO   wORLD" gives "Hello
			// World".
			var arr = theString.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

			var newVal = "";
			foreach (var val in arr) {
				newVal += val.Substring(0, 1).ToUpper() + val.Substring(1).ToLower() + " ";
			}
			return newVal.TrimEnd();
		}

		/// <summary>
		/// The first letter of every word is uppercase.
		/// </summary>
		/// <param name="theString"></param>
		/// <returns></returns>
		public static string ToPascalCase(string theString)
		{
			if (theString == null) return null;
			if (theString.Length < 2) return theString.ToUpper();

			var arr = theString.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

			var newVal = "";
			foreach (var val in arr) {
				// Only the first letter of each word changes, and the rest keeps its case: "my
				// fooBar" gives "MyFooBar".
				newVal += val.Substring(0, 1).ToUpper() + val.Substring(1);
			}
			return newVal;
		}

		/// <summary>
		/// First word is lowercase, first letter of each word after is uppercase.
		/// </summary>
		/// <param name="theString"></param>
		/// <returns></returns>
		public static string ToCamelCase(string theString)
		{
			// Unlike the other helpers, a single character comes back unchanged rather than
			// upper-cased.
			if (theString == null || theString.Length < 2) return theString;

			var arr = theString.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

			// The first word is lowercased whole, and later words only get their first letter
			// capitalised: "Hello big World" gives "helloBigWorld".
			var newVal = arr[0].ToLower();
			for (var i = 1; i < arr.Length; i++) {
				newVal += arr[i].Substring(0, 1).ToUpper() + arr[i].Substring(1);
			}
			return newVal;
		}

		/// <summary>
		/// Running through the string and inserting a space before any Upper case letter.
		/// </summary>
		/// <param name="theString"></param>
		/// <returns></returns>
		public static string ToProperCase(string theString)
		{
			if (theString == null) return null;
			if (theString.Length < 2) return theString.ToUpper();

			// Capitalises the first character and puts a space before every later uppercase one:
			// "helloWorldX" gives "Hello World X".
			var newVal = new StringBuilder(theString.Substring(0, 1).ToUpper());
			for (var i = 1; i < theString.Length; i++) {
				if (char.IsUpper(theString[i]))
					newVal.Append(" ");
				newVal.Append(theString[i]);
			}

			return newVal.ToString();
		}
	}
}
