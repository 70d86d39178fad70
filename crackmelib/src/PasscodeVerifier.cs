/*
 * Checks that the calling assembly's MD5 evidence hash matches a stored value, then that the
 * Base64 passcode decodes to the SHA-384 of the request code minus its first 16 characters. If the
 * first check fails or errors, MessFile overwrites crackmelib.dll before an exception is thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;

using System.Security.Policy;
using CommonInterface;

using System.Windows.Forms;

using System.Security.Cryptography;

namespace crackmelib
{
    // Cette classe représente l'implémentation de la partie Crackme
    public class PasscodeVerifier : IA
    {
        private static byte[] expectedHash = new byte[] {
            0x7E, 0x55, 0x4D, 0x2F, 0x89, 0xCC, 0xAF, 0x25, 
            0x28, 0xD0, 0xE4, 0x7B, 0x60, 0xE1, 0x89, 0xEB
        };

        #region IA Membres

        public void Verify(string passCode)
        {
            // Stays empty if no Hash evidence exists, so h[0] throws and the catch runs MessFile.
            byte[] h = new byte[0];
            //Récupération du Evidence
            try
            {
                foreach (Object o in Assembly.GetCallingAssembly().Evidence)
                {
                    if (o is Hash)
                    {
                        Hash hh = (Hash)o;

                        h = hh.MD5;
                    }
                }

                for (int i = 0; i < 16; i++)
                {
                    if (h[i] != expectedHash[i])
                    {
                        MessFile();
                        // This exception is caught below, so MessFile runs twice.
                        throw new Exception("a");
                    }
                }
            }
            catch
            {
                MessFile();
                throw new Exception("a");
            }
            //Hash SHA384
            string s = Utils.GetRequestCode().Substring(16);

            SHA384 sh = SHA384.Create();
            
            byte[] b = sh.ComputeHash(Encoding.ASCII.GetBytes(s)); 

            byte[] k = Convert.FromBase64String(passCode);

            // SHA-384 gives 48 bytes, so the passcode must decode to at least 48 bytes (64 Base64
            // characters).
            for (int l = 0; l < b.Length; l++ )
                if (b[l] != k[l])
                    throw new Exception("b");

            MessageBox.Show("You did it ! Congratulation !");
        }
        #endregion

        /// <summary>
        /// Replaces crackmelib.dll in the working directory with 6144 random bytes, each 0 to 254.
        /// </summary>
        private void MessFile()
        {
            int toMess = 6144;
            File.Delete("crackmelib.dll");
            FileStream fs = File.Create("crackmelib.dll");
            byte[] b = new byte[toMess];
            Random r = new Random();
            for (int i = 0; i < toMess;i++)
                b[i] = (byte)r.Next(255);
            fs.Write(b, 0, toMess);
            fs.Flush();
            fs.Close();
        }
    }
}
