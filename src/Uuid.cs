using System;
using System.Security.Cryptography;
using System.Text;

namespace BackSync
{
    public static class Uuid
    {
        /// <summary>
        /// A name-based UUID, version 5 (SHA-1), as RFC 4122 section 4.3 defines it.
        /// </summary>
        public static Guid NewUuid(Guid ns, string name)
        {
            var nsBytes = ns.ToByteArray();
            SwapByteOrder(nsBytes);
            var nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                sha1.TransformBlock(nsBytes, 0, nsBytes.Length, null, 0);
                sha1.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = sha1.Hash;
            }
            var uuid = new byte[16];
            Array.Copy(hash, uuid, 16);
            uuid[6] = (byte)((uuid[6] & 0x0F) | 0x50);
            uuid[8] = (byte)((uuid[8] & 0x3F) | 0x80);
            SwapByteOrder(uuid);
            return new Guid(uuid);
        }

        /// <summary>
        /// Guid keeps its first three fields little-endian; the RFC works in network order.
        /// </summary>
        private static void SwapByteOrder(byte[] guid)
        {
            Array.Reverse(guid, 0, 4);
            Array.Reverse(guid, 4, 2);
            Array.Reverse(guid, 6, 2);
        }
    }
}
