using System;
using System.Xml.Serialization;
using System.Globalization;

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

        [XmlIgnore]
        public int NumericValue
        {
            get
            {
                int numericValue = 0;
                // Same rule as MemoryLayout.NumericCheckSum: "0x1A2B" is hex, anything else
                // decimal, and text that parses as neither gives 0.
                if (this.Value.StartsWith("0x") && Int32.TryParse(this.Value.Substring(2), NumberStyles.HexNumber, null, out numericValue)) { return numericValue; }
                if (Int32.TryParse(this.Value, out numericValue)) { return numericValue; }
                return 0;
            }
        }
    }
}
