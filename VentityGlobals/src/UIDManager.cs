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
        private readonly Dictionary<string, uint> _uidsByKeys = new Dictionary<string, uint>();
        private readonly Dictionary<string, uint> _uidsByName = new Dictionary<string, uint>();
        private readonly List<string> _multiKeyNames = new List<string>();

        public UIDManager(RuntimeContext context)
        {
            _context = context;
        }

        /// <summary>
        /// One key gives the key itself; several give the UID of that combination, made on first
        /// use and named by the keys' names joined by commas.
        /// </summary>
        public uint FindUID(params int[] keys)
        {
            if (keys.Length == 1)
                return (uint)keys[0];

            var combination = string.Join(",", keys);
            uint uid;
            if (!_uidsByKeys.TryGetValue(combination, out uid))
            {
                uid = MULTIKEY_START + (uint)_multiKeyNames.Count;
                var name = string.Join(",", keys.Select(_context.RuntimeStringManager.GetUserName));
                _uidsByKeys.Add(combination, uid);
                _multiKeyNames.Add(name);
                if (!_uidsByName.ContainsKey(name))
                    _uidsByName.Add(name, uid);
            }
            return uid;
        }

        /// <summary>
        /// The user name of a single-key UID, or the name of a key combination; null for 0.
        /// </summary>
        public string UIDName(uint uid)
        {
            if (uid < MULTIKEY_START)
                return _context.RuntimeStringManager.GetUserName((int)uid);

            return _multiKeyNames[(int)(uid - MULTIKEY_START)];
        }

        /// <summary>
        /// The UID that UIDName names: a key combination's, else the name's string index.
        /// </summary>
        public uint GetUID(string name)
        {
            uint uid;
            return _uidsByName.TryGetValue(name, out uid) ? uid : (uint)_context.RuntimeStringManager.GetStringIndex(name);
        }
    }
}
