/*
 * Pattern element that accepts only the byte given at construction and prints it as two uppercase
 * hex digits.
 */
namespace DwarfManager.Util
{
	/// <summary>
	/// Accepts one given byte.
	/// </summary>
	public class ExactByteMatcher : ByteMatcher
	{
		private byte value;

		public ExactByteMatcher(byte value)
		{
			this.value = value;
		}

		public bool Matches(byte b)
		{
			return b == this.value;
		}

		public override string ToString()
		{
			return this.value.ToString("X2");
		}
	}
}
