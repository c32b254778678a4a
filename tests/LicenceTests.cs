/*
 * Exercises the Norsavo.LicenceManager library: the lock that gates it, generating and checking
 * keys, and RegistryManager's settings, recent lists and stored licence. The constructor unlocks
 * the library and builds four dictionary and checksum pairs. Key, Check and Changed all use those
 * pairs, and xUnit gives each test a fresh instance with its own set. The refusal test runs in a
 * separate AppDomain, so the unlock performed here does not reach it.
 */
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Norsavo.LicenceManager;
using Xunit;

namespace Norsavo.RapidSitemaps.Tests
{
	/// <summary>
	/// The licence library, L1 to L4. The dictionaries here are the tests' own.
	/// </summary>
	public class LicenceTests
	{
		/// <summary>
		/// Runs in a fresh application domain, where the library has not been opened.
		/// </summary>
		public class LockedDomain : MarshalByRefObject
		{
			/// <summary>
			/// Each call that throws InvalidOperationException adds one word, so the expected
			/// string names exactly the refused calls; "still" shows that a wrong unlock key leaves
			/// the library locked.
			/// </summary>
			public string Refusals()
			{
				string refused = "";
				try { Licence.GenerateDictionary(); } catch (InvalidOperationException) { refused += "dictionary "; }
				try { Licence.GenerateCheckSum(); } catch (InvalidOperationException) { refused += "checksum "; }
				try { new RegistryManager(@"Software\Norsavo\LicenceTests"); } catch (InvalidOperationException) { refused += "registry "; }
				LicenseManagerLock.UnLockEncrypted("not the key");
				try { Licence.GenerateDictionary(); } catch (InvalidOperationException) { refused += "still"; }
				return refused;
			}
		}

		/// <summary>
		/// Index d holds dictionary d and its checksum, and every library call takes the four pairs
		/// in order 0 to 3.
		/// </summary>
		string[] c_dictionaries = new string[4];
		int[] c_checksums = new int[4];

		public LicenceTests()
		{
			// Must run before any generation call, because a locked library throws
			// InvalidOperationException, as LockedDomain shows.
			LicenseManagerLock.UnLockEncrypted("<encrypted-unlock-key>");
			for (int i = 0; i < 4; i++)
			{
				c_dictionaries[i] = Licence.GenerateDictionary();
				c_checksums[i] = Licence.GenerateCheckSum();
			}
		}

		string Key()
		{
			return Licence.GenerateLicence(c_dictionaries[0], c_checksums[0], c_dictionaries[1], c_checksums[1], c_dictionaries[2], c_checksums[2], c_dictionaries[3], c_checksums[3]);
		}

		bool Check(string key)
		{
			return Licence.CheckLicence(key, c_dictionaries[0], c_checksums[0], c_dictionaries[1], c_checksums[1], c_dictionaries[2], c_checksums[2], c_dictionaries[3], c_checksums[3]);
		}

		/// <summary>
		/// A key with one letter moved to its neighbour in the dictionary: the checksum breaks.
		/// </summary>
		string Changed(string key)
		{
			// The key is upper case, so its first character is lowercased before the lookup. Index
			// 0 takes its neighbour at 1 and any other index takes the one before it, so a letter
			// at index 5 becomes the one at 4.
			char first = char.ToLower(key[0]);
			int index = c_dictionaries[0].IndexOf(first);
			char other = c_dictionaries[0][index == 0 ? 1 : index - 1];
			return char.ToUpper(other) + key.Substring(1);
		}

