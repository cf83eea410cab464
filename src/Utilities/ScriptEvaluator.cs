using System;
using System.Collections.Generic;

namespace ZalviVel.Utilities
{
	/// <summary>
	/// Evaluates a script, such as a calculated measure's formula, and returns its result as text.
	/// </summary>
	internal static class ScriptEvaluator
	{
		public static string EvaluateToString(string sLanguage, string sScript)
		{
			return EvaluateToString(sLanguage, sScript, new Dictionary<string, object>());
		}

		/// <summary>Evaluates the script with each value set as a variable of that name.</summary>
		public static string EvaluateToString(string sLanguage, string sScript, Dictionary<string, object> aValues)
		{
			// Only JavaScript runs, in any letter case. Any other language throws, and a null
			// language fails here too.
			if (!sLanguage.Equals("javascript", StringComparison.OrdinalIgnoreCase))
				throw new Exception(string.Format("{0} scripts are not supported.", sLanguage));
			// A fresh engine per call keeps the variables of one evaluation out of the next.
			Jint.Engine oEngine = new Jint.Engine();
			foreach (KeyValuePair<string, object> oKvp in aValues)
				oEngine.SetValue(oKvp.Key, oKvp.Value);
			return oEngine.Evaluate(sScript).ToString();
		}
	}
}
