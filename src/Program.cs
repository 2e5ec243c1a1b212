using System;
using System.Windows;
using MSWData.DataFactories;
using SupervisorDashboards.Prijem;

namespace SupervisorDashboards
{
    /// <summary>
    /// The start: one window whose screen the command line chooses.
    ///   (no arguments)          the operator performance dashboard
    ///   odvajanje priDobID      the direct separation list of a receipt, with live quantities
    ///   palete priDobID         the import of the supplier's pallet file for a receipt
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();

            // The screens are made once the dispatcher runs, so their awaits come back to it.
            app.Startup += (sender, e) =>
            {
                var window = new Window { Title = "SupervisorDashboards", Width = 1200, Height = 800 };

                if (args.Length == 0)
                {
                    window.Content = new Performanse.Performanse();
                }
                else if (args[0] == "odvajanje")
                {
                    var odvajanje = new DirektnoOdvajanje(int.Parse(args[1]));
                    odvajanje.StartSync();
                    window.Content = odvajanje;
                }
                else if (args[0] == "palete")
                {
                    var priDobID = int.Parse(args[1]);
                    var palete = new PaleteImport(priDobID);

                    using (var ent = ModelFactory.getMSWModel())
                    {
                        palete.BrojIsporukeDob = ent.DobavljaciHederi.Find(priDobID)?.brojIsporukeDob;
                    }

                    palete.ClosingSignal += (o, a) => window.Close();
                    window.Content = palete;
                }
                else
                {
                    MessageBox.Show("Nepoznata komanda: " + args[0]);
                    app.Shutdown();
                    return;
                }

                window.Show();
            };

            app.Run();
        }
    }
}
