/*
 * Checks three behaviors of the crackmelib code through its outputs: a process run under mono must
 * print "Saved" and leave an assembly whose type accepts and rejects serials, the compiled
 * MyDynamicType must do the same, and Verify must throw and change its own library copy. A serial
 * counts as accepted when a window opens. Tests run one at a time because they share the current
 * directory and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CommonInterface;
using crackmelib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests
{
    // Runs check and tells whether it opened a box; the timer ticks inside the box's modal loop
    // and closes what it finds.
    static bool OpensBox(Action check)
    {
        var opened = new List<Form>();
        using (var timer = new Timer { Interval = 200 })
        {
            timer.Tick += (s, e) =>
            {
                // Forms are copied to a list first, since closing them changes
                // Application.OpenForms while it is being enumerated.
                var forms = new List<Form>();
                foreach (Form f in Application.OpenForms) forms.Add(f);
                opened.AddRange(forms);
                forms.ForEach(f => f.Close());
            };
            timer.Start();
            check();
        }
        // Any open form counts, not only a message box.
        return opened.Count > 0;
    }

    static string Temp()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void SerialCheckProcSavesWorkingType()
    {
        string dir = Temp();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serialcheckproc.exe");
        // Running in a fresh temp directory keeps the saved MyDynamicAsm.dll apart from other
        // runs.
        var info = new ProcessStartInfo("mono", "\"" + exe + "\"")
        {
            WorkingDirectory = dir, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using (Process p = Process.Start(info))
        {
            p.StandardInput.Write("x");
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so the child cannot block on a full
            // pipe.
            Assert.StartsWith("Saved", p.StandardOutput.ReadToEnd());
            Assert.True(p.WaitForExit(30000));
        }
        Type t = Assembly.LoadFrom(Path.Combine(dir, "MyDynamicAsm.dll")).GetType("MyDynamicType");
        Func<string, string, bool> check = (a, b) =>
            OpensBox(() => t.GetMethod("o").Invoke(Activator.CreateInstance(t), new object[] { a, b }));
        Assert.True(check("A", "5444170"));
        // An empty name is accepted with its own serial.
        Assert.True(check("", "5443390"));
        Assert.False(check("A", "5444171"));
    }

    [Fact]
    public void PartChecksSerial()
    {
        Assert.True(OpensBox(() => new MyDynamicType().o("A", "5444170")));
        Assert.False(OpensBox(() => new MyDynamicType().o("A", "5444171")));
    }

    [Fact]
    public void VerifyRefusesCallerAndMessesFile()
    {
        string dir = Temp(), cwd = Environment.CurrentDirectory;
        string copy = Path.Combine(dir, "crackmelib.dll");
        // Working on a copy leaves the library in the output directory unchanged.
        File.Copy(typeof(PasscodeVerifier).Assembly.Location, copy);
        byte[] built = File.ReadAllBytes(copy);
        try
        {
            Environment.CurrentDirectory = dir;
            IA verifier = new PasscodeVerifier();
            Assert.Equal("a", Assert.Throws<Exception>(() => verifier.Verify("QUJD")).Message);
        }
        finally
        {
            // Restored in finally because the current directory is process-wide and later tests
            // depend on it.
            Environment.CurrentDirectory = cwd;
        }
        byte[] now = File.ReadAllBytes(copy);
        Assert.Equal(6144, now.Length);
        Assert.NotEqual(built, now);
    }
}
