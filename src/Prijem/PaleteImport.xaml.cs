/*
 * Lets a user pick an .xlsx pallet file, loads the rows of one supplier delivery on a worker task,
 * checks their articles against the database and, on confirmation, replaces the receipt's stored
 * pallets with the loaded ones. Button handlers drive the flow: OdaberiFajl sets ImportFilePath,
 * Dalje1 starts the load, Potvrdi starts the save, and the cancel buttons raise ClosingSignal, as
 * does a successful save. Load and save share loadTask, which is non-null while either runs and so
 * blocks starting another. They also share redovi, which the load fills and the save reads. Worker
 * code changes the bound dependency properties only through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BasicUtils.Interfaces;
using MSWData;
using MSWData.DataFactories;

namespace SupervisorDashboards.Prijem
{

    public partial class PaleteImport : UserControl, ISignalClosing
    {
       
        /// <summary>
        /// Raised when the user cancels at either step or after the pallets are saved;
        /// OnClosingSignal skips it when no handler is attached.
        /// </summary>
        public event EventHandler ClosingSignal;

        #region *** Dependency properties ***

        public int? PriDobID { get; set; }

        /// <summary>
        /// Delivery number of the receipt; only file rows whose LoadNumber equals it exactly are
        /// imported.
        /// </summary>
        public static readonly DependencyProperty BrojIsporukeDobProperty = DependencyProperty.Register("BrojIsporukeDob", typeof(string), typeof(PaleteImport));

        public string BrojIsporukeDob
        {
            get { return (string)GetValue(BrojIsporukeDobProperty); }
            set { SetValue(BrojIsporukeDobProperty, value); }
        }

        

        public static readonly DependencyProperty VremeProperty = DependencyProperty.Register("Vreme", typeof(DateTime?), typeof(PaleteImport));

        public DateTime? Vreme
        {
            get { return (DateTime?)GetValue(VremeProperty); }
            set { SetValue(VremeProperty, value); }
        }
        
        public static readonly DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register("SelectedTabIndex", typeof(Int32), typeof(PaleteImport));

        public Int32 SelectedTabIndex
        {
            get { return (Int32)GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        public static readonly DependencyProperty ImportFilePathProperty = DependencyProperty.Register("ImportFilePath", typeof(String), typeof(PaleteImport));

        public String ImportFilePath
        {
            get { return (String)GetValue(ImportFilePathProperty); }
            set { SetValue(ImportFilePathProperty, value); }
        }

        /// <summary>
        /// True only after a load found rows and every one of their articles exists; Potvrdi checks
        /// it before saving.
        /// </summary>
        public static readonly DependencyProperty CanConfirmProperty = DependencyProperty.Register("CanConfirm", typeof(bool), typeof(PaleteImport));

        public bool CanConfirm
        {
            get { return (bool)GetValue(CanConfirmProperty); }
            set { SetValue(CanConfirmProperty, value); }
        }

        public static readonly DependencyProperty ProgressIsIndeterminateProperty = DependencyProperty.Register("ProgressIsIndeterminate", typeof(bool), typeof(PaleteImport));

        public bool ProgressIsIndeterminate
        {
            get { return (bool)GetValue(ProgressIsIndeterminateProperty); }
            set { SetValue(ProgressIsIndeterminateProperty, value); }
        }

        public static readonly DependencyProperty ProgressPercentProperty = DependencyProperty.Register("ProgressPercent", typeof(int), typeof(PaleteImport));

        public int ProgressPercent
        {
            get { return (int)GetValue(ProgressPercentProperty); }
            set { SetValue(ProgressPercentProperty, value); }
        }

        public static readonly DependencyProperty ProgressMessageProperty = DependencyProperty.Register("ProgressMessage", typeof(String), typeof(PaleteImport));

        public String ProgressMessage
        {
            get { return (String)GetValue(ProgressMessageProperty); }
            set { SetValue(ProgressMessageProperty, value); }
        }

        /// <summary>
        /// Article codes from the file with no match in Artikli; a non-empty list blocks saving and
        /// is what Kopiraj copies.
        /// </summary>
        public static readonly DependencyProperty SporniArtikliProperty = DependencyProperty.Register("SporniArtikli", typeof(List<String>), typeof(PaleteImport));

        public List<String> SporniArtikli
        {
            get { return (List<String>)GetValue(SporniArtikliProperty); }
            set { SetValue(SporniArtikliProperty, value); }
        }

        #endregion

        /// <summary>
        /// Holds the running load or save, whichever is active; each task's continuation clears it
        /// on a worker thread, and while it is non-null StartujUcitavanje and Potvrdi do nothing.
        /// </summary>
        private Task loadTask;
        /// <summary>
        /// One source for the control's lifetime, so once cancelled it stays cancelled; only the
        /// two checks in RunUcitavanje observe it.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Rows of the last completed load, already stamped with the receipt ID; replaced only when
        /// a load gets past both cancellation checks.
        /// </summary>
        private readonly List<PaleteRedModel> redovi = new List<PaleteRedModel>();

        public PaleteImport(int priDobID)
        {
            PriDobID = priDobID;
            SelectedTabIndex = 0;
            // Starts as an empty list rather than null, so Potvrdi and KopirajSporneArtikle can
            // call Any() before any load.
            SporniArtikli = new List<string>();

            InitializeComponent();

            ProgressMessage = null;
            ProgressPercent = 0;
            CanConfirm = false;
        }

        private void SelectFile()
        {
            try
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();

                dialog.Multiselect = false;
                dialog.ShowReadOnly = false;
                dialog.CheckFileExists = true;
                dialog.Filter = "Excel fajl sa paletama|*.xlsx";
                dialog.InitialDirectory = Preferences.dataPath;

                // Only a dialog closed with OK changes ImportFilePath; a cancelled dialog keeps
                // the previous path, and any error is shown in a message box.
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

        private void StartujUcitavanje()
        {
            // A click while a load or save is running is ignored.
            if (loadTask == null)
            {
                CanConfirm = false;
                // Dependency properties can be read only on the thread that owns the control, so
                // the inputs are copied to locals before the worker starts.
                var fpath = ImportFilePath;
                var bispdob = BrojIsporukeDob;
                var pridobid = PriDobID.Value;

                // The continuation runs whether or not the load failed and clears loadTask so
                // another load can be started; RunUcitavanje handles its own exceptions.
                loadTask = Task.Run(() => RunUcitavanje(fpath, pridobid, bispdob, cts.Token)).ContinueWith(state =>
                {
                    loadTask = null;
                });
            }
        }

        /// <summary>
        /// Runs on a worker thread, so every UI update goes through Dispatcher.Invoke. Reads the
        /// pallet file, keeps the lines of the receipt's supplier delivery and checks that their
        /// articles exist; only then can the pallets be confirmed.
        /// </summary>
        private void RunUcitavanje(string fpath, int pridobid, string bispdob, CancellationToken token)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    SelectedTabIndex = 1;
                    ProgressIsIndeterminate = true;
                    ProgressPercent = 0;
                    ProgressMessage = "Učitava se fajl sa paletama...";
                });

                var procitano = PaleteRedList.Ucitaj(fpath);

                // Returning on cancellation leaves redovi and the shown progress as they were.
                if (token.IsCancellationRequested) return;

                // The comparison is exact and case-sensitive against the trimmed LoadNumber; rows
                // of other deliveries in the same file are ignored.
                var zaPrijem = procitano.Where(r => r.LoadNumber == bispdob).ToList();

                // With no matching rows, CanConfirm stays false from StartujUcitavanje and redovi
                // keeps its earlier content.
                if (!zaPrijem.Any())
                {
                    Dispatcher.Invoke(() =>
                    {
                        ProgressIsIndeterminate = false;
                        ProgressMessage = "U fajlu nema paleta za isporuku " + bispdob + ".";
                    });
                    return;
                }

                // SacuvajUBazu uses this receipt ID both to find the old pallets to delete and as
                // part of each new pallet's group key.
                zaPrijem.ForEach(r => r.priDobID = pridobid);

                Dispatcher.Invoke(() =>
                {
                    ProgressMessage = "Proveravaju se artikli...";
                });

                List<string> sporni;

                using (var mdb = ModelFactory.getMSWModel())
                {
                    var artikli = zaPrijem.Select(r => r.Artikal).Distinct().ToList();
                    // Only the codes that appear in the file are looked up.
                    var postojeci = mdb.Artikli.Where(a => artikli.Contains(a.artikal)).Select(a => a.artikal).ToList();

                    // Example: rows with articles A, B, A give the distinct list A, B; if only A
                    // is in Artikli, sporni is B.
                    sporni = artikli.Except(postojeci).ToList();
                }

                if (token.IsCancellationRequested) return;

                // Filled only after the article check completes, so a failed or cancelled load
                // leaves no partial set for Potvrdi.
                redovi.Clear();
                redovi.AddRange(zaPrijem);

                Dispatcher.Invoke(() =>
                {
                    SporniArtikli = sporni;
                    ProgressIsIndeterminate = false;
                    ProgressPercent = 100;
                    ProgressMessage = sporni.Any()
                        ? "Sledeći artikli ne postoje u bazi podataka, palete se ne mogu sačuvati:"
                        : string.Format("Učitano je {0} redova. Potvrdite čuvanje paleta.", redovi.Count);
                    // SacuvajUBazu would drop the rows of disputed articles without a word.
                    CanConfirm = !sporni.Any();
                });
            }
            catch (Exception e)
            {
                // Covers failures of the read, including the unknown-layout error from
                // PaleteRedList.Ucitaj, and of the article check; CanConfirm stays false.
                Dispatcher.Invoke(() =>
                {
                    ProgressIsIndeterminate = false;
                    ProgressMessage = "Došlo je do problema prilikom učitavanja fajla sa paletama. \n\r" +
                        BasicUtils.ExceptionProcessing.ExtractMessage(e);
                });
            }
        }

        private void CancelOcitavanje()
        {
            // Cancellation affects only a running load, at its two checks; a save started by
            // Potvrdi also sits in loadTask but takes no token. The closing signal is raised
            // whether or not a task runs.
            if (loadTask != null)
            {
                cts.Cancel();
            }

            OnClosingSignal();
        }

        private void Potvrdi()
        {
            try
            {
                // Requiring a null loadTask keeps a save from starting while a load or another
                // save runs.
                if (CanConfirm && !SporniArtikli.Any() && loadTask == null)
                {
                    // The worker reads the redovi list itself, not a copy.
                    loadTask = Task.Run(() => SacuvajUBazu(redovi)).ContinueWith(state =>
                    {
                        // On success the closing signal is raised on the UI thread; SacuvajUBazu
                        // rethrows its errors, so a failed save faults the task.
                        if (!state.IsFaulted)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                OnClosingSignal();
                            });
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    // The task's exception wraps the one thrown by SacuvajUBazu,
                                    // so its InnerException holds the database error.
                                    var msg = "Podaci nisu sačuvani u bazu podataka. \n\r" +
                                        BasicUtils.ExceptionProcessing.ExtractMessage(state?.Exception?.InnerException);
                                    MessageBox.Show(msg);
                                    ProgressMessage = msg;
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show(e.Message);
                                }
                            });
                        }

                        // Cleared after either outcome, so a failed save can be retried with the
                        // same rows.
                        loadTask = null;
                    });
                }
            }
            catch (Exception e)
            {
                // Reached only for errors while starting the task; errors inside the save are
                // reported by the continuation.
                MessageBox.Show("Došlo je do problema prilikom snimanja u bazu podataka. \n\r " + e.Message);
            }
        }

        private void SacuvajUBazu(List<PaleteRedModel> paleteRedModels)
        {
            try
            {
                var rowCnt = 0;
                var rowNum = 0;

                // An empty list does nothing and does not fault, so Potvrdi treats it as saved and
                // closes.
                if (paleteRedModels.Any())
                {
                    // Old pallets are only marked for deletion here; they are deleted in the same
                    // transaction as the new pallets are inserted, so a failed insert keeps them.
                    using (var mdb = ModelFactory.getMSWModel())
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ProgressIsIndeterminate = true;
                            ProgressMessage = "Uklanjaju se stari podaci o paletama...";
                        });

                        // After a load every row carries the same receipt ID, so this is normally
                        // one ID; all existing pallets of each listed ID are marked for removal.
                        var pdlist = paleteRedModels.Select(i => i.priDobID).Distinct().ToList();
                        var toDel = mdb.Palete.Where(pl => pdlist.Contains(pl.priDobID));

                        foreach (var paleta in toDel)
                        {
                            mdb.Palete.Remove(paleta);
                        }

                        // cuvanje palete u bazu
                        Dispatcher.Invoke(() =>
                        {
                            ProgressIsIndeterminate = true;
                            ProgressMessage = "Pribavljam podatke o artiklima...";
                        });

                        // Inner join on the article code: a row whose code is not in Artikli has
                        // no match and is left out.
                        var query = from rd in paleteRedModels
                            join art in mdb.Artikli.Select(art => new { art.artID, art.artikal })
                                on rd.Artikal equals art.artikal
                            select new { rd, art };

                        // Example: rows (L1, P1, A, 2), (L1, P1, A, 3), (L1, P1, B, 1) and (L1,
                        // P2, A, 4) with one receipt ID form two groups, pallet P1 and pallet P2.
                        var grps = from c in query
                            group new { c.rd, artid = c.art.artID } by new { c.rd.priDobID, c.rd.LoadNumber, c.rd.PalletReference }
                            into grp
                            select grp;

                        // The deletes and inserts are saved and committed together, so a failure
                        // at SaveChanges leaves the old pallets and none of the new ones.
                        using (var scope = mdb.Database.BeginTransaction())
                        {
                            // The query runs here, inside the transaction; rowCnt counts pallets,
                            // not file rows, so the example above gives 2.
                            var grpslist = grps.ToList();
                            rowCnt = grpslist.Count;

                            Dispatcher.Invoke(() =>
                            {
                                ProgressIsIndeterminate = false;
                                ProgressMessage = "Ubacuju se redovi...";
                            });

                            foreach (var grp in grpslist)
                            {
                                var palete = new Palete
                                {
                                    priDobID = grp.Key.priDobID,
                                    loadNumber = grp.Key.LoadNumber,
                                    palletReference = grp.Key.PalletReference,
                                    vreme = DateTime.Now
                                };

                                // Lines of one pallet with the same article are summed: in the
                                // example, P1 gets A = 2 + 3 = 5 and B = 1, and P2 gets A = 4.
                                var paleArtikli = from sub in grp
                                    group sub by sub.artid
                                    into artgrp
                                    select new
                                    {
                                        artID = artgrp.Key,
                                        Potrebno = artgrp.Sum(i => i.rd.Potrebno)
                                    };

                                foreach (var pa in paleArtikli)
                                {
                                    palete.PaleteArtikli.Add(new PaleteArtikli
                                    {
                                        artID = pa.artID,
                                        potrebno = pa.Potrebno,
                                        vreme = DateTime.Now
                                    });
                                }

                                // Added only to the context; nothing is written until SaveChanges.
                                mdb.Palete.Add(palete);

                                Dispatcher.Invoke(() =>
                                {
                                    // The pallet just added is counted first, so the percentage
                                    // runs from 1/n up to 100. For example, with 4 groups it
                                    // shows 25, 50, 75 and 100. This code is reached only when
                                    // rowCnt is above zero.
                                    ProgressPercent = (int)Math.Round((double)++rowNum / rowCnt * 100);
                                });
                            }

                            Dispatcher.Invoke(() =>
                            {
                                ProgressIsIndeterminate = true;
                                ProgressMessage = "Palete se čuvaju u bazu podataka...";
                            });

                            mdb.SaveChanges();
                            scope.Commit();

                            Dispatcher.Invoke(() =>
                            {
                                ProgressIsIndeterminate = true;
                                ProgressMessage = "Palete sačuvane.";
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrowing makes the worker task fault, which Potvrdi's continuation reports.
                throw e;
            }
        }

        private void KopirajSporneArtikle()
        {
            try
            {
                try
                {
                    // The clipboard is cleared first, so with an empty list it ends up empty
                    // rather than holding older text.
                    Clipboard.Clear();

                    if (SporniArtikli.Any())
                    {
                        Clipboard.SetText(string.Join("\n", SporniArtikli.ToArray()));
                    }

                    // Flush keeps the copied text on the clipboard after the application exits.
                    Clipboard.Flush();
                }
                catch (COMException cex)
                {
                    // One specific COM error code is swallowed; any other goes to the outer
                    // handler, which only writes it to the trace log, so the user sees no error.
                    if (cex.ErrorCode != -2147221040)
                    {
                        throw cex;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Problem prilikom kopiranja spornih artikala u clipboard. " + e.Message);
            }
        }

        protected void OnClosingSignal()
        {
            ClosingSignal?.Invoke(this, new EventArgs());
        }

        #region *** Event handlers ***

        private void OdaberiFajl_OnClick(object sender, RoutedEventArgs e)
        {
            SelectFile();
        }

        private void Dalje1_OnClick(object sender, RoutedEventArgs e)
        {
            StartujUcitavanje();
        }

        private void Otkazi1_OnClick(object sender, RoutedEventArgs e)
        {
            // Raises the closing signal without cancelling anything, unlike Otkazi2.
            OnClosingSignal();
        }

        private void Otkazi2_OnClick(object sender, RoutedEventArgs e)
        {
            CancelOcitavanje();
        }

        private void Potvrdi_OnClick(object sender, RoutedEventArgs e)
        {
            Potvrdi();
        }

        private void Kopiraj_OnClick(object sender, RoutedEventArgs e)
        {
            KopirajSporneArtikle();
        }
        #endregion

    }
}
