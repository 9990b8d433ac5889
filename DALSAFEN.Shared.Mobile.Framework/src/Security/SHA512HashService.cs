/*
 * Hashes a string with SHA-512 over its UTF-8 bytes and returns the 64-byte digest as Base64,
 * which is always 88 characters long; a null input makes the encoding call throw.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DALSAFEN.Shared.Mobile.Framework.Common.Security;

namespace DALSAFEN.Shared.Mobile.Framework.Security
{
    /// <summary>
    /// Concrete hash implementation using SHA512 cryptography
    /// </summary>
    internal class SHA512HashService : IHashService
    {
        /// <inheritdoc/>
        public string Hash(string value)
        {
            using (var hash = SHA512.Create())
            {
                return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }
    }
}
