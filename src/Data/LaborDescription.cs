namespace DwarfManager.Data
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Store the meta-information about a labor. I wonder if the codes used in
	/// the game will be the same as this configuration's for the same games
	/// forever?
	/// </summary>
	public class LaborDescription
	{
		/// <summary>
		/// the labor code
		/// </summary>
		private int id;

		/// <summary>
		/// the labor name in-game
		/// </summary>
		private string name;

		/// <summary>
		/// the compensating skill name
		/// </summary>
		private string skill;

		/// <summary>
		/// the sort priority for grid columns
		/// </summary>
		private int priority;

		/// <summary>
		/// True iff the labor may be used
		/// </summary>
		private bool visible;

		private LaborType type;

		/// <summary>
		/// Needed by XmlSerializer. visible is only derived in the other constructor, so here it
		/// stays false.
		/// </summary>
		public LaborDescription() {
		}

		/// <summary>
		/// Initialize a labor description
		/// </summary>
		/// <param name="id">Code for the labor</param>
		/// <param name="name">name displayed in game</param>
		/// <param name="skill">name of skill that compensates for this labor</param>
		public LaborDescription(int id, string name, string skill) : this(id, name, skill, 0) {
		}

		/// <summary>
		/// Create a labor description
		/// </summary>
		/// <param name="id">game id for the labor</param>
		/// <param name="name">displayed in game</param>
		/// <param name="skill">skill that compensates for this labor</param>
		/// <param name="priority">sort order for grid columns</param>
		public LaborDescription(int id, string name, string skill, int priority) {
			// name must have at least one character, because name[0] throws otherwise. A name
			// starting with '(' is marked not visible.
			this.id = id;
			this.name = name;
			this.skill = skill;
			this.priority = priority;

			// check whether the visible flag should be set
			this.visible = (name[0] != '(');
		}

		/// <summary>
		/// Get the id
		/// </summary>
		[XmlAttribute]
		public int Id {
			get {
				return this.id;
			}
			set {
				this.id = value;
			}
		}

		/// <summary>
		/// Get the name.
		/// </summary>
		[XmlAttribute]
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		/// <summary>
		/// Get the type
		/// </summary>
		[XmlAttribute]
		public LaborType Type {
			get {
				return this.type;
			}
			set {
				this.type = value;
			}
		}

		/// <summary>
		/// Get the unresolved skill string. See ResolvedSkill to get an instance.
		/// </summary>
		[XmlAttribute]
		public string Skill {
			get {
				return this.skill;
			}
			set {
				this.skill = value;
			}
		}

		/// <summary>
		/// The skill name. This may be resolved later.
		/// </summary>
		private bool skillResolved = false;
		private SkillDescription resolvedSkill = null;
		[XmlIgnore]
		public SkillDescription ResolvedSkill {
			get {
				// Resolved once: the flag is set before the search, so an unknown name stays null
				// and is not retried. Changing Skill afterwards does not re-resolve.
				// Configuration.Instance must be loaded before the first read.
				if (!this.skillResolved) {
					this.skillResolved = true;
					if (String.IsNullOrEmpty(this.skill)) {
						this.resolvedSkill = null;
					}
					else {
						foreach (SkillDescription skillDef in Configuration.Instance.Skills) {
							// Exact, case-sensitive match; the first definition with that name
							// wins.
							if (skillDef.Name == this.Skill)
							{
								this.resolvedSkill = skillDef;
								break;
							}
						}
					}
				}
				return this.resolvedSkill;
			}
		}

		/// <summary>
		/// The labor is rendered as its name.
		/// </summary>
		public override string ToString()
		{
			return this.name;
		}
	}
}
