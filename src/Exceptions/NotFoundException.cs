/*
 * Exception for a 404 response that keeps the URL; a given message replaces the default 404 text.
 */
using System;

namespace NorvoTro.Exceptions
{
    public class NotFoundException : Exception
    {
        public readonly string Url;

        public NotFoundException(string url, string message = null) : base(message ?? $"Server of {url} responded with 404") { Url = url; }
    }
}
