using System.Xml.Serialization;

namespace DwarfManager.Data
{
    /// <summary>
    /// One named address, offset or value of a MemoryLayout.
    /// </summary>
    public class MemoryLayoutValue
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// "0x1A2B" is hex, anything else decimal, as for MemoryLayout.CheckSum.
        /// </summary>
        [XmlIgnore]
        public int NumericValue
        {
            get { return MemoryLayout.ParseNumber(this.Value); }
        }
    }
}
