using System;
using System.Linq;
using JalsaRio;
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Uniquely identifies a capsule. A capsule tag specifies what type of
    /// capsule (Entity Type, Component, Collection, Action, Macro) a capsule
    /// is and the path that indicates exactly where in the model
    /// hierarchy that capsule lives.
    /// </summary>
    [Serializable]
    public sealed class CapsuleTag : IEquatable<CapsuleTag>
    {
        /// <summary>
        /// Separates name parts in a path. For this reason Entity Type, Component and Macro names
        /// may not contain it.
        /// </summary>
        const char PathDelimiter = '.';
        private readonly string _targetPath;

        public ModelTreeNodeType TargetType { get; }

        /// <summary>
        /// The path to this capsule from the root of the tree.
        /// <para/>
        /// The path consists of one or more name parts joined by the
        /// <see cref="PathDelimiter"/> character.
        /// </summary>
        public string[] PathParts => _targetPath.Split(PathDelimiter);

        /// <summary>
        /// The name of the tagged capsule.
        /// </summary>
        public string TargetName => _targetPath.Split(PathDelimiter).Last();

        /// <summary>
        /// The tag that uniquely identifies this capsule's parent capsule.
        /// Assumes this capsule isn't a Component, Macro, or a top-level Entity Type.
        /// </summary>
        public CapsuleTag ParentTag
        {
            get
            {
                // These types are only ever built with a single-part path, so there is no parent
                // path to strip.
                if (TargetType == ModelTreeNodeType.EntityType ||
                    TargetType == ModelTreeNodeType.Component ||
                    TargetType == ModelTreeNodeType.Macro)
                {
                    throw new InvalidOperationException(
                        $"A(n) {TargetType} has no parent Capsule");
                }

                var parts = PathParts;

                // If this capsule's path has only two parts, then we know already that this
                // capsule is a top-level collection or action. Thus, we know that the parent
                // must be an Entity Type with a name equal to the first part in the path.
                // Otherwise, we know that the parent is a collection, and we can simply remove
                // the last name from the path to get the parent's path. Finally, we must
                // determine the parent's type. To do this, we simply check if the parent capsule
                // is an Action by seeing if its target path ends with a ']' character.

                if (parts.Length == 2)
                {
                    // A two-part path such as "Car.Parts" has the Entity Type "Car" as its parent.
                    return new CapsuleTag(ModelTreeNodeType.EntityType, parts[0]);
                }

                var parentPath = _targetPath.Remove(_targetPath.LastIndexOf(PathDelimiter));
                // The parent's type is inferred only from a trailing ']'. Paths of other shapes
                // are taken to be a Collection.
                var parentType = parentPath.EndsWith("]")
                    ? ModelTreeNodeType.Action : ModelTreeNodeType.Collection;

                return new CapsuleTag(parentType, parentPath);
            }
        }

        /// <summary>
        /// Whether or not this capsule has a parent Capsule. Components and macros have no
        /// parent capsule.
        /// </summary>
        public bool HasParentTag => _targetPath.Contains(PathDelimiter);

        /// <summary>
        /// Private, so tags are made only through the factories or NewFromStorableString. This
        /// keeps the no-delimiter rule for top-level types.
        /// </summary>
        private CapsuleTag(ModelTreeNodeType targetType, string targetPath)
        {
            if (!targetType.IsACapsuleType())
            {
                throw new ArgumentException(
                    $"{targetType} is not a capsule type");
            }

            if (targetPath == null)
            {
                throw new ArgumentException("The target path must not be null");
            }

            if (targetType == ModelTreeNodeType.EntityType ||
                targetType == ModelTreeNodeType.Component ||
                targetType == ModelTreeNodeType.Macro)
            {
                if (targetPath.Contains(PathDelimiter))
                {
                    throw new ArgumentException(
                        $"The path for a(n) {targetType} can't" +
                        $" contain a '{PathDelimiter}' character");
                }
            }

            this.TargetType = targetType;
            this._targetPath = targetPath;
        }

        /// <summary>
        /// Creates a new capsule tag for an Entity Type.
        /// </summary>
        /// <param name="entityTypeName">The name of the Entity Type.</param>
        /// <returns>The new tag.</returns>
        public static CapsuleTag NewForEntityType(string entityTypeName)
        {
            return new CapsuleTag(ModelTreeNodeType.EntityType, entityTypeName);
        }

        /// <summary>
        /// Creates a new capsule tag for a Component.
        /// </summary>
        /// <param name="componentName">The component's name.</param>
        /// <returns>The new tag.</returns>
        public static CapsuleTag NewForComponent(string componentName)
        {
            return new CapsuleTag(ModelTreeNodeType.Component, componentName);
        }

        /// <summary>
        /// Creates a new capsule tag for a collection that's contained within another capsule.
        /// </summary>
        /// <param name="parentTag">The parent capsule's tag.</param>
        /// <param name="collectionName">The name of the collection the tag will describe.</param>
        public static CapsuleTag NewForCollection(CapsuleTag parentTag, string collectionName)
        {
            return new CapsuleTag(ModelTreeNodeType.Collection,
                $"{parentTag._targetPath}{PathDelimiter}{collectionName}");
        }

        /// <summary>
        /// Creates a new capsule tag for an Action within another capsule.
        /// </summary>
        /// <param name="parentTag">The parent capsule's tag.</param>
        /// <param name="actionName">The name of the Action the tag will describe.</param>
        /// <returns>The new tag.</returns>
        public static CapsuleTag NewForAction(CapsuleTag parentTag, string actionName)
        {
            return new CapsuleTag(ModelTreeNodeType.Action,
                $"{parentTag._targetPath}{PathDelimiter}{actionName}");
        }

        /// <summary>
        /// Creates a new capsule tag for a Macro.
        /// </summary>
        /// <param name="macroName">The name of the Macro.</param>
        /// <returns>The new tag.</returns>
        public static CapsuleTag NewForMacro(string macroName)
        {
            return new CapsuleTag(ModelTreeNodeType.Macro, macroName);
        }

        /// <summary>
        /// Creates a new capsule tag from a string description
        /// created by a call to <see cref="ToStorableString"/>.
        /// </summary>
        /// <param name="encodedStr">The encoded string.</param>
        /// <returns>The new tag.</returns>
        /// <exception cref="FormatException">
        /// If the encoded string isn't in the correct format. This
        /// only happens if you construct the encoded string yourself.
        /// If you use <see cref="ToStorableString"/> to create the
        /// encoded string, then it will always be in the correct
        /// format.
        /// </exception>
        public static CapsuleTag NewFromStorableString(string encodedStr)
        {
            // Splits only at the first ':', so a path that contains ':' still round-trips. For
            // example, "Collection:A.b:c" gives the type Collection and the path "A.b:c".
            var parts = encodedStr.Split(new[] { ':' }, 2);

            // Type names are parsed case-insensitively. A string without ':' makes parts[1] out of
            // range.
            return new CapsuleTag(EnumUtils.Parse<ModelTreeNodeType>(parts[0], true), parts[1]);
        }

        /// <summary>
        /// Determines if the capsule this tag describes descends from the one
        /// described by the specified tag.
        /// </summary>
        /// <param name="ancestorTag">The tag that describes the possible ancestor capsule.</param>
        /// <returns>Whether or not the capsule descends from the ancestor capsule.</returns>
        public bool DescendsFrom(CapsuleTag ancestorTag)
        {
            // The ancestor is the whole path or the path followed by the delimiter: "Car" matches
            // "Car.x" but not "Carriage.x", and a tag descends from itself.
            return this._targetPath == ancestorTag._targetPath ||
                   this._targetPath.StartsWith(ancestorTag._targetPath + PathDelimiter);
        }

        /// <summary>
        /// Creates a new tag that describes the capsule that will result from replacing
        /// the ancestor capsule (described by the first given tag) with the second one
        /// (again, described by supplying a tag that describes it).
        ///
        /// This is useful for describing where a capsule was before a rename event then
        /// discovering where it will be after the rename event.
        /// </summary>
        /// <param name="oldTag">The tag of the ancestor capsule's OLD path.</param>
        /// <param name="newTag">The tag of the ancestor capsule's NEW path.</param>
        /// <returns>The tag of this capsule with the ancestor's path difference applied.</returns>
        public CapsuleTag ReplaceAncestor(CapsuleTag oldTag, CapsuleTag newTag)
        {
            string myPath = _targetPath;
            string ancestorOldPath = oldTag._targetPath;
            string ancestorNewPath = newTag._targetPath;

            if (string.Equals(myPath, ancestorOldPath)) // Is this the ancestor's tag?
                return newTag; // Yes. Return the new ancestor's path as the tag.

            // Swaps the ancestor's path prefix. For example, "A.b.c" with old "A.b" and new "A.z"
            // gives "A.z.c", and the type is kept.
            if (DescendsFrom(oldTag)) // Is the ancestor an ancestor of this capsule?
            {
                //Yes. Create a tag with the ancestor's new path and append the rest of this tag's original path.
                return new CapsuleTag(TargetType, ancestorNewPath + myPath.Substring(ancestorOldPath.Length));
            }

            // Unrelated tags are returned as the same instance.
            return this;
        }

        /// <summary>
        /// Creates a new tag that describes the capsule that results from replacing
        /// the last part of this tag's path with the specified name.
        /// </summary>
        /// <param name="newName">The new last part of the path, which is the target name.</param>
        /// <returns>The tag of this capsule with the new name.</returns>
        public CapsuleTag ReplaceTargetName(string newName)
        {
            if (string.Equals(this.TargetName, newName))
                return this;

            int lastDelimIndex = _targetPath.LastIndexOf(PathDelimiter);
            // Keeps everything up to and including the last '.', so only the final name changes.
            var newPath = lastDelimIndex > -1 ? _targetPath.Substring(0, lastDelimIndex + 1) + newName : newName;

            return new CapsuleTag(TargetType, newPath);
        }


        /// <summary>
        /// Creates a string that specifies the full path and type of the capsule described
        /// by this tag. The created string can be passed into the <see cref="NewFromStorableString"/>
        /// method to recreate this tag.
        /// </summary>
        /// <returns>The encoded string.</returns>
        public string ToStorableString()
        {
            // Produces, for example, "Action:Car.Drive[]". NewFromStorableString reverses this.
            return string.Format("{0}:{1}", TargetType, _targetPath);
        }

        public override string ToString()
        {
            return $"{GetType().Name} : {TargetType} \"{_targetPath}\"";
        }

        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;

            return this.Equals((CapsuleTag)other);
        }

        public bool Equals(CapsuleTag other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other == null) return false;

            // Paths are compared case-sensitively. GetHashCode must use the same two fields to
            // stay consistent.
            return TargetType == other.TargetType && _targetPath == other._targetPath;
        }

        public static bool operator ==(CapsuleTag c1, CapsuleTag c2)
        {
            // The casts to object avoid recursing into this operator.
            if ((object)c1 == null) return (object)c2 == null;
            return c1.Equals(c2);
        }

        public static bool operator !=(CapsuleTag c1, CapsuleTag c2)
        {
            return !(c1 == c2);
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 31 + TargetType.GetHashCode();
                hash = hash * 31 + _targetPath.GetHashCode();

                return hash;
            }
        }
    }
}
