namespace VentityGlobals
{
    /// <summary>
    /// How a lookup table is read: a point, a point with extrapolation or a check, or a whole
    /// range (area, worst and best).
    /// </summary>
    public enum TableMode
    {
        Extrapolate,
        Inverted,
        LimitCheck,
        Slope,
        Backwards,
        Forwards,
        Area,
        AreaLimitCheck,
        Worst,
        WorstLimitCheck,
        Best,
        BestLimitCheck
    }
}
