using System.Xml.Serialization;

namespace DwarfManager
{
	/// <summary>
	/// A skill as the configuration lists it. The configuration hands out one shared instance per
	/// Id, so skills compare by reference.
	/// </summary>
	public class SkillDescription
	{
		[XmlAttribute]
		public int Id { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}
}
