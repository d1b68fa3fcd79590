/*
 * Lists the kinds a labor description's Type can hold.
 */
namespace DwarfManager.Data
{
    public enum LaborType { Ignore, Toggle, Number, Radio };
}
