/*
 * Carries an integer error code together with the exception that caused it.
 */
using System;

internal class WrapperException : Exception
{
    internal readonly int ErrorCode;
    internal readonly Exception Cause;

    public WrapperException(int errorCode, Exception cause)
    {
        ErrorCode = errorCode;
        Cause = cause;
    }
}
