namespace DwarfManager.Table
{
	using System.Drawing;
	
	// Describes how to translate content for viewing in a Table

	public interface ITableLabelProvider
	{
		string GetText(object element);
		/// <summary>
		/// Called once per column for every row on each TableViewer update.
		/// </summary>
		string GetText(object element, TableColumn column);
		int GetCircleSize(object element, TableColumn column);
		Brush GetBrush(object element, TableColumn column);
	}
}
