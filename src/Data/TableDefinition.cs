namespace DwarfManager.Data
{
	using System;
	using System.Drawing;
	using System.Xml.Serialization;

	/// <summary>
	/// Absent LaborId or SkillId attributes keep -1; an absent Width stays 0.
	/// </summary>
	public class ColumnDefinition {
		[XmlAttribute]
		public int LaborId = -1;

		[XmlAttribute]
		public int SkillId = -1;

		[XmlAttribute]
		public int Width;

		[XmlAttribute]
		public string BackgroundColor;
	}
	
	public class TableDefinition
	{
		/// <summary>
		/// Table or dialog name
		/// </summary>
		[XmlAttribute]
		public string Name;

		/// <summary>
		/// Grid main color
		/// </summary>
		[XmlElement]
		public string GridColor;

		/// <summary>
		/// Default text color
		/// </summary>
		[XmlElement]
		public string ForegroundColor;

		/// <summary>
		/// Default data cell background
		/// </summary>
		[XmlElement]
		public string BackgroundColor;

		[XmlElement]
		public string ProfessionLaborEnabledColor;

		/// <summary>
		/// Professional labor cell in the partly enabled state color
		/// </summary>
		[XmlElement]
		public string ProfessionLaborMixedColor;

		/// <summary>
		/// Per dwarf labor cell color when enabled
		/// </summary>
		[XmlElement]
		public string DwarfLaborEnabledColor;

		/// <summary>
		/// Per dwarf skill cell color when profession is enabled
		/// </summary>
		[XmlElement]
		public string DwarfSkillIndicatorColor;

		/// <summary>
		/// For each column
		/// </summary>
		[XmlElement("Column", typeof(ColumnDefinition))]
		public ColumnDefinition[] Columns;
	}

	public class TableLayout {
		[XmlElement("Table", typeof(TableDefinition))]
		public TableDefinition[] Tables;

		// some design time code to make sure we can look up some colors.

		public static Color GetColor(string colorName) {
			// Falls back to White for null, empty, unknown or malformed input, since exceptions
			// are swallowed. "#336699" is forced opaque as 0xFF336699. Fewer than six hex digits
			// throws, giving White, and extra digits are ignored. Known color names are
			// case-sensitive, for example "Red".
			Color color = Color.White;
			if (!String.IsNullOrEmpty(colorName)) {

				try {
					if (colorName.StartsWith("#")) {
						color = Color.FromArgb(Int32.Parse(
						 "FF" + colorName.Substring(1, 6), System.Globalization.NumberStyles.HexNumber));
					}
					else {
						KnownColor knownColor = (KnownColor)Enum.Parse(typeof(KnownColor), colorName);
						color = Color.FromKnownColor(knownColor);
					}

				} catch (Exception) {
					// do nothing
				}
			}
			return color;
		}

		public static Brush GetBrush(string colorName) {
			// Returns a new brush on every call, which the caller must dispose.
			return new SolidBrush(GetColor(colorName));
		}
	}
}
