using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyviNo.Repository;

namespace CALVENIX
{
    /// <summary>
    /// The program run from a command line (any argument). In UIUPM mode it does unattended what
    /// Update All does for every referenced repository, writing each progress message.
    /// </summary>
    public class CALVENIXConsole : IDisposable
    {
        public enum CALVENIXConsoleModes { UIUPM }

        private readonly CALVENIXConsoleModes mode;

        private Controller Controller => Controller.Instance;

        public CALVENIXConsole(CALVENIXConsoleModes mode)
        {
            this.mode = mode;
            Controller.ProgressChanged += Write;
        }

        private void Write(long current, long total, bool indeterminate, string message)
        {
            if (!string.IsNullOrEmpty(message)) Console.WriteLine(message);
        }

        public void Run()
        {
            if (mode != CALVENIXConsoleModes.UIUPM) return;

            CyviNo.LicenseKey licenseKey = null;
            try { licenseKey = Controller.LicenseKey; }
            catch (Exception) { }
            if (licenseKey == null || licenseKey.ExpirationDate < DateTime.Today)
            {
                Console.WriteLine("The License Key registered on this PC is invalid or has expired. Repositories are not updated.");
                Console.WriteLine("The License Key registered on this PC can be updated from the Main Menu's \"Licensing\" option.");
                return;
            }

            var manager = Controller.RepositoryManager2;
            manager.Initialize();
            using (var cancellationTokenSource = Controller.CancellationTokenSource = new CancellationTokenSource())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; cancellationTokenSource.Cancel(); };
                try
                {
                    manager.Analyze(new List<Repository>(manager.Repositories), cancellationTokenSource.Token);
                    manager.Update(manager.Repositories.Where(r => string.IsNullOrWhiteSpace(r.AccessError)).ToList(), cancellationTokenSource.Token);
                    Console.WriteLine("Updating all Repositories complete.");
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine("Updating all Repositories cancelled.");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error updating all Repositories: {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            Controller.ProgressChanged -= Write;
        }
    }
}
