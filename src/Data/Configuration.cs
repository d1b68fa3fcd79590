using System;
using System.IO;
using System.Xml.Serialization;

namespace DwarfManager.Data
{
    /// <summary>
    /// The game's labors, skills, professions, memory layouts and the table layout. Loaded on
    /// first access of Instance from Configuration.xml in the working directory, like
    /// MemoryLocatorConfiguration.
    /// </summary>
    public class Configuration
    {
        protected static Configuration instance;

        [XmlElement("MemoryLayout")]
        public MemoryLayout[] MemoryLayouts { get; set; }

        [XmlArrayItem("Labor")]
        public LaborDescription[] Labors { get; set; }

        [XmlArrayItem("Skill")]
        public SkillDescription[] Skills { get; set; }

        [XmlArrayItem("Profession")]
        public ProfessionDescription[] Professions { get; set; }

        public TableLayout TableLayout { get; set; }

        /// <summary>
        /// Room for every labor Id and for the 102 labor bytes a dwarf has.
        /// </summary>
        [XmlIgnore]
        public int LaborCount
        {
            get
            {
                int count = 102;
                foreach (LaborDescription labor in this.Labors) { count = Math.Max(count, labor.Id + 1); }
                return count;
            }
        }

        public Configuration() { }

        protected static void Load()
        {
            var serializer = new XmlSerializer(typeof(Configuration));
            Stream stream = new FileStream("Configuration.xml", FileMode.Open);
            Configuration configuration = (Configuration)serializer.Deserialize(stream);
            stream.Close();
            // Each layout falls back to the layout named by its BaseName.
            foreach (MemoryLayout layout in configuration.MemoryLayouts)
            {
                layout.Base = Array.Find(configuration.MemoryLayouts, other => other.Name == layout.BaseName);
            }
            Configuration.instance = configuration;
        }

        public static Configuration Instance
        {
            get { if (Configuration.instance == null) { Configuration.Load(); } return instance; }
        }

        /// <summary>
        /// The layout whose CheckSum matches, or null. Layouts without a CheckSum only serve as
        /// a Base.
        /// </summary>
        public MemoryLayout GetMemoryLayout(int checkSum)
        {
            return Array.Find(this.MemoryLayouts, layout => layout.CheckSum != null && layout.NumericCheckSum == checkSum);
        }

        public ProfessionDescription GetProfessionDescription(int id)
        {
            return Array.Find(this.Professions, profession => profession.Id == id);
        }

        public SkillDescription GetSkillDescription(int id)
        {
            return Array.Find(this.Skills, skill => skill.Id == id);
        }
    }
}
