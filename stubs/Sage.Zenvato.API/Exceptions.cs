/*
 * Stand-in for the Zenvato API's exceptions (Sage.Zenvato.API.Exceptions).
 */
using System;

namespace Sage.Zenvato.API.Exceptions
{
    public class ZenvatoException : Exception
    {
        public ZenvatoException(string message) : base(message) { }
    }

    public class ApplicationIdentifierExpiredException : ZenvatoException
    {
        public ApplicationIdentifierExpiredException(string message) : base(message) { }
    }

    public class ApplicationIdentifierRejectedException : ZenvatoException
    {
        public ApplicationIdentifierRejectedException(string message) : base(message) { }
    }

    public class AuthorizationException : ZenvatoException
    {
        public AuthorizationException(string message) : base(message) { }
    }
}
