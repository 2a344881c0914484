namespace VE_Primitives
{
    /// <summary>
    /// State of an item in a process list. Initial and Available items can be sampled; InQueue and
    /// Waiting ones cannot.
    /// </summary>
    public enum ProcessListStatus { Initial, Available, InQueue, Waiting }
}
