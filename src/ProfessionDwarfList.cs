namespace DwarfManager
{
	using DwarfManager.Data;
	using System.Collections.Generic;
	
	/// <summary>
	/// Contains a list of dwarfs who have a given profession in common. For
	/// example, all the miners in the game, or all the woodcutters. Each
	/// dwarf should be included exactly once in the list, never twice. Each
	/// dwarf should be expected to be represented by at least one profession.
	/// </summary>
	public class ProfessionDwarfList
	{
		private Profession profession;
		private IList<Dwarf> dwarfs;
		private Labors labors;
		
		/// <summary>
		/// Create a new profession dwarf content
		/// </summary>
		/// <param name="profession">The profession</param>
		public ProfessionDwarfList(Profession profession)
		{
			this.profession = profession;
			this.dwarfs = new List<Dwarf>();
			// The aggregate starts from LaborState.Unknown, and each added dwarf's labors are
			// merged into it.
			this.labors = new Labors(LaborState.Unknown);
		}
		
		/// <summary>
		/// Create a new profession dwarf content
		/// </summary>
		/// <param name="profession">The profession</param>
		/// <param name="dwarfs">List of all dwarves inhabiting this profession</param>
		public ProfessionDwarfList(Profession profession, IList<Dwarf> dwarfs)
		{
			this.profession = profession;
			this.labors = new Labors(LaborState.Unknown);
			// The caller's list is kept, not copied, so later Add calls append to it.
			this.dwarfs = dwarfs;
			foreach (Dwarf dwarf in dwarfs)
			{
				this.labors.Merge(dwarf.Labors);
			}
		}
		
		public Profession Profession
		{
			get
			{
				return this.profession;
			}
		}
		
		public IList<Dwarf> Dwarfs
		{
			get
			{
				return this.dwarfs;
			}
		}
		
		public Labors Labors
		{
			get
			{
				return this.labors;
			}
		}
		
		/// <summary>
		/// Nothing checks for duplicates: adding a dwarf twice stores it twice and merges its
		/// labors twice.
		/// </summary>
		public void Add(Dwarf dwarf)
		{
			this.dwarfs.Add(dwarf);
			this.labors.Merge(dwarf.Labors);
		}
	}
}
