namespace DwarfManager.Data
{
	/// <summary>
	/// Various state circumstances to be used for coloring cells in the
	/// LaborManager JTable instance.
	/// </summary>
    public enum LaborState { Disabled, Enabled, Mixed, Unknown };
}
