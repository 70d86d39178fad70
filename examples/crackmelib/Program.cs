// Does a host's part: shows the request code, then verifies the passcode given as argument.
using System;
using CommonInterface;
using crackmelib;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("Request code: " + Utils.GetRequestCode());
        try
        {
            IA verifier = new PasscodeVerifier();
            verifier.Verify(args[0]);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
