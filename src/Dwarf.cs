using System;
using DwarfManager.Data;

namespace DwarfManager
{
    /// <summary>
    /// A worker as read from the game: the creature record's address and id, its names,
    /// profession, attributes, skills and labors.
    /// </summary>
    public class Dwarf
    {
        #region Constructors
        public Dwarf(int address, int id)
        {
            this.address = address;
            this.id = id;
        }
        #endregion

        #region Properties
        private int address;
        public int Address
        {
            get { return this.address; }
        }

        private int id;
        public int Id
        {
            get { return this.id; }
        }

        public string FirstName { get; set; }
        public string NickName { get; set; }
        public string LastName { get; set; }
        public Profession Profession { get; set; }
        public int Strength { get; set; }
        public int Agility { get; set; }
        public int Toughness { get; set; }
        public SkillCollection Skills { get; set; }
        public Labors Labors { get; set; }

        /// <summary>
        /// The first name, the nickname where one is set, and the last name, joined by spaces.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(this.NickName)) { return this.FirstName + " " + this.LastName; }
                return this.FirstName + " " + this.NickName + " " + this.LastName;
            }
        }
        #endregion
    }
}
