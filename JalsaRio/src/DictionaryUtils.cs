using System.Collections.Generic;

namespace JalsaRio
{
	public static class DictionaryUtils
	{
		/// <summary>
		/// The value stored under key, or null when the key is absent.
		/// </summary>
		public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : class
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : null;
		}
	}
}
