namespace DwarfManager.Table
{
	using System.Collections.Generic;
	
	// Describes how to interpret the content for viewing in a Table
	
	public interface ITableContentProvider
	{
		IEnumerable<object> GetElements();
		/// <summary>
		/// Return null for a leaf; TableViewer then sets the item's Children to null.
		/// </summary>
		IEnumerable<object> GetChildren(object o);
	}
}
