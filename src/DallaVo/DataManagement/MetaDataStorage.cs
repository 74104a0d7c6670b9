using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DallaVo.DataManagement
{
    /// <summary>
    /// Balance data: a data file holding, under each data class's name, the list of its rows.
    /// </summary>
    public class MetaDataStorage
    {
        #region public
        /// <summary>
        /// Reads Data/NAME.json.
        /// </summary>
        public MetaDataStorage(string name)
        {
            this.tables = DataManager.ReadDataFile(name);
        }

        /// <summary>
        /// The rows of a data class, read once.
        /// </summary>
        public List<T> GetDataStorage<T>()
        {
            if (this.lists.TryGetValue(typeof(T), out var list) == false)
            {
                list = this.tables[typeof(T).Name].ToObject<List<T>>();
                this.lists.Add(typeof(T), list);
            }
            return (List<T>)list;
        }

        /// <summary>
        /// The one row of a data class.
        /// </summary>
        public T GetSingleDataStorage<T>() => this.GetDataStorage<T>()[0];
        #endregion

        #region private
        private readonly JObject tables;

        private readonly Dictionary<Type, object> lists = new Dictionary<Type, object>();
        #endregion
    }
}
