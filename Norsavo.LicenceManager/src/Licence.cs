/*
 * Builds and verifies licence keys made of four dash-separated groups of four characters.
 * GenerateDictionary returns a random ordering of the 36-character alphabet, and GenerateCheckSum
 * returns an odd target. GenerateLicence takes four of each; for every group it picks four 1-based
 * dictionary positions that add up to that group's checksum and emits the characters found there.
 * CheckLicence adds those positions back up and compares them with the checksums. All four public
 * methods throw while LicenseManagerLock.LOCKED is set, and the three generators lazily create the
 * shared static c_random that NextRandom draws from.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Norsavo.LicenceManager
{
    /// <summary>
    /// Class to manage and generate licence keys
    /// </summary>
    public class Licence
    {
        //The alphabet the licence key is generated from
        const string CHARACTERS = "abcdefghijklmnopqrstuvwxyz0123456789";
        //The boundaries for the checksums
        const int MINCHECKSUM = 25;
        const int MAXCHECKSUM = 50;
        //Global random variable
        static RandomNumberGenerator c_random;

        /// <summary>
        /// Random integer in the range [minValue, maxValue)
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        private static int NextRandom(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException("minValue");
            long range = (long)maxValue - minValue;
            // An empty range returns minValue without drawing; GenerateLicence relies on this for
            // each group's last character.
            if (range == 0) return minValue;

            byte[] buffer = new byte[4];
            // Rejection sampling: limit is the largest multiple of range not above 2^32, so every
            // residue is equally likely. For range 36, 2^32 % 36 is 4, limit is 4294967292, and
            // only the top four 32-bit values are redrawn.
            long limit = 0x100000000L - (0x100000000L % range);
            long value;
            do
            {
                c_random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            return (int)(minValue + value % range);
        }

        /// <summary>
        /// Generate a random dictionary
        /// </summary>
        /// <returns></returns>
        public static string GenerateDictionary()
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            if (c_random == null) c_random = RandomNumberGenerator.Create();
            string dic = "";
            string temp = Licence.CHARACTERS;
            // Each pass moves one randomly chosen character from temp to dic, so the result is a
            // permutation of all 36 characters with no repeats.
            while (dic.Length < Licence.CHARACTERS.Length)
            {
                // '#' is not in CHARACTERS, so it marks that no character has been chosen yet.
                char tochoose = '#';

                while (tochoose == '#')
                {
                    int rindex = NextRandom(0, temp.Length);
                    if (dic.IndexOf(temp[rindex]) == -1)
                    {
                        tochoose = temp[rindex];
                        // Removing the character shrinks the range of the next draw, so every draw
                        // lands on an unused character.
                        temp = temp.Remove(rindex, 1);
                    }
                }

                dic += tochoose.ToString();
            }


            return dic;
        }

        /// <summary>
        /// Generate a random checksum
        /// </summary>
        /// <returns></returns>
        public static int GenerateCheckSum()
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            if (c_random == null) c_random = RandomNumberGenerator.Create();
            // NextRandom yields 25 to 49, so doubling and adding one gives odd checksums from 51
            // to 99; for example, a draw of 30 gives 61.
            return NextRandom(Licence.MINCHECKSUM, Licence.MAXCHECKSUM) * 2 + 1;
        }

        /// <summary>
        /// Generate a licence
        /// </summary>
        /// <param name="dictionary1"></param>
        /// <param name="checksum1"></param>
        /// <param name="dictionary2"></param>
        /// <param name="checksum2"></param>
        /// <param name="dictionary3"></param>
        /// <param name="checksum3"></param>
        /// <param name="dictionary4"></param>
        /// <param name="checksum4"></param>
        /// <returns></returns>
        public static string GenerateLicence(string dictionary1, int checksum1, string dictionary2, int checksum2, string dictionary3, int checksum3, string dictionary4, int checksum4)
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            string licence = "";
            // Positions run from 1 to 36 and are read as choose - 1, so each dictionary must hold
            // at least 36 characters.
            string[] dictionary = new string[4] { dictionary1, dictionary2, dictionary3, dictionary4 };
            int[] checksums = new int[4] { checksum1, checksum2, checksum3, checksum4 };
            if (c_random == null) c_random = RandomNumberGenerator.Create();

            for (int index = 0; index < 4; index++)
            {
                int to_divide = checksums[index];
                for (int i = 0; i < 4; i++)
                {
                    // The lower bound is the remaining total divided by the characters still to
                    // place, so the remainder cannot outgrow what later characters can cover.
                    int max = to_divide / (4 - i);
                    // The exclusive upper bound keeps choose at 36 or below and leaves at least
                    // one for each later character. On the last character both bounds equal the
                    // remainder, so the four picks sum exactly to the checksum. For 61, the picks
                    // could be 20 (from 15–36), 13 (from 13–36), 14 (from 14–26), then a forced
                    // 14.
                    int choose = NextRandom(max, Math.Min(37, to_divide - (3 - i)));
                    // Uppercasing here is undone by the ToLower in CheckLicence.
                    licence += dictionary[index][choose - 1].ToString().ToUpper();
                    to_divide -= choose;
                }
                licence += "-";
            }


            // Removes the dash appended after the fourth group.
            return licence.TrimEnd("-".ToCharArray());
        }

        /// <summary>
        /// Check a licence
        /// </summary>
        /// <param name="licence"></param>
        /// <param name="dictionary1"></param>
        /// <param name="checksum1"></param>
        /// <param name="dictionary2"></param>
        /// <param name="checksum2"></param>
        /// <param name="dictionary3"></param>
        /// <param name="checksum3"></param>
        /// <param name="dictionary4"></param>
        /// <param name="checksum4"></param>
        /// <returns></returns>
        public static bool CheckLicence(string licence, string dictionary1, int checksum1, string dictionary2, int checksum2, string dictionary3, int checksum3, string dictionary4, int checksum4)
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            try
            {
                string[] dictionary = new string[4] { dictionary1, dictionary2, dictionary3, dictionary4 };
                int[] checksums = new int[4] { checksum1, checksum2, checksum3, checksum4 };
                string[] licparts = licence.Split("-".ToCharArray());
                // A valid key splits into exactly four groups of four characters.
                if (licparts.Length != 4) return false;
                for (int i = 0; i < 4; i++)
                {
                    string toparse = licparts[i].ToLower();
                    if (toparse.Length != 4) return false;

                    int sum = 0;
                    foreach (char c in toparse)
                    {
                        // A character missing from the dictionary adds 0, because IndexOf returns
                        // -1.
                        sum += dictionary[i].IndexOf(c) + 1;
                    }
                    if (sum != checksums[i]) return false;
                }

                return true;
            }
            catch
            {
                // Any exception, such as one from a null licence or a null dictionary, makes the
                // check return false instead of propagating.
                return false;
            }
        }
    }
}
