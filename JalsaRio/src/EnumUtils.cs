using System;

namespace JalsaRio
{
	public static class EnumUtils
	{
		/// <summary>
		/// Typed Enum.Parse, e.g. Parse&lt;DayOfWeek&gt;("monday", true) gives DayOfWeek.Monday.
		/// </summary>
		public static T Parse<T>(string value, bool ignoreCase) where T : struct
		{
			return (T)Enum.Parse(typeof(T), value, ignoreCase);
		}
	}
}
