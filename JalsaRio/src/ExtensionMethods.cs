namespace JalsaRio.ExtensionMethods
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// Fills every element, cycling through the values: {1, 2} over five elements gives
		/// 1, 2, 1, 2, 1.
		/// </summary>
		public static void Fill<T>(this T[] array, params T[] values)
		{
			for(int i = 0; i < array.Length; i++)
			{
				array[i] = values[i % values.Length];
			}
		}
	}
}
