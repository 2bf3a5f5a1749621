/*
 * Starts the program and decides between console and windowed mode. Main sets WinForms defaults
 * and connection settings, and registers a resolver that serves CyviNo from an embedded resource
 * when normal loading fails. Run then loads the bundled libraries and holds the controller in a
 * using block, so it is disposed at exit. Before choosing the mode, Run applies any proxy stored
 * in the registry.
 */
using CyviNo;
using CyviNo.Repository;
using CyviNo.IO;
using System;
using System.Windows.Forms;
using CyviNo.Log;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CALVENIX
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Registered before Run is called, so references Run makes to CyviNo types can be
            // resolved through this handler.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssemblies;
            // Scales the per-host connection limit with the processor count, for example 4
            // processors give 32 connections.
            System.Net.ServicePointManager.DefaultConnectionLimit = Environment.ProcessorCount * 8;
            // Request bodies are sent without first waiting for a 100-Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Assembly ResolveAssemblies(object sender, ResolveEventArgs args)
        {
            // Gets the name only, not including publickeytoken, version, etc.; also doesn't include the lowercase file extension
            int comma = args.Name.IndexOf(',');
            // For example "CyviNo, Version=…, Culture=neutral" becomes "CyviNo".
            string name = comma < 0 ? args.Name : args.Name.Substring(0, comma);
            // Matches by substring of the full name, so the first loaded assembly whose full name
            // contains the short name is returned.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) if (asm.FullName.Contains(name)) return asm;
            // Only CyviNo is served from the embedded resource; any other name returns null and
            // the runtime's usual failure follows.
            if (name.Contains("CyviNo"))
            {
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CALVENIX.Resources.CyviNo.dll"))
                    {
                        // The whole resource is read into a buffer sized to the stream length,
                        // then loaded from memory.
                        byte[] buf = new byte[stream.Length];
                        stream.Read(buf, 0, buf.Length);
                        return Assembly.Load(buf);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Error loading a required library. Unable to launch.", "Universal Imaging Utility", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The process ends with code -1 rather than letting the load failure surface
                    // later.
                    Environment.Exit(-1);
                }
            }

            return null;
        }

        static void Run()
        {
            // Stop windows from showing a prompt saying "please insert disk x" or "device ejected"
            CyviNo.Win32.Kernel32.SetErrorMode(CyviNo.Win32.Kernel32.ErrorModes.SEM_FAILCRITICALERRORS);
            // These libraries are loaded before Controller.Instance is first touched, because the
            // controller's DISM property calls DismApi.
            Resources.LoadMicrosoftDismApi();
            Resources.ExtractLoadSQLCE40();
            Resources.LoadWindowsAzureStorage();
            Resources.LoadDotNetZip();

            // Disposing the controller at the end of this block stops the log thread and shuts
            // DISM down if it was started.
            using (Controller.Instance)
            {
                // Proxy
                if (!string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyAddress) && !string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyPort))
                {
                    try
                    {
                        // int.Parse throws on a non-numeric port; the catch logs it and leaves the
                        // default proxy unchanged.
                        System.Net.WebProxy proxy = new System.Net.WebProxy(Controller.Instance.BbRegistry.ProxyAddress, int.Parse(Controller.Instance.BbRegistry.ProxyPort));
                        // Credentials are attached only when both user name and password are
                        // non-blank.
                        if (!string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyUserName) && !string.IsNullOrWhiteSpace(Controller.Instance.BbRegistry.ProxyPassword))
                            proxy.Credentials = new System.Net.NetworkCredential(Controller.Instance.BbRegistry.ProxyUserName, Controller.Instance.BbRegistry.ProxyPassword);
                        System.Net.WebRequest.DefaultWebProxy = proxy;
                    }
                    catch (Exception ex)
                    {
                        Controller.Instance.Log.Write("Error configuring proxy:");
                        Controller.Instance.Log.Write(ex);
                    }
                }

                // Index 0 is the executable path, so any value above 1 means at least one real
                // argument and selects console mode.
                if (Environment.GetCommandLineArgs().Length > 1)
                {
                    using (CALVENIXConsole console = new CALVENIXConsole(CALVENIXConsole.CALVENIXConsoleModes.UIUPM))
                    console.Run();

                    Environment.Exit(0);
                }
                else
                {
                    Application.Run(new CALVENIX.Forms.MainForm());
                    Application.Exit();
                }
            }
        }
    }
}
