using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace DallaVo.DataManagement
{
    /// <summary>
    /// Reads the data files that ship with the code (the Data folder of the build output) and
    /// converts localisation keys to text.
    /// </summary>
    public static class DataManager
    {
        #region public
        /// <summary>
        /// The text of a localisation key; a key that the table does not hold comes back as it is.
        /// </summary>
        public static string ConvertLocalisationText(string key)
        {
            if (localisation == null)
            {
                localisation = ReadDataFile("Localisation").ToObject<Dictionary<string, string>>();
            }
            return localisation.TryGetValue(key, out var text) ? text : key;
        }

        /// <summary>
        /// Parses Data/NAME.json.
        /// </summary>
        public static JObject ReadDataFile(string name)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name + ".json")));
        }
        #endregion

        #region private
        private static Dictionary<string, string> localisation;
        #endregion
    }
}
