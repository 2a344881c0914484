/*
 * Declares one parameterless Reset method with no return value for implementing types to provide.
 */
namespace VE_Primitives.Variables
{
    public interface IReferenceReset
    {
        void Reset();
    }
}
