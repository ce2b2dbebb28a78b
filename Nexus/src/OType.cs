namespace Nexus
{
    /// <summary>
    /// Statistic that FrameStatistics computes for a variable over a heat.
    /// </summary>
    public enum OType
    {
        Nothing,
        Average,
        AvgOff,
        AvgOn,
        CustomFoamySlagPercent,
        Delta,
        ElapsedMinutes,
        First,
        IntegratorOn,
        Last,
        Last20PercentAvgOn,
        LastNotNegative,
        LastNotNull,
        LastNotZero,
        LastNotZeroBeforeReset,
        MaxOn,
        MinOn,
        ReserveOnly,
        StandardDeviationOn,
        TimeFirst,
        TimeLast
    }
}
