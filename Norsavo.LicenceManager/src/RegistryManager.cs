using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Collections;

namespace Norsavo.LicenceManager
{
    /// <summary>
    /// Class to manage (set/remove) registry values
    /// </summary>
    public class RegistryManager
    {
        private RegistryKey c_master;
        private string[][] c_dictionary;
        private int[] c_checksums;
        private int c_order;
        private string c_key = "58b018d32d8f57e1df9023d1f3f84476";//Encryption key
        private string c_iv = "\n^\x007f\"\0y,s6qrT\x0010+p4";//Encryption iv

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="masterkey"></param>
        /// <param name="dictionary"></param>
        /// <param name="checksums"></param>
        /// <param name="order"></param>
        public RegistryManager(string masterkey, string[][] dictionary, int[] checksums, int order)
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            this.c_master = Registry.CurrentUser.CreateSubKey(masterkey);
            this.c_dictionary = dictionary;
            this.c_checksums = checksums;
            this.c_order = order;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="masterkey"></param>
        public RegistryManager(string masterkey)
        {
            if (LicenseManagerLock.LOCKED) throw new InvalidOperationException("The LicenceManager assembly is locked. Please unlock the assembly before using it.");

            this.c_master = Registry.CurrentUser.CreateSubKey(masterkey);
        }
        /// <summary>
        /// Set a specific string registry value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetValue(string key, string value)
        {
            this.c_master.SetValue(key, value);
        }

        /// <summary>
        /// Read a specific string registry value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            object t = this.c_master.GetValue(key);
            if (t != null) return t.ToString();

            return "";
        }

        /// <summary>
        /// Read a specific string registry value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key, string def)
        {
            object t = this.c_master.GetValue(key);
            if (t != null) return t.ToString();

            return def;
        }

        /// <summary>
        /// Read a specific bool registry value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public bool GetBoolValue(string key, bool def)
        {
            string ret = GetValue(key);
            if (ret.ToLower() == "true") return true;
            if (ret.ToLower() == "false") return false;

            return def;
        }

        /// <summary>
        /// Read a specific int value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public int GetIntValue(string key, int def)
        {
            string ret = this.GetValue(key);
            int r = def;
            if (ret != "")
            {
                try
                {
                    r = int.Parse(ret);
                }
                catch
                {
                }
            }

            return r;
        }

        /// <summary>
        /// Add an item to one of the recently opened categories of items (i.e recent documents)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        public void SetRecent(string type, string value)
        {
            RegistryKey rk = this.c_master.CreateSubKey(type);
            rk.SetValue(value, DateTime.Now.ToString());

            //Cleanout old ones
            if (rk.ValueCount > 99)
            {
                string[] torev = this.GetOrderedNames(rk);
                for (int i = 99; i < torev.Length; i++)
                {
                    rk.DeleteValue(torev[i], true);
                }
            }
            rk.Close();
        }

        /// <summary>
        /// Remove recent item from one of the recently lists of items
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        public void RemoveRecent(string type, string name)
        {
            RegistryKey rk = this.c_master.CreateSubKey(type);
            rk.DeleteValue(name, false);
            rk.Close();
        }

        /// <summary>
        /// Clear all the items from one of the recently lists of items
        /// </summary>
        /// <param name="type"></param>
        public void ClearRecent(string type)
        {
            this.c_master.DeleteSubKey(type, false);
        }

        /// <summary>
        /// Get the lst of recently opened items
        /// </summary>
        /// <param name="type"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string[] GetRecent(string type, int count)
        {
            RegistryKey rk = this.c_master.OpenSubKey(type);
            string[] values = this.GetOrderedNames(rk);
            if (rk != null) rk.Close();
            if (values == null) return null;
            if (values.Length <= count) return values;

            string[] ret = new string[count];
            Array.Copy(values, 0, ret, 0, count);

            return ret;
        }

