/*
 * Turns free-form names into identifier-style strings and back. FastNormalizer does the character
 * work. VarNameNormalizer wraps it in three static caches, one per purpose, keyed by the raw
 * input. The user-input cache doubles as the reverse map that GetDenormalizedString searches, so a
 * name can be recovered only after it has passed through FromUserInputForm.
 * DenormalizeEntityTypeName builds on that reverse lookup to rebuild collection names such as
 * base[by,...], and NormalizeCapsuleName sends bracketed names to the collection naming rules and
 * all others to FromUserInputForm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;


namespace VentityGlobals.Normalize
{
    public static class FastNormalizer
    {
        /// <summary>
        /// Separator characters are not written when seen; they only set a flag. One
        /// replacementChar is emitted before the next kept character, and only once something has
        /// been written, so leading and trailing separators vanish and runs collapse. For example,
        /// "  Net  Cash_ $ " with '_' and toLower gives "net_cash_dollar".
        /// </summary>
        public static string Normalize(string userInput, char replacementChar, bool toLower, bool mungeKeyword = true)
        {
            if (string.IsNullOrEmpty(userInput)) return string.Empty;
            // A non-empty result from the reserved-word normalizer replaces the whole character
            // pass; an empty one falls through to it.
            if (mungeKeyword)
            {
                var normalizedName = ReservedWordNormalizer.Normalize(userInput, toLower);
                if (!string.IsNullOrEmpty(normalizedName))
                    return normalizedName;
            }
            var pendingAppend = false;
            var pendingSpaceOrUnderscore = false;
            var normalized = new StringBuilder();
            var inputString = toLower ? userInput.ToLower() : userInput;
            foreach (var ch in inputString)
            {
                switch (ch)
                {
                    // The symbols @, # and $ become words and count as kept characters, so a
                    // pending separator is written before them.
                    case '@':
                        if (pendingAppend && pendingSpaceOrUnderscore) normalized.Append(replacementChar);
                        pendingAppend = true;
                        pendingSpaceOrUnderscore = false;
                        normalized.Append("at");
                        break;

                    case '#':
                        if (pendingAppend && pendingSpaceOrUnderscore) normalized.Append(replacementChar);
                        pendingAppend = true;
                        pendingSpaceOrUnderscore = false;
                        normalized.Append("hashtag");
                        break;

                    case '$':
                        if (pendingAppend && pendingSpaceOrUnderscore) normalized.Append(replacementChar);
                        pendingAppend = true;
                        pendingSpaceOrUnderscore = false;
                        normalized.Append("dollar");
                        break;

                    // Quotes are treated like whitespace and underscores, so they never reach the
                    // output.
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                    case '\f':
                    case '_':
                    case '"':
                    case '\'':
                        pendingSpaceOrUnderscore = true;
                        break;

                    default:
                        if (pendingAppend && pendingSpaceOrUnderscore) normalized.Append(replacementChar);
                        pendingAppend = true;
                        pendingSpaceOrUnderscore = false;
                        normalized.Append(ch);
                        break;
                }
            }
            return normalized.ToString();
        }
    }
    public static class VarNameNormalizer
    {
        /// <summary>
        /// These caches are static and keyed by the raw input, and this class only adds to them and
        /// never removes entries.
        /// </summary>
        private static readonly Dictionary<string, string> _UserInputFormCache = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _DiagramTextCache = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> _GeneratedCodeMethodCache = new Dictionary<string, string>();


        public static string FromUserInputForm(string userInput, bool preserveReserveWords = false)
        {
            if (string.IsNullOrEmpty(userInput)) return string.Empty;

            var cache = _UserInputFormCache;
            // An input that already looks like a munged reserved word is first turned back into
            // the plain word, unless the caller asks to keep it or that exact text is already a
            // cache key. The plain word then serves as the cache key, the same key the word itself
            // would use.
            if (!preserveReserveWords && ReservedWordNormalizer.IsNormalizedReservedWord(userInput) &&
                !cache.ContainsKey(userInput))
                userInput = ReservedWordNormalizer.DeNormalizeReservedWord(userInput);

            if (cache.TryGetValue(userInput, out var result)) return result;


            // User-input names are lowercased, use '_' as the separator and get reserved-word
            // munging.
            result = cache[userInput] = FastNormalizer.Normalize(userInput, '_', true);
            return result;
        }
        public static string DiagramTextToItemName(string nodeText)
        {
            if (string.IsNullOrEmpty(nodeText)) return string.Empty;

            var cache = _DiagramTextCache;
            if (cache.TryGetValue(nodeText, out var result)) return result;

            // Diagram text keeps its case and reserved words and uses a space as the separator, so
            // "a_b  c" becomes "a b c".
            result = cache[nodeText] = FastNormalizer.Normalize(nodeText, ' ', false, false);
            return result;
        }
        public static string GeneratedCodeMethodName(string userInput)
        {
            if (string.IsNullOrEmpty(userInput)) return string.Empty;

            var cache = _GeneratedCodeMethodCache;
            if (cache.TryGetValue(userInput, out var result)) return result;

            // Works like FromUserInputForm, but keeps case and skips the reserved-word
            // de-normalizing step.
            result = cache[userInput] = FastNormalizer.Normalize(userInput, '_', false);
            return result;
        }
        public static string GetDenormalizedString(string normalizedString)
        {
            if (string.IsNullOrEmpty(normalizedString)) return string.Empty;

            // Reverse lookup by a linear scan of the user-input cache for an entry whose
            // normalized value matches, ignoring case; the first key found is taken as the
            // original text. Input with no match comes back unchanged.
            var matchedInput = _UserInputFormCache.FirstOrDefault(x => x.Value.Equals(normalizedString, StringComparison.InvariantCultureIgnoreCase)).Key;
            if (string.IsNullOrEmpty(matchedInput)) return normalizedString;
            
            // Several inputs can share one normalized value, so a capitalized or en-US title-cased
            // spelling is preferred if it was itself cached. With "net cash" and "Net Cash" both
            // cached, a match on "net cash" returns "Net Cash".
            var capitalized = char.ToUpper(matchedInput[0]) + matchedInput.Substring(1);
            if (_UserInputFormCache.ContainsKey(capitalized)) return capitalized;

            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
            var titleCased = textInfo.ToTitleCase(matchedInput);
            if (_UserInputFormCache.ContainsKey(titleCased)) return titleCased;

            return matchedInput;

        }
        public static string DenormalizeEntityTypeName(string entityType)
        {
            if (string.IsNullOrEmpty(entityType)) return string.Empty;
            // A name the naming service already resolves takes precedence; only otherwise is the
            // text parsed here.
            var ventity = NamingService.DefinitionNameFromRuntimeName(entityType);
            if (ventity!=null)
            {
                return ventity;
            }
            // Collection names are rebuilt as base[by]: the prefix is removed and the rest is
            // split on "_by_". If "sales_by_region_year" is left after the prefix is removed and
            // "region_year" is not a cached value, its pieces are looked up one by one, giving
            // "Sales[Region,Year]" when those spellings were cached.
            if (entityType.Contains(NamingService.COLLECTION_VAR_PREFIX))
            {
                string byObject="";
                var inputString = entityType.Replace(NamingService.COLLECTION_VAR_PREFIX,"");
                if (inputString.Contains("_by_"))
                {
                    var vals = inputString.Split(new[] { "_by_" }, StringSplitOptions.RemoveEmptyEntries);
                    inputString = vals[0];
                    // Only an exact two-part split fills the brackets; with no "_by_" or with more
                    // than one, byObject stays empty and the result ends in "[]".
                    if (vals.Length == 2)
                    {
                        byObject = GetDenormalizedString(vals[1]);
                        // An unchanged result, which is what an unmatched by-part returns,
                        // triggers a retry piece by piece, joined with commas.
                        if (byObject.Equals(vals[1]))
                        {
                            if (vals[1].Contains("_"))
                            {
                                var subByObjects = vals[1].Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                var sb = new StringBuilder();
                                foreach (var item in subByObjects.Select((subByObj,i) => new{subByObj,i }))
                                {
                                    sb.Append(GetDenormalizedString(item.subByObj));
                                    if (item.i < subByObjects.Count - 1)
                                        sb.Append(",");
                                }
                                byObject = sb.ToString();
                            }
                        }
                    }
                }
                inputString = GetDenormalizedString(inputString);

                return $"{inputString}[{byObject}]";
            }
            return GetDenormalizedString(entityType);
        }

        /// <summary>
        /// Null or blank names give null rather than an empty string, unlike the other methods
        /// here.
        /// </summary>
        public static string NormalizeCapsuleName(string name)
        {
            string res = null;
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (name.Contains("["))
                {
                    res = NamingService.GetCollectionRuntimeNameFromCollectionName(name);
                }
                else
                {
                    res = FromUserInputForm(name);
                }
            }
            return res;
        }
    }
}
