/*
 * Encrypts a string with AES and returns the result as Base64, deriving both the key and the IV
 * from a fixed passphrase and salt through Rfc2898DeriveBytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarleRex.WPF.Modules
{
    public static class Helpers
    {
        public static string Encrypt(string clearText)
        {
            string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            string encryptedvalue = "";

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                // The key and the IV come from one derived stream: the first 32 bytes form the
                // AES-256 key and the next 16 form the IV. Equal inputs therefore always give
                // equal output.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        // Closing the CryptoStream flushes the final padded block into ms before
                        // ToArray reads it.
                        cs.Close();
                    }
                    encryptedvalue = Convert.ToBase64String(ms.ToArray());
                }
            }
            return encryptedvalue;
        }
    }
}
