/*
 * Holds the password items and stores them as XML encrypted with DES, using a key derived from the
 * user's password. Deserialize is the entry point. On first use it creates an empty encrypted
 * file, and it then decrypts and parses the file. It keeps the password on the returned object so
 * that a later Serialize encrypts with the same key. A wrong password normally shows up as an
 * exception from the decryptor or from the XML parser.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace WM_Passwords
{
    [Serializable]
    public class PasswordList
    {
        /// <summary>
        /// The password has no public getter, so XmlSerializer never writes it into the file.
        /// </summary>
        private string password = String.Empty;
        private static byte[] Salt =
        { 
				0x00, 
				0x00, 
				0x00, 
				0x00, 
				0x00, 
				0x00,
				0x00, 
				0x00, 
				0x00, 
				0x00, 
				0x00,
                0x00,
                0x00
			};

        public string Password { set { password = value; } }
        public List<PwdItem> Items { get; set; }

        public void Serialize(string passwordFile)
        {   // Create directory if not exists
            FileInfo fi = new FileInfo(passwordFile);
            if (!fi.Directory.Exists) Directory.CreateDirectory(fi.Directory.FullName);
            // The same derived string supplies both Key and IV as ASCII bytes, and DES accepts
            // only 8 bytes for each. Deserialize must derive them identically, or the file cannot
            // be read back.
            string key = LanlaTor.Utilities.Utils.CreateDesKey(password);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            cryptoProvider.Key = System.Text.Encoding.ASCII.GetBytes(key);
            cryptoProvider.IV = System.Text.Encoding.ASCII.GetBytes(key);

            // File.Create truncates any old file. The CryptoStream is disposed first, which writes
            // the final padded block before the file stream closes.
            using (FileStream fileStream = File.Create(passwordFile))
            {
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PasswordList), "PasswordList");
                    serializer.Serialize(cryptoStream, this);
                }
            }
        }

        public static PasswordList Deserialize(string password, string passwordFile)
        {
            // On first use an empty list is encrypted with the password just typed, so that
            // password becomes the file's password.
            if (!File.Exists(passwordFile))
            {
                PasswordList pl = new PasswordList();
                pl.password = password;
                pl.Serialize(passwordFile);
            }

            string key = LanlaTor.Utilities.Utils.CreateDesKey(password);
       
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            cryptoProvider.Key = System.Text.Encoding.ASCII.GetBytes(key);
            cryptoProvider.IV = System.Text.Encoding.ASCII.GetBytes(key);

            PasswordList pwdList;
            using (FileStream fileStream = File.Open(passwordFile, FileMode.Open))
            {
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PasswordList), "PasswordList");
                    pwdList = (PasswordList) serializer.Deserialize(cryptoStream);
                    // The password is not stored in the XML, so it is restored here to let
                    // Serialize re-encrypt with the same key.
                    pwdList.password = password;
                }
            }

            return pwdList;
        }
    }
}
