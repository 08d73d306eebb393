namespace SylaRa.Core.Extensions
{
    /// <summary>
    /// Helper class to extend the <see cref="int"/> type.
    /// </summary>
    public static class IntExtensions
    {
        /// <summary>
        /// Gets Boolean value about specified bit position is set.
        /// </summary>
        /// <param name="value">typeof(this) <see cref="int"/> .</param>
        /// <param name="position">The number of bit to read.</param>
        /// <returns><see cref="bool"/> value about specified bit position is set.</returns>
        public static bool GetBit(this int value, int position)
        {
            // C# masks the shift count to five bits, so position 32 acts as 0 and 33 as 1;
            // position 31 addresses the sign bit.
            return ((value & (1 << position)) != 0);
        }

        /// <summary>
        /// Sets specified bit.
        /// </summary>
        /// <param name="value">typeof(this) <see cref="int"/> .</param>
        /// <param name="position">The number of bit to read.</param>
        /// <returns>New int value with set bit except sourse value.</returns>
        public static int SetBit(this int value, int position)
        {
            // For example 5.SetBit(1) gives 7; setting an already set bit leaves the value
            // unchanged.
            return value | (1 << position);
        }

        /// <summary>
        /// Sets specified bit to 0.
        /// </summary>
        /// <param name="value">typeof(this) <see cref="int"/> .</param>
        /// <param name="position">The number of bit to set 0.</param>
        /// <returns>New int value with bit 0 except sourse value.</returns>
        public static int RemoveBit(this int value, int position)
        {
            // For example 7.RemoveBit(0) gives 6; the mask ~(1 << position) keeps every other bit.
            return value & ~(1 << position);
        }

        /// <summary>
        /// Inverts specified bit.
        /// </summary>
        /// <param name="value">typeof(this) <see cref="int"/> .</param>
        /// <param name="position">The number of bit to invert.</param>
        /// <returns>New int value with inverted bit except sourse value.</returns>
        public static int InvertBit(this int value, int position)
        {
            // For example 5.InvertBit(0) gives 4 and 4.InvertBit(0) gives 5.
            return value ^ (1 << position);
        }
    }
}
