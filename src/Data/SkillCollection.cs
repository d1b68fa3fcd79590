namespace DwarfManager.Data
{
	using System;
	using System.Collections;
    using System.Collections.Generic;

	/// <summary>
	/// Collects the skills held by a dwarf.
	/// </summary>
    public class SkillCollection
    {
        private IList<Skill> skills;

        /// <summary>
        /// Create the collection from the given skills.
        /// </summary>
        /// <param name="skills">The dwarf's skills</param>
        public SkillCollection(IList<Skill> skills)
        {
            // The list is kept by reference, so changes through Skills or by the caller are seen
            // by the indexer.
            this.skills = skills;
        }

        public IList<Skill> Skills
        {
            get
            {
                return this.skills;
            }
        }

        /// <summary>
        /// Linear scan comparing Type with ==. Returns the first match, or null when the dwarf
        /// lacks that skill.
        /// </summary>
        public Skill this[SkillDescription sd]
        {
            get
            {
                foreach (Skill skill in this.skills)
                {
                    if (skill.Type == sd)
                    {
                        return skill;
                    }
                }
                return null;
            }
        }
    }
}