		[Fact]
		public void EveryCallIsRefusedUntilTheLibraryIsOpened()
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = System.IO.Path.GetDirectoryName(typeof(LockedDomain).Assembly.Location);
			// A separate domain has its own static state, so it starts with the library still
			// locked.
			AppDomain domain = AppDomain.CreateDomain("locked", null, setup);
			try
			{
				// Because LockedDomain derives from MarshalByRefObject, Refusals runs inside the
				// new domain and only its string comes back.
				LockedDomain locked = (LockedDomain)domain.CreateInstanceAndUnwrap(typeof(LockedDomain).Assembly.FullName, typeof(LockedDomain).FullName);
				Assert.Equal("dictionary checksum registry still", locked.Refusals());
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void AGeneratedKeyChecksAndAChangedOneFails()
		{
			// Expects 36 distinct characters, one per A-Z0-9 symbol a key can contain, and an odd
			// checksum from 51 to 99.
			Assert.Equal(36, new System.Collections.Generic.HashSet<char>(c_dictionaries[0]).Count);
			Assert.True(c_checksums[0] % 2 == 1 && c_checksums[0] >= 51 && c_checksums[0] <= 99);
			string key = Key();
			// Keys are four hyphen-joined groups of four, and Check ignores case; dropping the
			// first group or passing null must fail rather than throw.
			Assert.Matches("^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$", key);
			Assert.True(Check(key));
			Assert.True(Check(key.ToLower()));
			Assert.False(Check(Changed(key)));
			Assert.False(Check(key.Substring(5)));
			Assert.False(Check(null));
		}

		[Fact]
		public void SettingsAndRecentListsAreKeptInTheRegistry()
		{
			RegistryManager registry = new RegistryManager(@"Software\Norsavo\LicenceTests\Settings");
			registry.SetValue("Name", "value");
			registry.SetValue("Flag", "True");
			registry.SetValue("Count", "12");
			registry.SetValue("Bad", "twelve");
			Assert.Equal("value", registry.GetValue("Name"));
			Assert.Equal("", registry.GetValue("Missing"));
			Assert.Equal("default", registry.GetValue("Missing", "default"));
			Assert.True(registry.GetBoolValue("Flag", false));
			Assert.True(registry.GetBoolValue("Name", true));
			Assert.Equal(12, registry.GetIntValue("Count", 0));
			Assert.Equal(7, registry.GetIntValue("Bad", 7));

			// An empty recent list reads back as null, not as an empty array.
			Assert.Null(registry.GetRecent("Recent", 10));
			registry.SetRecent("Recent", "older");
			// The pause of over a second separates the two writes in time, and the next assertion
			// expects the later entry first.
			Thread.Sleep(1100);
			registry.SetRecent("Recent", "newer");
			Assert.Equal(new string[] { "newer", "older" }, registry.GetRecent("Recent", 10));
			Assert.Equal(new string[] { "newer" }, registry.GetRecent("Recent", 1));
			registry.RemoveRecent("Recent", "newer");
			Assert.Equal(new string[] { "older" }, registry.GetRecent("Recent", 10));
			for (int i = 0; i < 101; i++)
				registry.SetRecent("Recent", "site" + i);
			// After 102 distinct entries, a request for 200 still returns only 99.
			Assert.Equal(99, registry.GetRecent("Recent", 200).Length);
			registry.ClearRecent("Recent");
			Assert.Null(registry.GetRecent("Recent", 10));
		}

		[Fact]
		public void ALicenceIsStoredEncryptedAndChecked()
		{
			// Row i holds the i-th character of each of the four dictionaries, so table[2][3] is
			// the third character of dictionary 3.
			string[][] table = new string[36][];
			for (int i = 0; i < 36; i++)
			{
				table[i] = new string[4];
				for (int d = 0; d < 4; d++)
					table[i][d] = c_dictionaries[d][i].ToString();
			}
			string path = @"Software\Norsavo\LicenceTests\Licence";
			// A stored licence reads back only with the same final argument: below, a manager
			// built with 1243, or with the path alone, fails to check it.
			RegistryManager registry = new RegistryManager(path, table, c_checksums, 1234);
			string key = Key();
			Assert.True(registry.CheckLicense(key));
			// Checking a key stores nothing, so nothing is stored yet and the no-argument check
			// fails.
			Assert.False(registry.CheckLicense());

			registry.SetLicense(key);
			byte[] stored = (byte[])Registry.CurrentUser.OpenSubKey(path).GetValue("LicenseKey");
			// The stored bytes, read as ASCII, must not contain the plain key.
			Assert.DoesNotContain(key, Encoding.ASCII.GetString(stored));
			Assert.True(registry.CheckLicense());
			Assert.False(new RegistryManager(path).CheckLicense());
			Assert.False(new RegistryManager(path, table, c_checksums, 1243).CheckLicense());

			// SetLicense replaces the stored licence even with a key that fails the check.
			registry.SetLicense(Changed(key));
			Assert.False(registry.CheckLicense());
		}
	}
}
