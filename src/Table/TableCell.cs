namespace DwarfManager.Table
{
	using System.Drawing;

	/// <summary>
	/// A cell of a TableItem: its text, the size of its skill mark and its fill.
	/// </summary>
	public class TableCell
	{
		public string Text { get; set; }
		public int CircleSize { get; set; }
		public Brush Brush { get; set; }
	}
}
