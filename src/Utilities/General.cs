/*
 * Static helpers that check GUID text, turn boxed values into strings and collect measure names
 * from formula text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZalviVel.Utilities
{
	internal static class General
	{
		static Regex oRegexIsGuid = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$", RegexOptions.Compiled);

		public static bool IsGuid(string candidate, out Guid output)
		{
			bool isValid = false;
			output = Guid.Empty;

			if (candidate != null)
			{
				// The regex limits input to the hyphenated 8-4-4-4-12 hex form with optional
				// braces, and Guid.TryParse then confirms it. On any failure, output stays
				// Guid.Empty.
				if (oRegexIsGuid.IsMatch(candidate))
				{
					isValid = Guid.TryParse(candidate, out output);
				}
			}

			return isValid;
		}

		public static string UnBoxValueToString(object oValue)
		{
			if (oValue == null)
				return "";

			// Dispatches on the lowercased runtime type name, so a boxed Int32 arrives as "int32".
			// Numeric cases use the current culture's ToString, byte and char arrays give an empty
			// string, and unlisted types throw.
			switch (oValue.GetType().Name.ToLower())
			{
				case "boolean":
					return ((bool)oValue).ToString();
				case "byte[]":
					return "";
				case "byte":
					return ((byte)oValue).ToString();
				case "char[]":
					return "";
				case "char":
					return ((char)oValue).ToString();
				case "datetime":
					return ((DateTime)oValue).ToString("yyyy-MM-ddTHH:mm:sszzzzzz");
				case "decimal":
					return ((decimal)oValue).ToString();
				case "double":
					return ((double)oValue).ToString();
				case "guid":
					return ((Guid)oValue).ToString();
				case "int16":
					return ((Int16)oValue).ToString();
				case "int":
				case "int32":
					return ((Int32)oValue).ToString();
				case "int64":
					return ((Int64)oValue).ToString();
				case "sbyte":
					return ((sbyte)oValue).ToString();
				case "single":
					return ((float)oValue).ToString();
				case "string":
					return (string)oValue;
				case "timespan":
					return ((TimeSpan)oValue).ToString();
				case "uint16":
					return ((UInt16)oValue).ToString();
				case "uint32":
					return ((UInt32)oValue).ToString();
				case "uint64":
					return ((UInt64)oValue).ToString();
				default:
					throw new Exception(string.Format("Data type {0} conversion to string is not currently supported.", oValue.GetType().Name));
			}
		}

		public static string[] GetMeasureTokens (string sFormula)
		{
			//@Measure.[Print Costs]~ * .75

			var KeyAndCount = new Dictionary<string, bool>();
			string s = sFormula;
			
			// Example: "@Measure.[Print Costs]~ * .75" yields the token "[Print Costs]", taken
			// between the prefix and the next "~", and stores it as "Print Costs".
			while (s.Contains("@Measure."))
			{
				int start =	s.IndexOf("@Measure.") + 9;
				int length = s.IndexOf("~", start) - start;
				// A missing closing "~" makes IndexOf return -1 and the length negative, and an
				// empty token gives a length of zero; both throw.
				if (length < 1 || (length + start) > s.Length)
					throw new Exception(s + " contains invalid tokens.");
				string s1 = s.Substring(start, length);
				string s2 = s1.Replace("[", "").Replace("]", "");
				if (!KeyAndCount.ContainsKey(s2))
				{
					KeyAndCount.Add(s2, true);
				}
				// Removing every occurrence of the exact token text makes each pass shorten the
				// formula and stops repeats from being read again. The dictionary also merges
				// tokens that differ only in brackets.
				s = s.Replace(string.Format("@Measure.{0}~", s1), "");
			}

			int i = 0;
			string[] sKeys = new string[KeyAndCount.Count];
			foreach (KeyValuePair<string, bool> item in KeyAndCount)
			{
				sKeys[i] = item.Key;
				i++;
			}

			return sKeys;
		}
	}
}
