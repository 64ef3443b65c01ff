/// <summary>
/// Exception carrying a message; ToString is overridden to return a Module1 lookup instead of the
/// default exception text.
/// </summary>
public class FilterException : System.Exception
{
	public FilterException(string message) : base(message)
	{
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public override string ToString()
	{
		return Module1.rw<string>(1009035786);
	}
}
