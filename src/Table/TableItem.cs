namespace DwarfManager.Table
{
	using System.Collections.Generic;

	/// <summary>
	/// A row of a LaborTable: one cell per column, the row's children (null for a leaf) and the
	/// content it shows in Tag.
	/// </summary>
	public class TableItem
	{
		private IList<TableCell> cells = new List<TableCell>();

		public IList<TableCell> Cells { get { return this.cells; } }
		public IList<TableItem> Children { get; set; }
		public bool IsExpanded { get; set; }
		public object Tag { get; set; }
	}
}
