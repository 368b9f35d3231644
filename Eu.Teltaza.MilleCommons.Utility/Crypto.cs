/*
 * Turns text into Base64 DES cipher text and back. The key comes from the first eight characters
 * of a key string, and Encrypt and DecryptBlock share one fixed eight-byte IV. EncryptText and
 * DecryptText call the keyed methods with a built-in key string. Encrypt maps each character to
 * one byte and DecryptBlock maps each byte back to one character, so text made only of characters
 * up to 255 survives a round trip. Decrypt splits its input into lines and fields and sends each
 * field to DecryptBlock, keeping any field that fails unchanged.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Eu.Teltaza.MilleCommons.Utility
{
    public class Crypto
    {
        public Crypto() { }

        public static string EncryptText(string strText)
        {
            return Encrypt(strText, "PLACEHOLDER_KEY");
        }


        public static string Encrypt(string strText, string strEncrKey)
        {
            byte[] byKey = new byte[] { };
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {
                // Only the first eight characters are used, and they must encode to eight UTF-8
                // bytes to form the 64-bit DES key, so "abcdefgh-extra" and "abcdefgh" give the
                // same key.
                byKey = Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                
                // Characters above 255 become '?' and all others become their code as one byte:
                // 'é' (233) stays 233, while '€' (8364) becomes 63.
                var ctext = strText.Select(c => c > 255 ? Convert.ToByte('?') : Convert.ToByte(c)).ToArray();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(ctext, 0, ctext.Length);
                // FlushFinalBlock writes the padded last block into ms; without it the trailing
                // bytes would be missing from the Base64 result.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }


        /// <summary>
        /// Unlike Decrypt, this keeps the trailing space and newline by default.
        /// </summary>
        public static string DecryptText(string strText, bool addFinalNewLine = true)
        {
            return Decrypt(strText, "PLACEHOLDER_KEY", addFinalNewLine);
        }


        /// <summary>
        /// Rebuilds the text with each field followed by one space and each line followed by \n. A
        /// field that DecryptBlock rejects is copied as it is, so plain words mixed with cipher
        /// text pass through.
        /// </summary>
        public static string Decrypt(string strText, string sDecrKey, bool addFinalNewLine = false)
        {
            string r_Result = string.Empty;
            string decryptedText = string.Empty;
            try
            {
                // StringSplitOptions.None keeps empty entries, so two spaces in a row still yield
                // an empty field and its own trailing space; tabs come back as spaces.
                var records = strText.Split(new[] { "\n" }, StringSplitOptions.None);
                foreach (var record in records)
                {
                    var fields = record.Split(new[] { " ", "\t" }, StringSplitOptions.None);
                    foreach (var field in fields)
                    {
                        try
                        {
                            decryptedText = DecryptBlock(field, sDecrKey);
                            r_Result += decryptedText + " ";
                        }
                        catch (Exception)
                        {
                            r_Result += field + " ";
                        }
                    }
                    r_Result += "\n";
                }
                // Without the final newline, the last two characters are dropped: the space after
                // the last field and the \n after the last line. For example "A B\nC" becomes "a b
                // \nc", where a, b and c are the decrypted fields.
                if (!addFinalNewLine)
                    r_Result = r_Result.Remove(r_Result.Length - 2);
            }
            catch (Exception)
            {
                
            }
            // A null strText fails at Split and leaves r_Result empty, so the caller gets an empty
            // string.
            return r_Result;
        }


        /// <summary>
        /// Uses the same key rule and IV as Encrypt. Any failure, including input that is not valid
        /// Base64, is rethrown, so that Decrypt can keep the field unchanged.
        /// </summary>
        private static string DecryptBlock(string strText, string sDecrKey)
        {
            string r_Result = string.Empty;
            byte[] byKey = new byte[] { };
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            byte[] inputByteArray = new byte[strText.Length];
            try
            {
                byKey = Encoding.UTF8.GetBytes(sDecrKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                inputByteArray = Convert.FromBase64String(strText);
                
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                // Each byte becomes the character with that code, reversing Encrypt's mapping, so
                // 233 gives 'é' again.
                r_Result = new string(ms.ToArray().Select(Convert.ToChar).ToArray());

            }
            catch (Exception e)
            {
                throw e;
            }
            return r_Result;
        }

    }
}
