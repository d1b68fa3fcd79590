/*
 * Declares a language data type whose only state is a private name.
 */
namespace DwarfManager.Data
{
    public class Language
    {
        #region Fields
        private string name;
        #endregion
    }
}
