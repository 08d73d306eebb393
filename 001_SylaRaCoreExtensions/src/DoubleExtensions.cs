namespace SylaRa.Core.Extensions
{
	/// <summary>
	/// Helper class to extend the <see cref="double"/> type.
	/// </summary>
	public static class DoubleExtensions
	{
		/// <summary>
		/// Converts a <see cref="double"/> value to a int or <see cref="int.MaxValue"/>.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <returns>A int value or <see cref="int.MaxValue"/> on <see cref="System.OverflowException"/>.</returns>
		public static int ToInt(this double value)
		{
			// Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4; negative
			// overflow and NaN also land on int.MaxValue.
			try
			{
				return System.Convert.ToInt32(value);
			}
			catch (System.OverflowException)
			{
				return int.MaxValue;
			}
		}
	}
}
