/*
 * Describes a runtime task that carries a settable run-configuration identifier and adapter and
 * can be aborted.
 */
using VentityModel.Adapter;

namespace VE_Primitives.Model
{
    public interface IRuntimeTaskBase
    {
        string RunConfigGuid { get; set; }
        IRuntimeAdapter Adapter { get; set; }
        void Abort();
    }
}
