using System;
using System.Text;
using System.Security.Cryptography;

namespace CommonInterface
{
    // What a host of the Crackme part calls.
    public interface IA
    {
        void Verify(string passCode);
    }

    public static class Utils
    {
        // This machine's request code: the code a user hands over to be given a passcode.
        public static string GetRequestCode()
        {
            byte[] h = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName));
            return BitConverter.ToString(h).Replace("-", "");
        }
    }
}
