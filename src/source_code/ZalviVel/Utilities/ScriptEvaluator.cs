using System;

namespace ZalviVel.Utilities
{
	/// <summary>
	/// Evaluates a script, such as a calculated measure's formula, and returns its result as text.
	/// </summary>
	internal static class ScriptEvaluator
	{
		public static string EvaluateToString(string sLanguage, string sScript)
		{
			if (!sLanguage.Equals("javascript", StringComparison.OrdinalIgnoreCase))
				throw new Exception(string.Format("{0} scripts are not supported.", sLanguage));
			return new Jint.Engine().Evaluate(sScript).ToString();
		}
	}
}