        private string[] GetOrderedNames(RegistryKey key)
        {
            if (key == null) return null;
            string[] names = key.GetValueNames();

            //Order the ValueNames
            ArrayList a = new ArrayList();
            foreach (string s in names)
            {
                a.Add(DateTime.Parse(key.GetValue(s).ToString()));
            }
            DateTime[] t = (DateTime[])a.ToArray(typeof(DateTime));
            Array.Sort(t, names);
            Array.Reverse(names);

            return names;
        }

        /// <summary>
        /// Check is a license exists (Requires that GenerateDictionary was called before)
        /// </summary>
        /// <returns></returns>
        public bool CheckLicense()
        {
            if (c_master == null) return false;
            object l = c_master.GetValue("LicenseKey");
            byte[] e = l as byte[];
            if (e == null) return false;

            ASCIIEncoding encoding = new ASCIIEncoding();
            RijndaelManaged aes = new RijndaelManaged();
            byte[] key = encoding.GetBytes(c_key);
            byte[] iv = encoding.GetBytes(c_iv);
            ICryptoTransform decryptor = aes.CreateDecryptor(key, iv);
            byte[] enc = e;
            MemoryStream memEnc = new MemoryStream(enc);
            CryptoStream csEnc = new CryptoStream(memEnc, decryptor, CryptoStreamMode.Read);
            byte[] encoded = new byte[enc.Length];
            csEnc.Read(encoded, 0, encoded.Length);

            string key_to_parse = encoding.GetString(encoded).Trim("\0".ToCharArray());

            return this.CheckLicense(key_to_parse);
        }

        /// <summary>
        /// Check a specific license (Requires that GenerateDictionary was called before)
        /// </summary>
        /// <returns></returns>
        public bool CheckLicense(string license)
        {
            if (c_order.ToString().IndexOf("1") == -1 || c_order.ToString().IndexOf("2") == -1 || c_order.ToString().IndexOf("3") == -1 || c_order.ToString().IndexOf("4") == -1 || c_dictionary == null || c_checksums == null) return false;
            bool chk = false;
            try
            {
                string dictionary1 = this.GetDic(c_order.ToString().IndexOf("1"));
                string dictionary2 = this.GetDic(c_order.ToString().IndexOf("2"));
                string dictionary3 = this.GetDic(c_order.ToString().IndexOf("3"));
                string dictionary4 = this.GetDic(c_order.ToString().IndexOf("4"));

                int checksum1 = c_checksums[c_order.ToString().IndexOf("1")];
                int checksum2 = c_checksums[c_order.ToString().IndexOf("2")];
                int checksum3 = c_checksums[c_order.ToString().IndexOf("3")];
                int checksum4 = c_checksums[c_order.ToString().IndexOf("4")];

                chk = Licence.CheckLicence(license, dictionary1, checksum1, dictionary2, checksum2, dictionary3, checksum3, dictionary4, checksum4);
            }
            catch
            {
            }

            return chk;
        }

        /// <summary>
        /// Get Dictionary from 2 dimensional table base on index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetDic(int index)
        {
            string dic = "";
            try
            {
                for (int i = 0; i < 36; i++)
                {
                    dic += c_dictionary[i][index];
                }
            }
            catch
            {
            }

            return dic;
        }

        /// <summary>
        /// Set the key to registry
        /// </summary>
        /// <param name="license"></param>
        public void SetLicense(string license)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            RijndaelManaged aes = new RijndaelManaged();

            byte[] clear;
            byte[] key = encoding.GetBytes(c_key);
            byte[] iv = encoding.GetBytes(c_iv);
            byte[] encrypted;

            ICryptoTransform encryptor = aes.CreateEncryptor(key, iv);

            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream encStream = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

            clear = encoding.GetBytes(license);

            encStream.Write(clear, 0, clear.Length);
            encStream.FlushFinalBlock();

            encrypted = msEncrypt.ToArray();
            c_master.SetValue("LicenseKey", encrypted);
        }


    }
}
