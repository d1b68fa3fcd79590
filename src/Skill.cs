/*
 * Holds one skill's description, rating and experience, and renders the rating as a name.
 */
using System;

namespace DwarfManager
{
	/// <summary>
	/// Skill that a dwarf has.
	/// </summary>
	public class Skill
	{
		private SkillDescription type;
		private short rating, experience;
		
		public Skill(SkillDescription type, short rating, short experience)
		{
			this.type = type;
			this.rating = rating;
			this.experience = experience;
		}
		
		public SkillDescription Type
		{
			get
			{
				return this.type;
			}
		}

		public short Rating
		{
			get
			{
				return this.rating;
			}
			set
			{
				this.rating = value;
			}
		}
		
		public short Experience
		{
			get
			{
				return this.experience;
			}
			set
			{
				this.experience = value;
			}
		}

		/// <summary>
		/// Rating names taken from original sources.
		/// </summary>
		public static string[] RatingNames =
			{ "Dabbling", "Novice", "", "Competent", "Skilled", "Proficient", "Talented", "Adept", "Expert",
			  "Professional", "Accomplished", "Great", "Master", "High Master", "Grand Master", "Legendary"};
		
		/// <summary>
		/// Return the skill as a string.
		/// </summary>
		public override string ToString()
		{
			// The rating indexes RatingNames. Rating 2 maps to an empty name, and Trim removes the
			// leading space this leaves. Ratings of 16 or more print as "Legendary".
			if (this.rating < RatingNames.Length) {
				return (RatingNames[this.rating] + ' ' + this.type.Name).Trim();
			}
			else {
				return "Legendary " + this.type.Name;
			}
		}
	}
}
