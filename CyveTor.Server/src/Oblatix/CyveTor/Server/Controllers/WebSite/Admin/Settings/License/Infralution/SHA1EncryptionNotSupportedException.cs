/*
 * Exception type that license handling raises when a license uses SHA1 encryption, offering the
 * usual constructors for a message and an inner cause.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License.Infralution
{
    public class SHA1EncryptionNotSupportedException : Exception
    {
        public SHA1EncryptionNotSupportedException() { }
        public SHA1EncryptionNotSupportedException(string message) : base(message) { }
        public SHA1EncryptionNotSupportedException(string message, Exception inner) : base(message, inner) { }
    }
}
