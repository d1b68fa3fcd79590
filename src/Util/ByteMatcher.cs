/*
 * Tests whether a single byte meets a condition.
 */
namespace DwarfManager.Util
{
	public interface ByteMatcher
	{
		bool Matches(byte b);
	}
}
