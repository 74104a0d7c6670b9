namespace DallaVo.Localisation
{
    /// <summary>
    /// Builds the keys of the localisation table.
    /// </summary>
    public static class LocalisationHelper
    {
        #region public
        /// <summary>
        /// The key of an entry of a table, e.g. "idle.Product".
        /// </summary>
        public static string FormatLocalisationKey(string table, string key) => table + "." + key;
        #endregion
    }
}
