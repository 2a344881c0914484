namespace VentityGlobals
{
    /// <summary>
    /// How raw data points fill the model's time slices. The Raw* names are the same four values
    /// under the names the data variables use.
    /// </summary>
    public enum DataInterpolationType
    {
        Backwards,
        Forwards,
        Straight,
        Raw,
        RawBackwardInterpolated = Backwards,
        RawForwardInterpolated = Forwards,
        StraightLineInterpolated = Straight,
        RawRaw = Raw
    }
}
