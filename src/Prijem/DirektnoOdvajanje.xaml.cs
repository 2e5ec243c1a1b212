/*
 * Shows the direct-separation rows of one supplier receipt (PriDobID), grouped by delivery number
 * and then by customer, and keeps their separated quantities current. RunFullRefresh loads the
 * rows into OdvajanjeLista, which OdvajanjeKolekcija wraps for grouping, and then fills in each
 * row's declaration and warehouse. StartSync runs RunQtySync as a background polling loop that
 * totals separated goods per row and pushes the totals to the UI thread; StopSync cancels the loop
 * and waits for it to end. The volatile listaOsvezena flag links the two: a refresh sets it and
 * the loop then drops its time watermark. Delete actions stop the loop, delete, reload and restart
 * it.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BasicUtils;
using MSWData;
using MSWData.DataFactories;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Interaction logic for DirektnoOdvajanje.xaml
    /// </summary>
    public partial class DirektnoOdvajanje : UserControl
    {
        /// <summary>
        /// Created by StartSync and cancelled by StopSync; the continuation sets it back to null
        /// once the loop has ended.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Non-null while a polling loop exists. StartSync uses it as its guard, StopSync polls it
        /// to detect the end, and the delete methods read it to decide whether to restart the loop.
        /// </summary>
        private Task syncTask;
        // Set by a full refresh once its rows are in the list; the sync loop then drops its
        // watermark, so the new rows get their separated quantities on the next pass.
        private volatile bool listaOsvezena;

        #region Dependency Properties

        /// <summary>
        /// Every query in this control filters on this receipt id. The parameterless constructor
        /// leaves it at 0.
        /// </summary>
        public static readonly DependencyProperty PriDobIDProperty = DependencyProperty.Register("PriDobID", typeof(int), typeof(DirektnoOdvajanje));

        public int PriDobID
        {
            get => (int) GetValue(PriDobIDProperty);
            set => SetValue(PriDobIDProperty, value);
        }


        /// <summary>
        /// Holds the last error text. Each successful sync pass sets it back to null.
        /// </summary>
        public static readonly DependencyProperty StatusMessageProperty = DependencyProperty.Register("StatusMessage", typeof(string), typeof(DirektnoOdvajanje));

        public string StatusMessage
        {
            get => (string) GetValue(StatusMessageProperty);
            set => SetValue(StatusMessageProperty, value);
        }


        /// <summary>
        /// Grouped view over OdvajanjeLista. The grouping is set up in InitCollection.
        /// </summary>
        public static readonly DependencyProperty OdvajanjeKolekcijaProperty = DependencyProperty.Register("OdvajanjeKolekcija", typeof(ListCollectionView), typeof(DirektnoOdvajanje));

        public ListCollectionView OdvajanjeKolekcija
        {
            get => (ListCollectionView) GetValue(OdvajanjeKolekcijaProperty);
            set => SetValue(OdvajanjeKolekcijaProperty, value);
        }


        /// <summary>
        /// Backing list for the view. The sync loop looks rows up in it by doID through
        /// getItemByKey.
        /// </summary>
        public static readonly DependencyProperty OdvajanjeListaProperty = DependencyProperty.Register("OdvajanjeLista", typeof(DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>), typeof(DirektnoOdvajanje));

        public DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel> OdvajanjeLista
        {
            get => (DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>) GetValue(OdvajanjeListaProperty);
            set => SetValue(OdvajanjeListaProperty, value);
        }


        /// <summary>
        /// Set by the sync loop: true only when the receipt's signalling state is 1 or 6. It is
        /// forced to false after any failed pass.
        /// </summary>
        public static readonly DependencyProperty CanEditOdvajanjeProperty = DependencyProperty.Register("CanEditOdvajanje", typeof(bool), typeof(DirektnoOdvajanje));

        public bool CanEditOdvajanje
        {
            get => (bool) GetValue(CanEditOdvajanjeProperty);
            set => SetValue(CanEditOdvajanjeProperty, value);
        }

        #endregion

        #region Routed Events

        /// <summary>
        /// Handled by CommandBinding_OnExecuted, which expects a CollectionViewGroup as its
        /// parameter.
        /// </summary>
        public static RoutedCommand HeaderCommand = new RoutedCommand();

        #endregion

        #region Brushes

        /// <summary>
        /// Colours used by Dg_odvajanja_OnTargetUpdated for the separated-quantity cell:
        /// UnderBrush, OkBrush and OverBrush mark less than, equal to and more than the quantity to
        /// separate.
        /// </summary>
        public static Brush UnderBrush = Brushes.DarkGray;
        public static Brush OkBrush = Brushes.DarkGreen;
        public static Brush OverBrush = Brushes.DarkRed;
        public static Brush NoBrush = Brushes.Violet;

        #endregion


        #region Constructors

        /// <summary>
        /// The list must exist before InitCollection wraps it in the view, and both must exist
        /// before InitializeComponent so that bindings find them. This constructor loads no rows
        /// and starts no sync.
        /// </summary>
        public DirektnoOdvajanje()
        {
            OdvajanjeLista = new DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>();

            InitCollection();
            InitializeComponent();
        }

        /// <summary>
        /// PriDobID is set first because RunFullRefresh queries by it. The refresh is not awaited,
        /// so the constructor returns while loading continues and any failure shows up only in
        /// StatusMessage. Syncing still needs a separate StartSync call.
        /// </summary>
        public DirektnoOdvajanje(int priDobID)
        {
            PriDobID = priDobID;
            OdvajanjeLista = new DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>();
            InitCollection();
            InitializeComponent();
            RunFullRefresh(); // from start

        }

        #endregion


        /// <summary>
        /// Delivery number is the outer grouping and customer the inner one. Customer groups are
        /// therefore the bottom level, which CommandBinding_OnExecuted checks through
        /// IsBottomLevel.
        /// </summary>
        private void InitCollection()
        {
            OdvajanjeKolekcija = new ListCollectionView(OdvajanjeLista);
            OdvajanjeKolekcija.GroupDescriptions.Add(new PropertyGroupDescription("brojIsporukeDob"));
            OdvajanjeKolekcija.GroupDescriptions.Add(new PropertyGroupDescription("imeKupca"));
        }

        // Start Sync task flow
        public void StartSync()
        {
            // A second call while a loop still exists does nothing, so at most one loop runs per
            // control.
            if (syncTask == null)
            {
                cts = new CancellationTokenSource();
                // Task.Run unwraps the async loop, so the task completes when the polling loop
                // ends, and only then does the continuation below clear cts and syncTask.
                syncTask = Task.Run(() => RunQtySync(cts.Token), cts.Token);
                syncTask.ContinueWith(state =>
                {
                    // Runs on a pool thread after the loop exits. Until then syncTask stays
                    // non-null, even after cancellation.
                    cts = null;
                    syncTask = null;
                });
            }
        }

        /// <summary>
        /// Cancels and then checks every 100 ms, up to 100 times (about 10 s). It returns after
        /// that time even if the loop has not ended. The loop's delays are not given the token, so
        /// cancellation is noticed only after the current 1 s delay, or 10 s after an error.
        /// </summary>
        public async Task StopSync()
        {
            int retries = 100;

            if (cts != null) cts.Cancel();

            while (retries-- > 0 && syncTask != null)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Polls once per second until cancelled. Each pass applies totals for rows whose
        /// separation records changed since the watermark, then refreshes CanEditOdvajanje.
        /// </summary>
        protected async Task RunQtySync(CancellationToken token)
        {
            // The receipt id is read once, on the UI thread that owns the dependency property. A
            // later change to PriDobID does not reach a loop that is already running.
            int pdid = 0;
            DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel> redovi = null;
            // Watermark: the newest vreme already applied. When it is null, every row's group is
            // fetched.
            DateTime? lastT = null;

            Dispatcher.Invoke(() => pdid = PriDobID);

            while (!token.IsCancellationRequested)
            {
                try
                {
                    bool canEdit = false;

                    // Consumes the flag set by RunFullRefresh, so the freshly loaded rows get
                    // their totals on this pass.
                    if (listaOsvezena)
                    {
                        listaOsvezena = false;
                        lastT = null;
                    }

                    using (MSWEntities ent = ModelFactory.getMSWModel())
                    {
                        // Groups separation records by doID for this receipt and keeps only groups
                        // whose newest record is later than lastT. Each result carries the full
                        // sum, not a delta. Example: with lastT at 10:00:05, a row with records at
                        // 10:00:01 (3) and 10:00:07 (2) returns kolicina 5, while a row whose
                        // latest record is 10:00:03 is not returned.
                        var lista = await (from dor in ent.DirektnoOdvojenaRoba
                                           join dod in ent.DirektnoOdvajanje on dor.doID equals dod.doID
                                           where dod.priDobID == pdid
                                           group dor by dod.doID into grp
                                           where (lastT == null || grp.Max(i => i.vreme) > lastT.Value)
                                           select new
                                           {
                                               doID = grp.Key,
                                               kolicina = grp.Sum(i => i.kolicina),
                                               maxTime = grp.Max(i => i.vreme),
                                               cnt = grp.Count()
                                           })
                            .ToListAsync(token);

                        if (lista != null && lista.Any())
                        {
                            // Reads the current list reference on the UI thread. A full refresh
                            // fills this same instance rather than replacing it.
                            Dispatcher.Invoke(() => redovi = OdvajanjeLista);

                            foreach (var red in lista)
                            {
                                // The lookup runs off the UI thread against the list captured
                                // above. Rows not currently loaded, for example during a full
                                // refresh, are skipped; the refresh then resets the watermark, so
                                // their totals are reapplied on the next pass.
                                DirektnoOdvajanjeModel doItem = redovi.getItemByKey(red.doID);
                                if (doItem != null)
                                    Dispatcher.Invoke(() =>
                                    {
                                        doItem.odvKolicina = red.kolicina;
                                        doItem.odvVreme = red.maxTime;
                                        doItem.odvCount = red.cnt;
                                    });
                            }

                            // Advances the watermark to the newest time among the returned groups.
                            // The next pass then fetches only groups with later records.
                            lastT = lista.Max(i => i.maxTime);
                        }
                        // FirstOrDefault on a byte yields 0 when the receipt has no signalling
                        // row, which leaves editing off. Without an ordering, the database decides
                        // which matching row comes first.
                        byte stanje = (from ps in ent.PrijemiSignalling
                                       join ph in ent.PrijemiHederi on ps.prID equals ph.prID
                                       where ph.priDobID == pdid
                                       select ps.stID).FirstOrDefault();
                        canEdit = stanje == 1 || stanje == 6;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        StatusMessage = null;
                        CanEditOdvajanje = canEdit;
                    });
                    // Poll interval between successful passes.
                    await Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    // lastT is left unchanged on failure, so the next attempt, 10 s later, repeats
                    // the same window.
                    Dispatcher.Invoke(() => { StatusMessage = "Došlo je do problema prilikom očitavanja količina. " + ExceptionProcessing.ExtractMessage(ex); });
                    Dispatcher.Invoke(() => { CanEditOdvajanje = false; });

                    await Task.Delay(10000);
                }
            }
        }

        /// <summary>
        /// Fills the list in two phases: first the rows with their delivery, customer and article
        /// data, then per-row lookups of declaration and warehouse. Separated quantities are not
        /// loaded here; the sync loop supplies them after this method sets listaOsvezena.
        /// </summary>
        protected async Task RunFullRefresh()
        {
            try
            {
                using (MSWEntities ent = ModelFactory.getMSWModel())
                {

                    var listaOdvajanja = await (from dod in ent.DirektnoOdvajanje
                                                where dod.priDobID == PriDobID
                                                select new
                                                {
                                                    dod.priDobID,
                                                    dod.doID,
                                                    brojIsporuke = dod.DobavljaciHederi.brojIsporuke,
                                                    brojIsporukeDob = dod.DobavljaciHederi.brojIsporukeDob,
                                                    dod.odPlombe,
                                                    dod.doPlombe,
                                                    dod.barKod,
                                                    dod.sifraArtikla,
                                                    dod.zaOdvajanje,
                                                    imeKupca = dod.Kupci.imeKupca,
                                                    nazArtikla = dod.ArtikliKomadi.ArtikliOsnovno.nazArtikla,
                                                    grupacija = dod.ArtikliKomadi.ArtikliOsnovno.gtnGr,
                                                    komapk = dod.ArtikliKomadi.stepenKonverzije,
                                                    nazJedMere = dod.ArtikliKomadi.ArtikliOsnovno.JediniceMere.nazJedMere
                                                }).ToListAsync();

                    // Old rows are removed before any new row is added, so for a moment the grid
                    // is empty.
                    OdvajanjeLista.Clear();

                    foreach (var item in listaOdvajanja)
                    {
                        DirektnoOdvajanjeModel komad = new DirektnoOdvajanjeModel
                        {
                            priDobID = item.priDobID,
                            doID = item.doID,
                            brojIsporuke = item.brojIsporuke,
                            brojIsporukeDob = item.brojIsporukeDob,
                            odPlombe = item.odPlombe,
                            doPlombe = item.doPlombe,
                            barKod = item.barKod,
                            magacin = "",
                            sifraArtikla = item.sifraArtikla,
                            nazArtikla = item.nazArtikla,
                            grupacija = item.grupacija,
                            komapk = item.komapk,
                            nazJedMere = item.nazJedMere,
                            zaOdvajanje = item.zaOdvajanje,
                            imeKupca = item.imeKupca,
                        };

                        Dispatcher.Invoke(() =>
                        {
                            OdvajanjeLista.Add(komad);
                        });

                    }

                    // Set only after every row is added, so the loop's next full fetch finds them
                    // all.
                    listaOsvezena = true;

                    decimal dek = 0.0M;
                    string magac = "";
                    string brPartije = "";

                    foreach (DirektnoOdvajanjeModel dom in OdvajanjeLista)
                    {
                        // Each of the three lookups picks the first piece whose bar code matches
                        // and whose article code equals sifraArtikla, obelezje1 or obelezje2. With
                        // no match they yield 0 and null.
                        dek = (from kom in ent.Komadi
                               where kom.barKod == dom.barKod
                                     && (kom.sifraArtikla == dom.sifraArtikla
                                         || kom.obelezje1 == dom.sifraArtikla || kom.obelezje2 == dom.sifraArtikla)
                               select kom.deklaracija).FirstOrDefault();
                        magac = (from kom in ent.Komadi
                                 where kom.barKod == dom.barKod
                                       && (kom.sifraArtikla == dom.sifraArtikla
                                           || kom.obelezje1 == dom.sifraArtikla || kom.obelezje2 == dom.sifraArtikla)
                                 select kom.Lokacije.Regali.Podrucja.Magacini.nazivMagacina).FirstOrDefault();
                        brPartije = (from kods in ent.Komadi
                                     where kods.barKod == dom.barKod
                                           && (kods.sifraArtikla == dom.sifraArtikla
                                               || kods.obelezje1 == dom.sifraArtikla || kods.obelezje2 == dom.sifraArtikla)
                                     select kods.brojPartije).FirstOrDefault();

                        // Finds a closing number for this receipt, bar code, article and batch,
                        // with izmenaEvid "N", that has a StoZakljuciZaIzlaz entry with the same
                        // zziID but a different brojStZIzl. The result is 0 when there is none.
                        int brojasarzaklj = (from zzi in ent.ZakljuciZaIzlaz
                                             where zzi.priDobID == PriDobID
                                               && zzi.barKod == dom.barKod
                                               && zzi.sifraArtikla == dom.sifraArtikla
                                               && zzi.brojPartije == brPartije
                                               && zzi.izmenaEvid == "N"
                                               && ent.StoZakljuciZaIzlaz.Any(
                                                   i => i.zziID == zzi.zziID && zzi.brojStZIzl != i.brojStZIzl)
                                             select zzi.brojStZIzl).FirstOrDefault();

                        // The piece's declaration is replaced only when a closing number was found
                        // and the batch is non-empty.
                        if (brojasarzaklj > 0 && !String.IsNullOrEmpty(brPartije))
                        {
                            dek = (from zzizl in ent.StoZakljuciZaIzlaz
                                   where zzizl.brojStZIzl == brojasarzaklj
                                   select zzizl.deklKomada).FirstOrDefault();
                        }

                        // These values are written onto rows that are already in the list, so the
                        // grid can show them after the rows appear.
                        dom.deklaracija = dek;
                        dom.magacin = magac;
                    }


                }

            }
            catch (Exception ex)
            {
                // Only reports the error. Rows added before the failure stay in the list.
                Dispatcher.Invoke(() =>
                {
                    StatusMessage =  " Došlo je od problema prilikom učitavanja liste direktnih odvajanja. " +
                              ExceptionProcessing.ExtractMessage(ex);
                });
            }
        }

        /// <summary>
        /// Whether a loop ran is captured before StopSync, because the continuation clears
        /// syncTask. The finally block reloads the rows and restarts the loop even if the delete
        /// failed; the reload is not awaited.
        /// </summary>
        private async Task ClearOdvajanja()
        {
            // The polling loop is stopped for the delete and started again after it, if it ran.
            bool sinhronizacija = syncTask != null;
            try
            {
                await StopSync();
                using (MSWEntities ent = ModelFactory.getMSWModel())
                {
                    // Deletes every separation row of the receipt across all deliveries and
                    // customers.
                    var zaBrisanje = (from i in ent.DirektnoOdvajanje
                                      where i.priDobID == PriDobID
                                      select i).ToList();
                    ent.DirektnoOdvajanje.RemoveRange(zaBrisanje);
                    await ent.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom brisanja liste odvajanja. " + ExceptionProcessing.ExtractMessage(ex);
            }
            finally
            {
                RunFullRefresh();
                if (sinhronizacija) StartSync();
            }
        }

        /// <summary>
        /// Same flow as ClearOdvajanja, limited to one customer, which is matched by customer name
        /// because that is the bottom-level group's key.
        /// </summary>
        private async Task ClearOdvajanjaZaKupca(string imeKupca)
        {
            // The polling loop is stopped for the delete and started again after it, if it ran.
            bool sinhronizacija = syncTask != null;
            try
            {
                await StopSync();
                using (MSWEntities ent = ModelFactory.getMSWModel())
                {
                    var zaBrisanje = (from i in ent.DirektnoOdvajanje
                                      where i.priDobID == PriDobID && i.Kupci.imeKupca == imeKupca
                                      select i).ToList();
                    ent.DirektnoOdvajanje.RemoveRange(zaBrisanje);
                    await ent.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom brisanja liste odvajanja. " + ExceptionProcessing.ExtractMessage(ex);
            }
            finally
            {
                RunFullRefresh();
                if (sinhronizacija) StartSync();
            }
        }

        /// <summary>
        /// Opens the import control in the overlay. ClearPopup runs first so that only one popup is
        /// shown at a time.
        /// </summary>
        private async Task UcitajOdvajanja()
        {
            try
            {
                ClearPopup();
                // When the import control raises ClosingSignal, DirektnoOdvajanje_ClosingSignal
                // closes the overlay and reloads the rows.
                DirektnoOdvajanjeImport di = new DirektnoOdvajanjeImport(PriDobID);
                di.ClosingSignal += DirektnoOdvajanje_ClosingSignal;
                overlay_ctl.Items.Add(di);
                overlay_ctl.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                StatusMessage = "Došlo je do problema prilikom učitavanja liste odvajanja. " + ExceptionProcessing.ExtractMessage(ex);
            }
        }

        /// <summary>
        /// Empties the overlay and hides it.
        /// </summary>
        private void ClearPopup()
        {
            while (overlay_ctl.Items.Count > 0) overlay_ctl.Items.RemoveAt(0);
            overlay_ctl.Visibility = Visibility.Collapsed;
        }


        private void DirektnoOdvajanje_ClosingSignal(object sender, EventArgs e)
        {
            ClearPopup();
            RunFullRefresh();
        }

        private async void Btn_clear_OnClick(object sender, RoutedEventArgs e)
        {
            await ClearOdvajanja();
        }

        private async void Btn_ucitaj_OnClick(object sender, RoutedEventArgs e)
        {
            await UcitajOdvajanja();
        }

        /// <summary>
        /// The parameter is a group from the grouped view.
        /// </summary>
        private async void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CollectionViewGroup group = (CollectionViewGroup) e.Parameter;
            // A customer group deletes that customer's rows. A delivery group falls through to
            // ClearOdvajanja, which deletes all rows of the receipt, not only those of that
            // delivery.
            if (group.IsBottomLevel)
            {
                // For a bottom-level group, Name is the imeKupca value used for grouping.
                await ClearOdvajanjaZaKupca((string) group.Name);
            }
            else
            {
                await ClearOdvajanja();
            }
        }

        /// <summary>
        /// Runs on each binding target update and colours the odvKolicina cell against zaOdvajanje.
        /// Example: with zaOdvajanje 10, odvKolicina 12 gives OverBrush, 10 gives OkBrush and 7
        /// gives UnderBrush. It acts only when the updated TextBlock sits directly in a
        /// DataGridCell and its DataContext is the row model.
        /// </summary>
        private void Dg_odvajanja_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                TextBlock tb = (TextBlock) e.OriginalSource;
                if (tb.Parent is DataGridCell)
                {
                    DataGridCell dgc = (DataGridCell) tb.Parent;
                    DirektnoOdvajanjeModel doModel = (DirektnoOdvajanjeModel) tb.DataContext;
                    if (dgc.Column.SortMemberPath == "odvKolicina")
                    {
                        if (doModel.zaOdvajanje == doModel.odvKolicina)
                            dgc.Foreground = OkBrush;
                        else if (doModel.zaOdvajanje < doModel.odvKolicina)
                            dgc.Foreground = OverBrush;
                        else
                            dgc.Foreground = UnderBrush;
                    }
                }
            }
        }
    }
}
