/*
 * Turns a string into a Guid by hashing its Encoding.Default bytes with MD5, so equal strings give
 * equal Guids.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RenraZo.Mobile.TalveTro.Services.Shared
{
    public static class GuidUtility
    {
        public static Guid GetDeterministicGuid(string input)
        {
            var provider = new MD5CryptoServiceProvider();
            var inputBytes = Encoding.Default.GetBytes(input);
            var hashBytes = provider.ComputeHash(inputBytes);

            // An MD5 hash is exactly 16 bytes, which is the length the Guid byte-array constructor
            // requires.
            return new Guid(hashBytes);
        }
    }
}
