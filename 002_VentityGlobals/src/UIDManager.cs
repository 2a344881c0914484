using System.Collections.Generic;
using System.Linq;

namespace VentityGlobals
{
    /// <summary>
    /// Gives entities their UIDs. A single-key UID is the key's string index; a combination of
    /// keys gets its own UID from MULTIKEY_START upward, the same one each time.
    /// </summary>
    public class UIDManager
    {
        /// <summary>
        /// Above every string index, so multi-key UIDs never meet single-key ones.
        /// </summary>
        public const uint MULTIKEY_START = 0x40000000;

        private readonly RuntimeContext _context;
        private readonly Dictionary<string, uint> _multiKeyUIDs = new Dictionary<string, uint>();
        private readonly List<int[]> _multiKeys = new List<int[]>();

        public UIDManager(RuntimeContext context)
        {
            _context = context;
        }

        /// <summary>
        /// One key gives the key itself; several give the UID of that combination, made on first
        /// use.
        /// </summary>
        public uint FindUID(params int[] keys)
        {
            if (keys.Length == 1)
                return (uint)keys[0];

            var combination = string.Join(",", keys);
            uint uid;
            if (!_multiKeyUIDs.TryGetValue(combination, out uid))
            {
                uid = MULTIKEY_START + (uint)_multiKeys.Count;
                _multiKeys.Add(keys);
                _multiKeyUIDs.Add(combination, uid);
            }
            return uid;
        }

        /// <summary>
        /// The user name of a single-key UID, or the keys' names joined by commas; null for 0.
        /// </summary>
        public string UIDName(uint uid)
        {
            var strings = _context.RuntimeStringManager;
            if (uid < MULTIKEY_START)
                return strings.GetUserName((int)uid);

            return string.Join(",", _multiKeys[(int)(uid - MULTIKEY_START)].Select(strings.GetUserName));
        }

        /// <summary>
        /// The UID that UIDName names: a known key combination's, else the name's string index.
        /// </summary>
        public uint GetUID(string name)
        {
            var strings = _context.RuntimeStringManager;
            for (int i = 0; i < _multiKeys.Count; i++)
            {
                if (string.Join(",", _multiKeys[i].Select(strings.GetUserName)) == name)
                    return MULTIKEY_START + (uint)i;
            }
            return (uint)strings.GetStringIndex(name);
        }
    }
}
