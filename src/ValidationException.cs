/// <summary>
/// Exception type that can only be built with a parameterless constructor, so it sets no message or
/// inner exception.
/// </summary>
internal class ValidationException : System.Exception
{
    public ValidationException() { }
}
