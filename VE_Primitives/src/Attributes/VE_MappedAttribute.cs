using VE_Primitives.Entity;

namespace VE_Primitives.Attributes
{
    /// <summary>
    /// class: VE_EntityAttribute_ConstrainedToMappedArray.
    /// Example:  
    /// Vensim example:
    /// Cell.region = {"unitcell1","unitcell2",unitcell3","unitcell4","cell1","cell2","cell3","cell4","outside"}
    ///
    ///We call this, mapping functions.      The numbers are thered in the array values.  
    /// When we query targeting an array, we're going across all the active collections of 
    /// a cell type we're querying - because the traditional use of an array is to access/iterate 
    /// thru all the indices.
    ///
    /// </summary>
    ///
    public class VE_MappedAttribute : VE_EntityAttribute
    {
        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public string MappedArrayReference { get; set; }

        public string MappedToVariableName { get; set; }

        /// <summary>
        /// A null initial value, so the value stays empty until it is set.
        /// </summary>
        public VE_MappedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename) : base(owner, attributeIndex, attributename, null)
        {

        }
    }
}
