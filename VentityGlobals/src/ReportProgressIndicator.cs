/*
 * Holds mutable progress counters for a report run at three levels (entity types, all entities,
 * and entities of the current type), each with a derived fraction computed on read.
 */
namespace VentityGlobals
{
    public class ReportProgressIndicator
    {
        public bool Completed;

        public string CurrentEntityType;
        public int TotalEntityTypes;
        public int EntityTypesProcessed;

        /// <summary>
        /// A fraction, not a percentage: 3 of 4 processed gives 0.75, and a zero total gives 0
        /// instead of infinity or NaN.
        /// </summary>
        public double EntityTypesPercentProcessed => TotalEntityTypes == 0 ? 0 : (double)EntityTypesProcessed / TotalEntityTypes;

        public int TotalEntites;
        public int EntitesProcessed;
        public double EntitiesPercentProcessed => TotalEntites == 0 ? 0 : (double)EntitesProcessed / TotalEntites;

        public int TotalEntitesForType;
        public int EntitesForTypeProcessed;
        public double EntitiesForTypePercentProcessed => TotalEntitesForType == 0 ? 0 : (double)EntitesForTypeProcessed / TotalEntitesForType;
    }
}
