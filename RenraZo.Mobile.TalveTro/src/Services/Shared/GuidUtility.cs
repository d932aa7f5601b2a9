using System;
using System.Security.Cryptography;
using System.Text;

namespace RenraZo.Mobile.TalveTro.Services.Shared
{
    /// <summary>
    /// Builds name-based UUIDs (version 3 or 5): the same namespace, name and version always give
    /// the same Guid, so results are stable across runs and devices.
    /// </summary>
    public class GuidUtility
    {
        /// <param name="name">The name (within that namespace).</param>
        /// <returns>A UUID derived from the namespace and name.</returns>
        public static Guid GetDeterministicGuid(string name)
        {
            // Always a version 5 UUID in one fixed namespace, so equal names map to equal Guids
            // and can serve as stable keys.
            return Create(Guid.Empty, name);
        }

        /// <param name="name">The name (within that namespace).</param>
        /// <param name="namespaceId">The ID of the namespace.</param>
        /// <returns>A UUID derived from the namespace and name.</returns>
        public static Guid Create(Guid namespaceId, string name)
        {
            return Create(namespaceId, name, 5);
        }

        /// <param name="name">The name (within that namespace).</param>
        /// <param name="namespaceId">The ID of the namespace.</param>
        /// <param name="version">The version number of the UUID to create; this value must be either
        /// 3 (for MD5 hashing) or 5 (for SHA-1 hashing).</param>
        /// <returns>A UUID derived from the namespace and name.</returns>
        public static Guid Create(Guid namespaceId, string name, int version)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (version != 3 && version != 5)
                throw new ArgumentOutOfRangeException("version", version, "version must be either 3 or 5.");

            // convert the name to a sequence of octets (as defined by the standard or conventions of its namespace) (step 3)
            // ASSUME: UTF-8 encoding is always appropriate
            return Create(namespaceId, Encoding.UTF8.GetBytes(name), version);
        }

        /// <param name="nameBytes">The name (within that namespace).</param>
        /// <param name="namespaceId">The ID of the namespace.</param>
        /// <param name="version">The version number of the UUID to create; this value must be either
        /// 3 (for MD5 hashing) or 5 (for SHA-1 hashing).</param>
        /// <returns>A UUID derived from the namespace and name.</returns>
        public static Guid Create(Guid namespaceId, byte[] nameBytes, int version)
        {
            if (nameBytes == null)
                throw new ArgumentNullException("nameBytes");

            if (version != 3 && version != 5)
                throw new ArgumentOutOfRangeException("version", version, "version must be either 3 or 5.");

            // get the bytes in network byte order
            byte[] _namespaceBytes = namespaceId.ToByteArray();
            // Guid.ToByteArray stores the first three fields little-endian, while the hash must
            // see the big-endian form. Skipping this swap gives Guids that differ from other
            // implementations of the standard.
            SwapByteOrder(_namespaceBytes);

            byte[] hash;
            // Version is already limited to 3 or 5, so anything other than 3 selects SHA-1.
            using (var scope = version == 3 ? MD5.Create() : (HashAlgorithm)SHA1.Create())
            {
                // compute the hash of the name space ID concatenated with the name (step 4)
                scope.TransformBlock(_namespaceBytes, 0, _namespaceBytes.Length, null, 0);
                // The earlier TransformBlock only feeds the namespace bytes into the hash. Hash
                // can be read only after this final call.
                scope.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = scope.Hash;
            }

            // most bytes from the hash are copied straight to the bytes of the new GUID (steps 5-7, 9, 11-12)
            byte[] newGuid = new byte[16];
            // MD5 yields 16 bytes and SHA-1 yields 20; only the first 16 are used.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // set the four most significant bits (bits 12 through 15) of the time_hi_and_version field to the appropriate 4-bit version number from Section 4.1.3 (step 8)
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (version << 4));

            // set the two most significant bits (bits 6 and 7) of the clock_seq_hi_and_reserved to zero and one, respectively (step 10)
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);

            // convert the resulting UUID to local byte order (step 13)
            SwapByteOrder(newGuid);
            // Swapped back because the Guid constructor reads the first three fields
            // little-endian.
            return new Guid(newGuid);
        }

        /// <summary>
        /// The namespace for fully-qualified domain names (from RFC 4122, Appendix C).
        /// </summary>
        public static readonly Guid DnsNamespace = new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8");

        /// <summary>
        /// The namespace for URLs (from RFC 4122, Appendix C).
        /// </summary>
        public static readonly Guid UrlNamespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        /// <summary>
        /// The namespace for ISO OIDs (from RFC 4122, Appendix C).
        /// </summary>
        public static readonly Guid IsoOidNamespace = new Guid("6ba7b812-9dad-11d1-80b4-00c04fd430c8");

        // Converts a GUID (expressed as a byte array) to/from network order (MSB-first).
        static void SwapByteOrder(byte[] guid)
        {
            // Reverses the 4-byte first field, then the two 2-byte fields. Bytes 8-15 are stored
            // in order already.
            SwapBytes(guid, 0, 3);
            SwapBytes(guid, 1, 2);
            SwapBytes(guid, 4, 5);
            SwapBytes(guid, 6, 7);
        }

        static void SwapBytes(byte[] guid, int left, int right)
        {
            byte temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }
    }
}
