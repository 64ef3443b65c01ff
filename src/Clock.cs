/// <summary>
/// A value kept behind accessors: the current audio time, the user's permissions and the like are
/// held as a Clock and read back through Read. It converts to and from its value implicitly, so it
/// also takes part in arithmetic and comparisons as the value itself.
/// </summary>
internal struct Clock<T>
{
    private readonly T value;

    private Clock(T value)
    {
        this.value = value;
    }

    internal static T Read(Clock<T> clock)
    {
        return clock.value;
    }

    internal static Clock<T> From(T value)
    {
        return new Clock<T>(value);
    }

    public static implicit operator T(Clock<T> clock)
    {
        return clock.value;
    }

    public static implicit operator Clock<T>(T value)
    {
        return new Clock<T>(value);
    }
}
