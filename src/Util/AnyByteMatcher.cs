namespace DwarfManager.Util
{
	/// <summary>
	/// Accepts any byte; written as XX in a pattern.
	/// </summary>
	public class AnyByteMatcher : ByteMatcher
	{
		public bool Matches(byte b)
		{
			return true;
		}

		public override string ToString()
		{
			return "XX";
		}
	}
}
