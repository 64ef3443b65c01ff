namespace osu_common
{
    /// <summary>
    /// Grades from best to worst. Values up to D (7) have a grade image; F is a failed play and N
    /// means not played. Callers compare the values, so the order matters.
    /// </summary>
    internal enum Rankings
    {
        XH = 0,
        SH = 1,
        X = 2,
        S = 3,
        A = 4,
        B = 5,
        C = 6,
        D = 7,
        F = 8,
        N = 9
    }
}
