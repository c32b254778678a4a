/*
 * Holds the assembly-wide LOCKED flag that the licence classes check before doing any work, and
 * clears it when given the matching key. UnLock encrypts a plain key with Rijndael and compares
 * the ciphertext, read as ASCII text, with a stored string. UnLockEncrypted compares an
 * already-encrypted key directly. Neither method sets the flag back, so once cleared it stays
 * clear for the process.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Norsavo.LicenceManager
{
    /// <summary>
    /// This class used internally to determine the lock state of the assmebly
    /// </summary>
    public class LicenseManagerLock
    {
        /// <summary>
        /// Starts locked; only the two unlock methods change it, and only to false.
        /// </summary>
        internal static bool LOCKED = true;

        /// <summary>
        /// Unlock the assembly
        /// </summary>
        /// <param name="key"></param>
        public static void UnLock(string key)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            RijndaelManaged aes = new RijndaelManaged();
            byte[] encrypted;
            ICryptoTransform cryptoTransform = aes.CreateEncryptor(encoding.GetBytes(""), encoding.GetBytes(new char[] { '\n', '^', (char)127, '"', '\0', 'y', ',', 's', '6', 'q', 'r', 'T', '\x0010', '+', 'p', '4' }));
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
            byte[] secret = encoding.GetBytes(key);
            cryptoStream.Write(secret, 0, secret.Length);
            // Pads and writes the last block, so ToArray returns the complete ciphertext.
            cryptoStream.FlushFinalBlock();
            encrypted = memoryStream.ToArray();
            // The ciphertext bytes become ASCII text so they can be compared with the stored
            // string.
            string enc = encoding.GetString(encrypted);
            // A key that does not match leaves LOCKED unchanged and raises no error.
            if (enc == "<encrypted-unlock-key>")
            {
                LicenseManagerLock.LOCKED = false;
            }
        }

        /// <summary>
        /// Unlock the assembly
        /// </summary>
        /// <param name="key"></param>
        public static void UnLockEncrypted(string key)
        {
            if (key == "<encrypted-unlock-key>")
            {
                LicenseManagerLock.LOCKED = false;
            }
        }
    }
}
