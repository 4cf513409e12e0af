/*
 * Exception for a denied request that keeps the URL and names it in the message.
 */
using System;

namespace NorvoTro.Exceptions
{
    public class ForbiddenException : Exception
    {
        public readonly string Url;

        public ForbiddenException(string url) : base($"Access to {url} was denied") { Url = url; }
    }
}
