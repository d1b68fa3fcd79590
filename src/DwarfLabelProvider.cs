/*
 * Supplies the cell text, circle size and fill brush for a table whose rows are dwarfs. Columns
 * tagged with a LaborDescription or SkillDescription draw a circle scaled by the dwarf's rating in
 * the matching skill. A labor cell is filled with the configured colour when the dwarf has that
 * labor enabled. Untagged columns show the dwarf's name and profession.
 */
using System;
using DwarfManager.Data;
using DwarfManager.Table;
using System.Drawing;

namespace DwarfManager
{
    public class DwarfLabelProvider : ITableLabelProvider
    {
        /// <summary>
        /// Built once from the table's configured colour and reused for every enabled labor cell.
        /// </summary>
        private Brush enabledBrush;

        public DwarfLabelProvider(TableDefinition table)
        {
            this.enabledBrush = TableLayout.GetBrush(table.DwarfLaborEnabledColor);
        }

        /// <summary>
        /// Callers must pass a Dwarf, since the cast result is used without a null check.
        /// </summary>
        public string GetText(object obj)
        {
            Dwarf dwarf = obj as Dwarf;
            return dwarf.Name + " (" + dwarf.Profession + ")";
        }

        public string GetText(object obj, TableColumn column)
        {
            // Tagged columns carry circles rather than text, so their cells render blank.
            if (column.Tag != null)
            {
                return "";
            }
            else
            {
                return this.GetText(obj);
            }
        }

        public int GetCircleSize(object obj, TableColumn column)
        {
            if (obj is Dwarf)
            {
                Dwarf dwarf = obj as Dwarf;
                // A labor column draws the rating of the skill the labor resolves to through
                // ResolvedSkill; a missing skill gives size 0.
                if (column.Tag is LaborDescription)
                {
                    LaborDescription labor = column.Tag as LaborDescription;
                    Skill skill = dwarf.Skills[labor.ResolvedSkill];
                    if (skill != null)
                    {
                        if (skill.Rating == 0)
                        {
                            return 0;
                        }
                        else if (skill.Rating == 1)
                        {
                            return 2;
                        }
                        else
                        {
                            // Ratings above 1 scale as 15 times the base-20 logarithm, truncated
                            // and capped at 15: rating 2 gives 3, rating 5 gives 8, and rating 20
                            // or more gives 15. Rating 1 is handled separately and returns 2,
                            // because the formula would give 0.
                            return (int)Math.Min(Math.Log(skill.Rating, 20) * 15, 15);
                        }
                    }
                }
                else if (column.Tag is SkillDescription)
                {
                    SkillDescription skillDesc = column.Tag as SkillDescription;
                    Skill skill = dwarf.Skills[skillDesc];
                    if (skill != null)
                    {
                        if (skill.Rating == 0)
                        {
                            return 0;
                        }
                        else if (skill.Rating == 1)
                        {
                            return 2;
                        }
                        else
                        {
                            return (int)Math.Min(Math.Log(skill.Rating, 20) * 15, 15);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only a labor column on a dwarf whose labor is Enabled gets the highlight; every other
        /// cell keeps the column background.
        /// </summary>
        public Brush GetBrush(object obj, TableColumn column)
        {
            if (obj is Dwarf)
            {
                Dwarf dwarf = obj as Dwarf;
                if (column.Tag is LaborDescription)
                {
                    LaborDescription labor = column.Tag as LaborDescription;
                    LaborState state = dwarf.Labors[labor.Id];
                    if (state == LaborState.Enabled)
                    {
                        return this.enabledBrush;
                    }
                }
            }
            return column.Background;
        }
    }
}
