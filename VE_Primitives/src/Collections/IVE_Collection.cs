namespace VE_Primitives.Collections
{
    /// <summary>
    /// Marks the collection types, whatever their member type.
    /// </summary>
    public interface IVE_Collection
    {
    }
}
