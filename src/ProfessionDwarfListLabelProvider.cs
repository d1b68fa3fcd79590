/*
 * Supplies cell text, circles and brushes for a table that groups dwarfs under profession rows,
 * and hands dwarf rows to an internal DwarfLabelProvider. A profession row shows the profession
 * with its member count. Its labor cells are coloured by the group's Enabled or Mixed state. Dwarf
 * rows show an indented name plus the same circles and highlights as the plain dwarf table.
 */
using System.Drawing;
using DwarfManager.Data;
using DwarfManager.Table;

namespace DwarfManager
{
    public class ProfessionDwarfListLabelProvider : ITableLabelProvider
    {
        private DwarfLabelProvider dwarfLabelProvider;
        private Brush enabledBrush;
        private Brush mixedBrush;
        public ProfessionDwarfListLabelProvider(TableDefinition table)
        {
            this.dwarfLabelProvider = new DwarfLabelProvider(table);
            this.enabledBrush = TableLayout.GetBrush(table.ProfessionLaborEnabledColor);
            this.mixedBrush = TableLayout.GetBrush(table.ProfessionLaborMixedColor);
        }

        public string GetText(object obj)
        {
            if (obj is ProfessionDwarfList)
            {
                ProfessionDwarfList profDwarfList = obj as ProfessionDwarfList;
                // The count is taken from the group's dwarf list at the time of drawing.
                return profDwarfList.Profession + " (" + profDwarfList.Dwarfs.Count + ")";
            }
            else if (obj is Dwarf)
            {
                return this.dwarfLabelProvider.GetText(obj);
            }
            return "";
        }


        public string GetText(object obj, TableColumn column)
        {
            // A column tagged with a Brush renders blank on every row type.
            if (column.Tag is Brush)
            {
                return "";
            }
            if (obj is ProfessionDwarfList)
            {
                // On a profession row only the untagged column has text; labor and skill columns
                // stay blank.
                if (column.Tag == null)
                {
                    return this.GetText(obj);
                }
            }
            else if (obj is Dwarf)
            {
                if (column.Tag == null)
                {
                    Dwarf dwarf = obj as Dwarf;
                    // The four-space indent places the dwarf under its group row, and the
                    // profession is left out because the group row already names it.
                    return "    " + dwarf.Name;
                }
                else
                {
                    return this.dwarfLabelProvider.GetText(obj, column);
                }
            }
            return "";
        }

        public int GetCircleSize(object obj, TableColumn column)
        {
            if (obj is ProfessionDwarfList)
            {
                // Profession rows never draw a circle.
                return 0;
            }
            else if (obj is Dwarf)
            {
                return this.dwarfLabelProvider.GetCircleSize(obj, column);
            }
            return 0;
        }

        public Brush GetBrush(object obj, TableColumn column)
        {
            if (obj is ProfessionDwarfList)
            {
                ProfessionDwarfList profDwarfList = obj as ProfessionDwarfList;
                if (column.Tag is LaborDescription)
                {
                    LaborDescription labor = column.Tag as LaborDescription;
                    // Enabled and Mixed each get their own configured brush; any other state falls
                    // through to the column background.
                    LaborState state = profDwarfList.Labors[labor.Id];
                    if (state == LaborState.Enabled)
                    {
                        return this.enabledBrush;
                    }
                    else if (state == LaborState.Mixed)
                    {
                        return this.mixedBrush;
                    }
                }
                return column.Background;
            }
            else if(obj is Dwarf)
            {
                return this.dwarfLabelProvider.GetBrush(obj, column);
            }
            return column.Background;
        }
    }
}
