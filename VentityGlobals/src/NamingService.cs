using System.Collections.Generic;
using System.Linq;
using VentityGlobals.Normalize;

namespace VentityGlobals
{
    /// <summary>
    /// Turns collection names such as "Person[Region,Age]" into runtime names such as
    /// "Collection__person_by_region_age", the form VarNameNormalizer.DenormalizeEntityTypeName
    /// reads back.
    /// </summary>
    public static class NamingService
    {
        /// <summary>
        /// Normalized names never hold a capital or a double underscore, so the prefix cannot
        /// occur in them.
        /// </summary>
        public const string COLLECTION_VAR_PREFIX = "Collection__";

        private static readonly Dictionary<string, string> _DefinitionNames = new Dictionary<string, string>();

        public static string GetCollectionRuntimeNameFromCollectionName(string collectionName)
        {
            var open = collectionName.IndexOf('[');
            var name = VarNameNormalizer.FromUserInputForm(collectionName.Substring(0, open));
            var byParts = collectionName.Substring(open + 1).TrimEnd(']')
                .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(part => VarNameNormalizer.FromUserInputForm(part)).ToArray();

            var runtimeName = COLLECTION_VAR_PREFIX + name;
            if (byParts.Length > 0)
                runtimeName += "_by_" + string.Join("_", byParts);

            _DefinitionNames[runtimeName] = collectionName;
            return runtimeName;
        }

        /// <summary>
        /// The runtime type name of a collection, given its printable name.
        /// </summary>
        public static string GetCollectionTypeNameFromRuntimeTypeName(string collectionName, bool isRuntimeType)
        {
            return GetCollectionRuntimeNameFromCollectionName(collectionName);
        }

        /// <summary>
        /// The definition name this service made a runtime name from, else null.
        /// </summary>
        public static string DefinitionNameFromRuntimeName(string runtimeName)
        {
            string definitionName;
            return _DefinitionNames.TryGetValue(runtimeName, out definitionName) ? definitionName : null;
        }
    }
}
