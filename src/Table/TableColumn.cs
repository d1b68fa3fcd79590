namespace DwarfManager.Table
{
	using System.Drawing;

	/// <summary>
	/// A column of a LaborTable. Index is set by the table; Tag holds what the column shows, such
	/// as a labor or a skill.
	/// </summary>
	public class TableColumn
	{
		public TableColumn(string text, int width)
		{
			this.Text = text;
			this.Width = width;
		}

		public string Text { get; set; }
		public int Width { get; set; }
		public int Index { get; set; }
		public object Tag { get; set; }
		public Brush Background { get; set; }
		public bool DrawTilted { get; set; }
	}
}
