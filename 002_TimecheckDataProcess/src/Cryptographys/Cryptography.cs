/*
 * Decrypts and encrypts strings for the rest of the program and writes failures to the Windows
 * event log. The Base64 input can be decrypted two ways: with Rijndael, using a key and IV derived
 * by PasswordDeriveBytes, or with DES, using a caller-supplied key and a fixed IV.
 * GetDecryptedConnectionString uses the DES path on an app setting. The DES methods log errors
 * through WriteErrorToEventLog and return an empty string. The Rijndael path does not catch
 * exceptions.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Cryptographys
{
    public class Cryptography
    {
        public static string Decrypt(string str)
        {
            // Only the text before the first comma is decoded, so "abc,xyz" becomes "abc".
            str = str.Split(",".ToCharArray())[0];
            // A space is never valid Base64, so any space is taken as a '+' that was changed in
            // transit.
            str = str.Replace(" ", "+");
            byte[] cipherText = Convert.FromBase64String(str);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes("", new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // Successive GetBytes calls on one PasswordDeriveBytes continue the same derived
            // stream. The first 32 bytes become the key and the next 16 become the IV, so swapping
            // the calls changes both. The plaintext is read as UTF-16.
            return Encoding.Unicode.GetString(Decrypt(cipherText, pdb.GetBytes(0x20), pdb.GetBytes(0x10)));
        }

        /// <summary>
        /// Closing the CryptoStream flushes the final block and removes padding before the
        /// MemoryStream is read. A wrong key or bad padding throws here, and the caller does not
        /// catch it.
        /// </summary>
        private static byte[] Decrypt(byte[] byteArrayToEncrypt, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(byteArrayToEncrypt, 0, byteArrayToEncrypt.Length);
            cs.Close();
            byte[] decryptedBytes = ms.ToArray();
            ms.Close();
            return decryptedBytes;

        }

        /// <summary>
        /// Only the first eight characters of the key are used, as UTF-8 bytes. A key shorter than
        /// eight characters, or one whose first eight characters encode to more than eight bytes,
        /// throws inside the try. Because every failure returns an empty string, callers cannot
        /// tell a failure from an empty plaintext.
        /// </summary>
        public static string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            byte[] inputByteArray = new byte[stringToDecrypt.Length];

            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock processes the last block and strips padding before the
                // MemoryStream is read.
                cs.FlushFinalBlock();
                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                Cryptography.WriteErrorToEventLog("Cryptography", "function : Decrypt ; Error : " + e.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors the DES Decrypt with the same key rule and IV, so the two round-trip. For
        /// example, "abc" is 3 bytes, padded to one 8-byte block, which becomes 12 Base64
        /// characters.
        /// </summary>
        public static string Encrypt(string stringToEncrypt, string sEncryptionKey)
        {
            byte[] key = { };
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                Cryptography.WriteErrorToEventLog("Cryptography", "function : Encrypt ; Error : " + e.ToString());
                return string.Empty;
            }
        }

        public static string GetDecryptedConnectionString()
        {
            // A missing setting throws on ToString before Decrypt runs, so that exception is
            // neither caught nor logged.
            return Cryptography.Decrypt(System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"].ToString(), "ENCRYPTION_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// StackFrame(1, true) describes the caller. Its file name and line come from debug
        /// symbols; without them, the file is null and the line is 0. That line number is also used
        /// as the event ID.
        /// </summary>
        public static void WriteErrorToEventLog(string applicationName, string msg)
        {
            System.Diagnostics.StackFrame CallStack = new System.Diagnostics.StackFrame(1, true);
            int lineNumber = CallStack.GetFileLineNumber();
            string message = CallStack.GetFileName() + "\r\n";
            message = message + "Line: " + lineNumber.ToString() + "\r\n";
            message = message + msg;

            // Creating an event source needs administrative rights, so the first logged error can
            // fail if the service lacks them.
            if (!System.Diagnostics.EventLog.SourceExists("TC3.3.0DataProcessLogSource"))
            {
                System.Diagnostics.EventLog.CreateEventSource("TC3.3.0DataProcessLogSource", "TC3.3.0DataProcessLog");
            }

            System.Diagnostics.EventLog.WriteEntry("TC3.3.0DataProcessLogSource", message, System.Diagnostics.EventLogEntryType.Error, lineNumber);
        } 

    }
}
