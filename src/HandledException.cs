/*
 * Declares an exception type that adds nothing to Exception.
 */
using System;

internal class HandledException : Exception
{
}
