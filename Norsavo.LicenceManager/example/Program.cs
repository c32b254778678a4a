using System;
using Norsavo.LicenceManager;

namespace Norsavo.LicenceManager.Example
{
	/// <summary>
	/// The licence library's own calls: open the lock, make four dictionaries and checksums,
	/// generate a key from them, check it, and see a changed key fail.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			// Every call is refused until the program opens the library, as Rapid Sitemaps does.
			LicenseManagerLock.UnLockEncrypted("<encrypted-unlock-key>");

			string[] dictionaries = new string[4];
			int[] checksums = new int[4];
			for (int i = 0; i < 4; i++)
			{
				dictionaries[i] = Licence.GenerateDictionary();
				checksums[i] = Licence.GenerateCheckSum();
				Console.WriteLine("Dictionary " + (i + 1) + ": " + dictionaries[i] + "  checksum " + checksums[i]);
			}

			string key = Licence.GenerateLicence(dictionaries[0], checksums[0], dictionaries[1], checksums[1], dictionaries[2], checksums[2], dictionaries[3], checksums[3]);
			Console.WriteLine("Key: " + key + " checks " + Licence.CheckLicence(key, dictionaries[0], checksums[0], dictionaries[1], checksums[1], dictionaries[2], checksums[2], dictionaries[3], checksums[3]));

			// Moving the first letter to its neighbour in the dictionary breaks the checksum.
			int index = dictionaries[0].IndexOf(char.ToLower(key[0]));
			string changed = char.ToUpper(dictionaries[0][index == 0 ? 1 : index - 1]) + key.Substring(1);
			Console.WriteLine("Key: " + changed + " checks " + Licence.CheckLicence(changed, dictionaries[0], checksums[0], dictionaries[1], checksums[1], dictionaries[2], checksums[2], dictionaries[3], checksums[3]));
		}
	}
}
