/*
 * Holds two values of independent types together.
 */
namespace DwarfManager.Table
{
	public struct Pair<T1, T2>
	{
		public T1 Value1;
		public T2 Value2;
		public Pair(T1 v1, T2 v2)
		{
			this.Value1 = v1;
			this.Value2 = v2;
		}
	}
}
