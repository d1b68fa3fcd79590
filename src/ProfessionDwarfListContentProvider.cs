/*
 * Rebuilds the profession groups on every GetElements call, putting each dwarf from data.Dwarfs
 * into one ProfessionDwarfList per distinct Profession. A SortedDictionary both orders the groups
 * and decides which professions count as the same, using Profession's comparison. A group row's
 * children are its dwarves; any other row gets null children and is a leaf.
 */
using System.Collections.Generic;
using DwarfManager.Table;

namespace DwarfManager
{
    /// <summary>
    /// One ProfessionDwarfList per profession found among the workers, in Profession's sort
    /// order, each with its workers as children.
    /// </summary>
    public class ProfessionDwarfListContentProvider : ITableContentProvider
    {
        private DwarfFortressData data;

        public ProfessionDwarfListContentProvider(DwarfFortressData data)
        {
            this.data = data;
        }

        public IEnumerable<object> GetElements()
        {
            SortedDictionary<Profession, ProfessionDwarfList> lists = new SortedDictionary<Profession, ProfessionDwarfList>();
            foreach (Dwarf dwarf in this.data.Dwarfs)
            {
                ProfessionDwarfList list;
                // Lookup uses Profession's comparison, so equal professions held by different
                // Dwarf objects land in one list.
                if (!lists.TryGetValue(dwarf.Profession, out list))
                {
                    list = new ProfessionDwarfList(dwarf.Profession);
                    lists.Add(dwarf.Profession, list);
                }
                // Within a group, dwarves keep their order in data.Dwarfs.
                list.Add(dwarf);
            }
            return lists.Values;
        }

        public IEnumerable<object> GetChildren(object o)
        {
            ProfessionDwarfList list = o as ProfessionDwarfList;
            // Null marks dwarf rows as leaves.
            return list == null ? null : list.Dwarfs;
        }
    }
}
