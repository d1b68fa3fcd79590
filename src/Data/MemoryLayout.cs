using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

namespace DwarfManager.Data
{
    /// <summary>
    /// Named set of addresses, offsets and values. Keys missing here are looked up in Base, so a
    /// layout only needs to list what differs from its base.
    /// </summary>
    public class MemoryLayout
    {
        private string name;
        private string baseName;
        private string checkSum;
        
        private MemoryLayoutValue[] addresses;
        private MemoryLayoutValue[] offsets;
        private MemoryLayoutValue[] values;

        private MemoryLayout baseLayout;
        
        private IDictionary<string, int> map;
               
        public MemoryLayout() { }
        
        /// <summary>
        /// Only addresses get addressCorrection; offsets and values are relative or plain numbers.
        /// All three lists share one map, so a name repeated across lists keeps the entry written
        /// last (values over offsets over addresses).
        /// </summary>
        public void Initialize(int addressCorrection)
        {
            this.map = new Dictionary<string, int>();

            if (this.addresses != null)
            {
                foreach (var address in this.addresses)
                {
                    // Example: an address of 0x00500000 with a correction of 0x00100000 is stored
                    // as 0x00600000.
                    this.map[address.Name] = address.NumericValue + addressCorrection;
                }
            }

            if (this.offsets != null)
            {
                foreach (var offset in this.offsets)
                {
                    this.map[offset.Name] = offset.NumericValue;
                }
            }

            if (this.values != null)
            {
                foreach (var value in this.values)
                {
                    this.map[value.Name] = value.NumericValue;
                }
            }

            if (this.Base != null)
            {
                // The base gets the same correction because its addresses refer to the same loaded
                // module.
                this.Base.Initialize(addressCorrection);
            }
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        
        [XmlAttribute("Base")]
        public string BaseName
        {
            get { return this.baseName; }
            set { this.baseName = value; }
        }

        [XmlAttribute]
        public string CheckSum
        {
            get { return this.checkSum; }
            set { this.checkSum = value; }
        }

        [XmlIgnore]
        public int NumericCheckSum
        {
            get { return ParseNumber(this.checkSum); }
        }

        /// <summary>
        /// The rule for CheckSum and for MemoryLayoutValue.Value.
        /// </summary>
        internal static int ParseNumber(string text)
        {
            int numericValue = 0;
            // "0x1A2B" is read as hex; anything else is read as decimal; text that parses as
            // neither gives 0. Null text throws here.
            if (text.StartsWith("0x") && Int32.TryParse(text.Substring(2), NumberStyles.HexNumber, null, out numericValue)) { return numericValue; }
            if (Int32.TryParse(text, out numericValue)) { return numericValue; }
            return 0;
        }

        [XmlElement("Offset", typeof(MemoryLayoutValue))]
        public MemoryLayoutValue[] Offsets
        {
            get { return this.offsets; }
            set { this.offsets = value; }
        }

        [XmlElement("Address", typeof(MemoryLayoutValue))]
        public MemoryLayoutValue[] Addresses
        {
            get { return this.addresses; }
            set { this.addresses = value; }
        }

        [XmlElement("Value", typeof(MemoryLayoutValue))]
        public MemoryLayoutValue[] Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

        [XmlIgnore]
        public MemoryLayout Base
        {
            get { return this.baseLayout; }
            set { this.baseLayout = value; }
        }

        //
        // Returns a corrected address, offset or value by its name.
        //
        [XmlIgnore]
        public int this[string key]
        {
            get
            {
                // Initialize must run first. The lookup tries this map, then walks the Base chain,
                // and throws only if no layout in the chain has the key.
                if (this.map == null) { throw new Exception("MemoryLayout not initialized"); }
                int result = 0;
                if (this.map.TryGetValue(key, out result)) { return result; }                
                if (this.Base != null) { return this.Base[key]; }
                throw new Exception(String.Format("Key {0} not available in MemoryLayout {1}", key, this.name));
            }
        }
        
    }
}
