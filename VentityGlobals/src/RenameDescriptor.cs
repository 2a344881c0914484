using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    /// <summary>
    /// Provides information about item (eg. Entity Type, Component, Attribute, etc) renaming
    /// event. With this information we can determine which items have been renamed within a model
    /// so that we may update database entries with the new names.
    /// </summary>
    public struct RenameDescriptor
    {
        /// <summary>
        /// Tag of the capsule that contains the renamed item.
        /// </summary>
        public CapsuleTag ParentTag { get; private set; }

        public ModelTreeNodeType ItemType { get; private set; }

        /// <summary>
        /// The name the item has before it was renamed. This property should not be
        /// used to find a specific capsule. Use <see cref="OldTag"/> instead.
        /// </summary>
        public string OldName { get; private set; }

        /// <summary>
        /// The name the item will have after being renamed. This property should not be
        /// used to find a specific capsule. Use <see cref="NewTag"/> instead.
        /// </summary>
        public string NewName { get; private set; }

        /// <summary>
        /// The tag for the item as it exists before being renamed.
        /// </summary>
        public CapsuleTag OldTag { get; private set; }

        /// <summary>
        /// The tag for the item as it exists after being renamed.
        /// </summary>
        public CapsuleTag NewTag { get; private set; }

        /// <summary>
        /// The tags are optional and stay null when omitted. ToFullString prints them as
        /// &lt;null&gt;.
        /// </summary>
        public RenameDescriptor(CapsuleTag parentTag, ModelTreeNodeType itemType, string oldName,
                                string newName, CapsuleTag oldTag = null, CapsuleTag newTag = null) : this()
        {
            ParentTag = parentTag;
            ItemType = itemType;
            OldName = oldName;
            NewName = newName;
            OldTag = oldTag;
            NewTag = newTag;
        }

        public override string ToString()
        {
            return $"Rename {this.ItemType} \"{this.OldName}\" to \"{this.NewName}\"";
        }

        /// <summary>
        /// A multi-line dump for diagnostics. It is not meant to be parsed back.
        /// </summary>
        public string ToFullString()
        {
            System.Func<CapsuleTag, string> tagStr = tag =>
                tag != null ? tag.ToStorableString() : "<null>";

            var str = new System.Text.StringBuilder();

            str.AppendLine("RenameDescriptor {");
            str.AppendLine("  ParentTag = " + tagStr(ParentTag));
            str.AppendLine("   ItemType = " + ItemType);
            str.AppendLine("    OldName = " + OldName);
            str.AppendLine("    NewName = " + NewName);
            str.AppendLine("     OldTag = " + tagStr(OldTag));
            str.AppendLine("     NewTag = " + tagStr(NewTag));
            str.AppendLine("}");

            return str.ToString();
        }
    }
}
