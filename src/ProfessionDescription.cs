using System.Xml.Serialization;

namespace DwarfManager
{
	/// <summary>
	/// A standard profession as the configuration lists it. The configuration hands out one
	/// shared instance per Id, which Profession.Equals compares by reference.
	/// </summary>
	public class ProfessionDescription
	{
		[XmlAttribute]
		public int Id { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}
}
