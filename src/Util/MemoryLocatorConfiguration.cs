using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Serialization;

namespace DwarfManager.Util
{
    /// <summary>
    /// Loaded on first access of Instance from MemoryLocatorConfiguration.xml in the working
    /// directory. A missing file makes FileStream throw.
    /// </summary>
    public class MemoryLocatorConfiguration
    {
        protected static MemoryLocatorConfiguration instance;

        public string IntroText { get; set; }
        public string CreatureNick { get; set; }
        public string CreatureProfession { get; set; }
        public int CreatureNumber { get; set; }

        [XmlElement("SkillPattern")]
        public string[] SkillPatterns { get; set; }
        public string LaborsPattern { get; set; }
        public string CreatureVectorLowCutoff { get; set; }
        public string CreatureVectorHighCutoff { get; set; }


        public string LanguageWord  { get; set; }
        public string LanguageWordNumber  { get; set; }
        public string LanguageVectorLowCutoff  { get; set; }
        public string LanguageVectorHighCutoff  { get; set; }

        public string TranslationWord  { get; set; }
        public string TranslationWordNumber  { get; set; }
        public string TranslationName  { get; set; }
        public string TranslationNumber  { get; set; }
        public string TranslationsVectorLowCutoff  { get; set; }
        public string TranslationsVectorHighCutoff  { get; set; }

        public MemoryLocatorConfiguration() { }

        protected static void Load()
        {
            var serializer = new XmlSerializer(typeof(MemoryLocatorConfiguration));
            using (Stream stream = new FileStream("MemoryLocatorConfiguration.xml", FileMode.Open))
            {
                MemoryLocatorConfiguration.instance = (MemoryLocatorConfiguration)serializer.Deserialize(stream);
            }
        }

        public static MemoryLocatorConfiguration Instance
        {
            get { if (MemoryLocatorConfiguration.instance == null) { MemoryLocatorConfiguration.Load(); } return instance; }
        }

        [XmlIgnore]
        public string ExpandedIntroText
        {
            get
            {
                // Each {Name} is replaced by that property's value. Real newlines and tabs become
                // spaces and runs of spaces collapse, then each literal backslash-n marker becomes
                // a line break and drops one following space. Because newlines are flattened
                // first, only the markers produce breaks.
                string result = Regex.Replace(IntroText, @"\{(\w+?)\}", new MatchEvaluator(this.ReplaceMatch));
                result = Regex.Replace(result, @"\n", " ");
                result = Regex.Replace(result, @"\t", " ");
                result = Regex.Replace(result, @" +", " ");
                result = Regex.Replace(result, @"\\n ?", "\n");
                return result.Trim();
            }
        }

        public string ReplaceMatch(Match match)
        {
            // The placeholder must name a public string property. An unknown name makes
            // GetProperty return null and throw. An int property such as CreatureNumber fails the
            // string cast.
            return (string)this.GetType().GetProperty(match.Groups[1].Value).GetValue(this, null);
        }
    }
}
