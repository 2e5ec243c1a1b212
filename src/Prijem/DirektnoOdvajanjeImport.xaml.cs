/*
 * Lets the user pick one .xlsx file into ImportFilePath, then reads and saves it off the UI thread
 * and reports the outcome through Poruka. Both are dependency properties, so bound controls follow
 * them without extra notification code. A load starts from Ucitaj_OnClick, which allows one at a
 * time. Ucitaj reads the rows with DirektnoOdvajanjeUvoz.Procitaj and saves them with Sacuvaj in a
 * fresh database context. It then either closes the panel or leaves it open showing the names that
 * were not found or the error text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BasicUtils;
using BasicUtils.Interfaces;
using MSWData.DataFactories;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// The panel that loads a separation list from an .xlsx file into the database for one
    /// receipt. It signals closing after a successful load and on cancel.
    /// </summary>
    public partial class DirektnoOdvajanjeImport : UserControl, ISignalClosing
    {
        public event EventHandler ClosingSignal;

        public static readonly DependencyProperty ImportFilePathProperty = DependencyProperty.Register("ImportFilePath", typeof(String), typeof(DirektnoOdvajanjeImport));

        public String ImportFilePath
        {
            get { return (String)GetValue(ImportFilePathProperty); }
            set { SetValue(ImportFilePathProperty, value); }
        }

        public static readonly DependencyProperty PorukaProperty = DependencyProperty.Register("Poruka", typeof(String), typeof(DirektnoOdvajanjeImport));

        public String Poruka
        {
            get { return (String)GetValue(PorukaProperty); }
            set { SetValue(PorukaProperty, value); }
        }

        private readonly int priDobID;
        private Task loadTask;

        public DirektnoOdvajanjeImport(int priDobID)
        {
            this.priDobID = priDobID;

            InitializeComponent();
        }

        private void SelectFile()
        {
            try
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();

                dialog.Multiselect = false;
                dialog.CheckFileExists = true;
                dialog.Filter = "Excel fajl sa listom odvajanja|*.xlsx";
                dialog.InitialDirectory = Preferences.dataPath;

                // Cancelling the dialog keeps the previously chosen path.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ImportFilePath = dialog.FileName;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private async Task Ucitaj()
        {
            // Read here, on the UI thread, because a dependency property can only be read from the
            // thread that owns the control; the worker lambda below uses this copy. With no file
            // chosen the value is null, the read below throws, and the catch shows the message.
            var fpath = ImportFilePath;

            try
            {
                Poruka = "Lista odvajanja se učitava...";

                // Reading, matching and saving run on a pool thread with their own context,
                // created and disposed inside the lambda, so the window stays responsive. The
                // await resumes on the dispatcher, where Poruka may be set.
                var nepronadjeni = await Task.Run(() =>
                {
                    var redovi = DirektnoOdvajanjeUvoz.Procitaj(fpath);

                    using (var ent = ModelFactory.getMSWModel())
                    {
                        return DirektnoOdvajanjeUvoz.Sacuvaj(ent, priDobID, redovi);
                    }
                });

                // Sacuvaj saved nothing in this case, so the panel stays open and the user can
                // correct the file and load again.
                if (nepronadjeni.Any())
                {
                    Poruka = "Lista nije sačuvana, u bazi podataka nisu pronađeni:\n" + string.Join("\n", nepronadjeni);
                    return;
                }

                OnClosingSignal();
            }
            catch (Exception e)
            {
                Poruka = "Došlo je do problema prilikom učitavanja liste odvajanja. " + ExceptionProcessing.ExtractMessage(e);
            }
        }

        protected void OnClosingSignal()
        {
            ClosingSignal?.Invoke(this, new EventArgs());
        }

        private void OdaberiFajl_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFile();
        }

        private void Otkazi_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel does not stop a running load; Ucitaj goes on and may still save.
            OnClosingSignal();
        }

        private async void Ucitaj_OnClick(object sender, RoutedEventArgs e)
        {
            // One load at a time: further clicks do nothing until it ends.
            if (loadTask == null)
            {
                loadTask = Ucitaj();
                await loadTask;
                // Reached after both success and failure, since Ucitaj catches its own exceptions,
                // so the button works again afterwards.
                loadTask = null;
            }
        }
    }
}
