/*
 * Exception with a fixed message for when no internet connection is available.
 */
using System;

namespace NorvoTro.Exceptions
{
    public class NoInternetException : Exception
    {
        public NoInternetException() : base("No internet connection!") { }
    }
}
