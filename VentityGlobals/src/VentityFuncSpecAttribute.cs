/*
 * Marks a method with its function's short name, description, prototype text, identifier type and
 * accepted range of argument counts.
 */
using System;

namespace VentityGlobals
{
    [AttributeUsage(AttributeTargets.Method)]
    public class VentityFuncSpecAttribute : Attribute
    {
        /// <summary>
        /// The properties are get-only, so the constructor chosen by the attribute usage fixes
        /// them.
        /// </summary>
        public string ShortName { get; }
        public string Description { get; }
        public string Prototype { get; }
        public ObjectIdentifierType ObjectIdentifierType { get; }

        public int MinimumArguments { get; }
        public int MaximumArguments { get; }

        /// <summary>
        /// This constructor and the next leave MinimumArguments and MaximumArguments at 0; only the
        /// third sets a range, with a default of 0 through 100.
        /// </summary>
        public VentityFuncSpecAttribute(string shortName, string description = null, ObjectIdentifierType objectIdentifier = ObjectIdentifierType.Unknown)
        {
            ShortName = shortName;
            Description = description;
            ObjectIdentifierType = objectIdentifier;
        }
        public VentityFuncSpecAttribute(string shortName, string description, string prototype, ObjectIdentifierType objectIdentifier = ObjectIdentifierType.Unknown)
        {
            ShortName = shortName;
            Description = description;
            Prototype = prototype;
            ObjectIdentifierType = objectIdentifier;
        }

        public VentityFuncSpecAttribute(
            string shortName,
            string description,
            string prototype,
            ObjectIdentifierType objectIdentifier = ObjectIdentifierType.Unknown,
            int minimumArguments = 0,
            int maximumArguments = 100
            )
        {
            ShortName = shortName;
            Description = description;
            Prototype = prototype;
            ObjectIdentifierType = objectIdentifier;
            MinimumArguments = minimumArguments;
            MaximumArguments = maximumArguments;
            // An inverted range is widened rather than rejected: a minimum of 3 with a maximum of
            // 1 gives 3 through 3.
            if (MinimumArguments > MaximumArguments)
                MaximumArguments = minimumArguments;
        }
    }
}
