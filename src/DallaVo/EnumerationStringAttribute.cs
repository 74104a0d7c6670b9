/*
 * Maps an enum type's member names to their positions in the array from Enum.GetNames, optionally
 * ignoring case, so a string can be turned back into an index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DallaVo
{
    public class EnumerationStringAttribute : PropertyAttribute
    {
        #region public
        public readonly string[] Names;

        public bool TryGetIndex(string name, out int index)
        {
            // The name is lowered exactly as keys were at construction, and a null name throws
            // either way.
            return IndexMap.TryGetValue(CaseInsensitive ? name.ToLower() : name, out index);
        }

        public EnumerationStringAttribute(Type type, bool caseInsensitive = false)
        {
            this.Names = Enum.GetNames(type);
            this.IndexMap = new Dictionary<string, int>();
            this.CaseInsensitive = caseInsensitive;

            int length = Names.Length;
            for (int n = 0; n < length; n++)
            {
                var name = Names[n];
                // When case-insensitive, two names that differ only in case make Add throw.
                IndexMap.Add(CaseInsensitive ? name.ToLower() : name, n);
            }
        }
        #endregion
        #region private

        readonly Dictionary<string, int> IndexMap;
        readonly bool CaseInsensitive;
        #endregion
    }
}
