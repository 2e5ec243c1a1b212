/*
 * Builds a per-operator performance table for a chosen date range from seven reporting database
 * functions, and exports it to an Excel workbook that carries live formulas. The constructor loads
 * coefficients once into KList, keyed by two-digit codes, and every loader passes the matching
 * entries into the tuples it builds. A refresh runs LoadData, which awaits the loaders one after
 * another, merges their rows by user ID into KDataList and then sums the totals. Editing a date or
 * a coefficient box only raises IsRefreshPending; nothing is recomputed until a refresh button
 * runs LoadData. The export walks a snapshot of KDataList, gives six worksheet rows to each
 * operator, and writes the shared group headers only while handling the first one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using MSWData;
using MSWData.DataFactories;
using MSWData.ExtensionMethods;
using MSWData.Performanse;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SupervisorDashboards.Performanse
{
    public partial class Performanse : UserControl
    {
        #region Fields

        /// <summary>
        /// True from the first step of LoadData until its last step. An exception part-way through
        /// the load leaves it set, because only the end of LoadData clears it.
        /// </summary>
        public static readonly DependencyProperty IsDataLoadingProperty;

        public static readonly DependencyProperty IsCoEditingProperty;

        public static readonly DependencyProperty IsPerfLoadingProperty;

        /// <summary>
        /// Raised by both date callbacks and by TextBoxBase_OnTextChanged, and cleared only when
        /// LoadData starts. It therefore marks the figures on screen as out of step with the
        /// current inputs.
        /// </summary>
        public static readonly DependencyProperty IsRefreshPendingProperty;

        /// <summary>
        /// Maps a coefficient code to its coefficient and is filled by LoadKList. In a code the
        /// tens digit picks the report block and the units digit picks the measure (1 picks, 2
        /// mass, 3 lines, 4 documents); code 65 is also present. Loaders and the export index it by
        /// literal codes, so a code missing here throws KeyNotFoundException.
        /// </summary>
        public static readonly DependencyProperty KListProperty;

        /// <summary>
        /// The operator rows shown in the grid. LoadData clears and refills the instance made in
        /// the constructor rather than assigning a new collection.
        /// </summary>
        public static readonly DependencyProperty KDataListProperty;

        public static readonly DependencyProperty StartDateProperty;

        public static readonly DependencyProperty EndDateProperty;

        /// <summary>
        /// Progress range and position for LoadData, which sets the range to 0..16. PGvalue goes up
        /// once after the user list, twice around each of the seven sources and once after the
        /// totals, so 1 + 14 + 1 brings a finished load to exactly 16.
        /// </summary>
        public static readonly DependencyProperty PGminProperty;

        public static readonly DependencyProperty PGmaxProperty;

        public static readonly DependencyProperty PGvalueProperty;

        #endregion Fields

        /// <summary>
        /// Registers the dependency properties. All use default metadata except the two dates,
        /// whose change callbacks mark a refresh as pending, so the bool and int properties start
        /// at false and 0 until the constructor sets them.
        /// </summary>
        static Performanse()
        {
            IsDataLoadingProperty = DependencyProperty.Register("IsDataLoading", typeof (bool), typeof (Performanse));
            IsCoEditingProperty = DependencyProperty.Register("IsCoEditing", typeof (bool), typeof (Performanse));
            IsPerfLoadingProperty = DependencyProperty.Register("IsPerfLoading", typeof (bool), typeof (Performanse));
            IsRefreshPendingProperty = DependencyProperty.Register("IsRefreshPending", typeof (bool),
                typeof (Performanse));
            KListProperty = DependencyProperty.Register("KList", typeof (Dictionary<short, Koeficijent>),
                typeof (Performanse));
            KDataListProperty = DependencyProperty.Register("KDataList", typeof (ObservableCollection<PDataItem>),
                typeof (Performanse));
            StartDateProperty = DependencyProperty.Register("StartDate", typeof (DateTime), typeof (Performanse),
                new PropertyMetadata(startDateCB));
            EndDateProperty = DependencyProperty.Register("EndDate", typeof (DateTime), typeof (Performanse),
                new PropertyMetadata(endDateCB));
            PGminProperty = DependencyProperty.Register("PGmin", typeof (int), typeof (Performanse));
            PGmaxProperty = DependencyProperty.Register("PGmax", typeof (int), typeof (Performanse));
            PGvalueProperty = DependencyProperty.Register("PGvalue", typeof (int), typeof (Performanse));
        }

        /// <summary>
        /// WPF calls this only when the effective value of StartDate actually changes, so assigning
        /// the same date again does not flag a refresh. The constructor's first assignment also
        /// fires it.
        /// </summary>
        private static void startDateCB(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as Performanse;

            if (item != null)
                item.IsRefreshPending = true;
        }

        /// <summary>
        /// Same rule as startDateCB, applied to EndDate.
        /// </summary>
        private static void endDateCB(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as Performanse;

            if (item != null)
                item.IsRefreshPending = true;
        }

        public Dictionary<short, Koeficijent> KList
        {
            get { return (Dictionary<short, Koeficijent>) GetValue(KListProperty); }
            set { SetValue(KListProperty, value); }
        }

        public ObservableCollection<PDataItem> KDataList
        {
            get { return (ObservableCollection<PDataItem>) GetValue(KDataListProperty); }
            set { SetValue(KDataListProperty, value); }
        }

        public bool IsDataLoading
        {
            get { return (bool) GetValue(IsDataLoadingProperty); }
            set { SetValue(IsDataLoadingProperty, value); }
        }

        public bool IsCoEditing
        {
            get { return (bool) GetValue(IsCoEditingProperty); }
            set { SetValue(IsCoEditingProperty, value); }
        }

        public bool IsPerfLoading
        {
            get { return (bool) GetValue(IsPerfLoadingProperty); }
            set { SetValue(IsPerfLoadingProperty, value); }
        }

        public bool IsRefreshPending
        {
            get { return (bool) GetValue(IsRefreshPendingProperty); }
            set { SetValue(IsRefreshPendingProperty, value); }
        }

        /// <summary>
        /// LoadData uses only the date part: it moves the start to midnight and the end to
        /// 23:59:59.
        /// </summary>
        public DateTime StartDate
        {
            get { return (DateTime) GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        public DateTime EndDate
        {
            get { return (DateTime) GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        public int PGmin
        {
            get { return (int) GetValue(PGminProperty); }
            set { SetValue(PGminProperty, value); }
        }

        public int PGmax
        {
            get { return (int) GetValue(PGmaxProperty); }
            set { SetValue(PGmaxProperty, value); }
        }

        public int PGvalue
        {
            get { return (int) GetValue(PGvalueProperty); }
            set { SetValue(PGvalueProperty, value); }
        }

        /// <summary>
        /// Sets the flags and dates, creates the row collection, builds the XAML tree and then
        /// loads the coefficients synchronously from the database on the UI thread. No report data
        /// is fetched here; rows appear only after a refresh button runs LoadData.
        /// </summary>
        public Performanse()
        {
            this.IsDataLoading = false;
            // Set to false here, but the date assignments below set it back to true. Each new date
            // differs from the DateTime default, so its callback fires, and after construction a
            // refresh is shown as pending.
            this.IsRefreshPending = false;
            this.IsCoEditing = false;
            this.IsPerfLoading = false;

            this.EndDate = DateTime.Now;
            // First day of EndDate's month at midnight. For example, an EndDate on day 17 at 14:05
            // gives day 1 of the same month at 00:00, so the default range runs from the start of
            // the month to today.
            this.StartDate = new DateTime(EndDate.Year, EndDate.Month, 1);
            
            this.KDataList = new ObservableCollection<PDataItem>();

            InitializeComponent();

            this.LoadKList();
        }

        /// <summary>
        /// Makes the table hold the 35 seeded coefficient codes and copies them into KList. A row
        /// count other than 35 wipes the table and reseeds every value to 1, which discards saved
        /// values. The check counts rows only, not which codes they carry.
        /// </summary>
        private void LoadKList()
        {
            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                // Reads the whole table into memory; its row count decides whether to reseed.
                List<Koeficijenti> klist = ent.Koeficijenti.ToList();

                if (klist.Count != 35)
                {
                    // Deletes every row, and SaveChanges commits the delete before any seeding.
                    // Clearing klist afterwards makes the seeding branch below run.
                    ent.Koeficijenti.RemoveRange(ent.Koeficijenti);
                    ent.SaveChanges();
                    klist.Clear();
                }

                // KList is created only on the first call. Later calls clear and refill the same
                // instance.
                if (this.KList == null)
                    this.KList = new Dictionary<short, Koeficijent>();

                // Runs for an empty table as well as after the wipe above.
                if (!klist.Any())
                {
                    Koeficijenti tk = null;

                    // Seeds 34 codes as tens digit = group, units digit = position within the
                    // group. Examples: k=0 gives 1+10=11, k=3 gives 14, k=4 gives 21, and k=33
                    // gives 2+90=92. The result is 11–14, 21–24 … 81–84, 91, 92.
                    for (short k = 0; k < 34; k++)
                    {
                        tk = new Koeficijenti()
                        {
                            koeficijent = (short) ((k%4 + 1) + (k/4 + 1)*10),
                            vrednost = 1
                        };

                        ent.Koeficijenti.Add(tk);
                    }

                    // The loop's units digit never goes above 4, so it cannot produce code 65.
                    // This row is added on its own, which brings the total to 35 and matches the
                    // count checked above.
                    tk = new Koeficijenti()
                    {
                        koeficijent = 65,
                        vrednost = 1
                    };

                    ent.Koeficijenti.Add(tk);
                    ent.SaveChanges();
                    // Re-reads the table after saving, so KList is filled from the rows as stored.
                    klist = ent.Koeficijenti.ToList();
                }

                // Cleared before refilling, so codes no longer in the table do not stay in KList.
                KList.Clear();

                foreach (Koeficijenti v in klist)
                {
                    // Dictionary.Add throws on a repeated key, so two rows with the same
                    // koeficijent make the load fail at this point.
                    KList.Add(v.koeficijent, new Koeficijent()
                    {
                        index = v.koeficijent,
                        value = v.vrednost
                    });
                }
            }
        }

        /// <summary>
        /// Writes the KList values back to the table. Codes already stored get their vrednost
        /// replaced, missing codes are inserted, and rows whose code is not in KList are left as
        /// they are. Every change goes out in the single SaveChanges at the end.
        /// </summary>
        private void SaveKList()
        {
            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                foreach (var k in KList)
                {
                    // Rebuilt on every pass. Its entities come from a query on ent and are tracked
                    // by it, so setting vrednost on one marks that row for update when SaveChanges
                    // runs.
                    var klist = ent.Koeficijenti.ToDictionary(i => i.koeficijent, p => p);

                    if (klist.ContainsKey(k.Key))
                        klist[k.Key].vrednost = k.Value.value;
                    else
                        ent.Koeficijenti.Add(new Koeficijenti() {koeficijent = k.Key, vrednost = k.Value.value});
                }

                // Entity Framework runs SaveChanges in one transaction, so a failure stores none
                // of the edits.
                ent.SaveChanges();
            }
        }

        /// <summary>
        /// Rebuilds KDataList for the current date range. The user list and the seven report
        /// sources are awaited one after another. Each source's rows are matched to operator rows
        /// by uID: a row is created the first time a uID appears, and otherwise the existing row
        /// gets only that source's prefixed fields, so sources never overwrite each other. Totals
        /// are summed at the end and the grid is refreshed.
        /// </summary>
        private async Task LoadData()
        {
            // Turns the fill ratio from the delivery sources into a percentage. For example, a
            // ratio of 0.85 becomes 85.
            var basisForCalc = 100;
            IsDataLoading = true;
            // Cleared at the start, so a date or coefficient edit made during one of the awaits
            // below sets it again.
            IsRefreshPending = false;

            PGmin = 0;
            PGmax = 16;
            PGvalue = 0;

            // Drops the previous run's rows. The grid is already empty when the first await
            // yields.
            KDataList.Clear();

            // uIDs that already have a row in KDataList during this run. Each source uses it to
            // choose between creating a row and looking one up.
            HashSet<short> loaded = new HashSet<short>();

            // Passed unchanged, together with the date range, to every report function.
            short[] acts = new short[]{7,8};

            // Covers whole days whatever time the date properties carry. The start drops to
            // 00:00:00 and the end rises to 23:59:59 of EndDate's day, so equal start and end
            // dates select one full day.
            var startDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
            var endDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, 23, 59, 59);

            // Every Korisnici row, keyed by uID. Each uID a report returns must be present: the
            // indexer used below throws KeyNotFoundException for an absent key before the ?.
            // operator is reached.
            var users = await LoadUsers();

            PGvalue++;
            var ulaganjaStanice = await LoadUlaganjaStanice(acts, startDate, endDate);
            PGvalue++;

            // Station receiving. Each of the other six sources repeats this create-or-find pattern
            // and writes only its own field prefix: US, UMOk, UMMo, UMVi, ISTN, ISMo or POMo.
            foreach (var item in ulaganjaStanice)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    // Every row is given KList as its Koeficijenti.
                    result.Koeficijenti = KList;

                    // Rows enter KDataList in the order of their first appearance across the
                    // sources. An operator who shows up only in inventory, for example, ends up
                    // last.
                    KDataList.Add(result);
                }
                else
                {
                    // Linear search. It finds a row whenever loaded contains the uID, because
                    // loaded and KDataList are filled together within this run.
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                // Each ?? 0 stores zero when the source has no row data or no tuple for that
                // measure, so a missing measure reads as zero rather than null.
                result.US_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.US_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.US_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.US_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.US_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.US_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.US_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.US_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.US_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.US_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.US_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.US_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                // Hours come from the picks tuple only. The loaders give all four tuples of a
                // source the same ukupnoVreme.
                result.US_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;
                // The source's combined points, which feed TotalPoena after all sources are
                // merged.
                result.US_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Source built with coefficients 21 to 24; its values fill the UMOk fields.
            var ulaganjeMobOk = await LoadUlaganjeMobOk(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in ulaganjeMobOk)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.UMOk_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.UMOk_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.UMOk_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.UMOk_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.UMOk_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.UMOk_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.UMOk_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.UMOk_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.UMOk_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.UMOk_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.UMOk_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.UMOk_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                result.UMOk_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;
                result.UMOk_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Source built with coefficients 31 to 34; its values fill the UMMo fields.
            var ulaganjeMobManjak = await LoadUlaganjeMobManjak(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in ulaganjeMobManjak)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.UMMo_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.UMMo_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.UMMo_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.UMMo_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.UMMo_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.UMMo_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.UMMo_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.UMMo_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.UMMo_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.UMMo_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.UMMo_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.UMMo_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                result.UMMo_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;
                result.UMMo_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Source built with coefficients 41 to 44; its values fill the UMVi fields.
            var ulaganjeMobVisak = await LoadUlaganjeMobVisak(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in ulaganjeMobVisak)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.UMVi_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.UMVi_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.UMVi_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.UMVi_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.UMVi_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.UMVi_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.UMVi_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.UMVi_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.UMVi_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.UMVi_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.UMVi_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.UMVi_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                result.UMVi_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;
                result.UMVi_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // First source with targets. Besides the four counts it supplies zadato, the fill
            // percentage and a second set of points, poen_p, built with the koef_i_p coefficients
            // 51 to 54.
            var isporukaStanice = await LoadIsporukaStanice(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in isporukaStanice)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);
                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.ISTN_brojPikova_zadato = skupPodataka?.BrojPikova?.zadato ?? 0;
                result.ISTN_tezina_zadato = skupPodataka?.Masa?.zadato ?? 0;
                result.ISTN_brojDokumenata_zadato = skupPodataka?.BrojDokumenata?.zadato ?? 0;
                result.ISTN_brojLinija_zadato = skupPodataka?.BrojLinija?.zadato ?? 0;

                result.ISTN_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.ISTN_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.ISTN_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.ISTN_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.ISTN_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.ISTN_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.ISTN_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.ISTN_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.ISTN_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.ISTN_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.ISTN_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.ISTN_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                result.ISTN_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;

                // Multiplies ispunjeno_p by basisForCalc. If the data, the tuple or the ratio is
                // null, the product is null and ?? stores 0.
                result.ISTN_brojPikova_ispProc = (skupPodataka?.BrojPikova?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISTN_tezina_ispProc = (skupPodataka?.Masa?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISTN_brojLinija_ispProc = (skupPodataka?.BrojLinija?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISTN_brojDokumenata_ispProc = (skupPodataka?.BrojDokumenata?.ispunjeno_p * basisForCalc) ?? 0;

                result.ISTN_brojPikova_poen_p = skupPodataka?.BrojPikova?.poen_p ?? 0;
                result.ISTN_tezina_poen_p = skupPodataka?.Masa?.poen_p ?? 0;
                result.ISTN_brojLinija_poen_p = skupPodataka?.BrojLinija?.poen_p ?? 0;
                result.ISTN_brojDokumenata_poen_p = skupPodataka?.BrojDokumenata?.poen_p ?? 0;

                result.ISTN_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Mobile delivery follows the station delivery layout, using coefficients 71 to 74 as
            // koef_i_p and 81 to 84 as koef_i.
            var isporukaMob = await LoadIsporukaMob(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in isporukaMob)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.ISMo_brojPikova_zadato = skupPodataka?.BrojPikova?.zadato ?? 0;
                result.ISMo_tezina_zadato = skupPodataka?.Masa?.zadato ?? 0;
                result.ISMo_brojDokumenata_zadato = skupPodataka?.BrojDokumenata?.zadato ?? 0;
                result.ISMo_brojLinija_zadato = skupPodataka?.BrojLinija?.zadato ?? 0;

                result.ISMo_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.ISMo_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;
                result.ISMo_brojDokumenata_ispunjeno = skupPodataka?.BrojDokumenata?.ispunjeno ?? 0;
                result.ISMo_brojLinija_ispunjeno = skupPodataka?.BrojLinija?.ispunjeno ?? 0;

                result.ISMo_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.ISMo_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;
                result.ISMo_brojDokumenata_poSatu = skupPodataka?.BrojDokumenata?.isp_po_satu ?? 0;
                result.ISMo_brojLinija_poSatu = skupPodataka?.BrojLinija?.isp_po_satu ?? 0;

                result.ISMo_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.ISMo_tezina_poen = skupPodataka?.Masa?.poen ?? 0;
                result.ISMo_brojDokumenata_poen = skupPodataka?.BrojDokumenata?.poen ?? 0;
                result.ISMo_brojLinija_poen = skupPodataka?.BrojLinija?.poen ?? 0;

                result.ISMo_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;

                result.ISMo_brojPikova_ispProc = (skupPodataka?.BrojPikova?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISMo_tezina_ispProc = (skupPodataka?.Masa?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISMo_brojLinija_ispProc = (skupPodataka?.BrojLinija?.ispunjeno_p * basisForCalc) ?? 0;
                result.ISMo_brojDokumenata_ispProc = (skupPodataka?.BrojDokumenata?.ispunjeno_p * basisForCalc) ?? 0;

                result.ISMo_brojPikova_poen_p = skupPodataka?.BrojPikova?.poen_p ?? 0;
                result.ISMo_tezina_poen_p = skupPodataka?.Masa?.poen_p ?? 0;
                result.ISMo_brojLinija_poen_p = skupPodataka?.BrojLinija?.poen_p ?? 0;
                result.ISMo_brojDokumenata_poen_p = skupPodataka?.BrojDokumenata?.poen_p ?? 0;

                result.ISMo_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Inventory supplies only picks and mass tuples, built with coefficients 91 and 92, so
            // only those POMo fields are written.
            var popisMob = await LoadPopisMob(acts, startDate, endDate);
            PGvalue++;
            foreach (var item in popisMob)
            {
                PDataItem result = null;

                short uId = item.Key;

                if (!loaded.Contains(uId))
                {
                    loaded.Add(uId);

                    result = new PDataItem()
                    {
                        uID = uId,
                    };

                    result.operater = users[uId]?.ime;
                    result.Koeficijenti = KList;

                    KDataList.Add(result);
                }
                else
                {
                    result = KDataList.Where(i => i.uID == uId).FirstOrDefault();
                }

                var skupPodataka = item.Value;

                result.POMo_brojPikova_ispunjeno = skupPodataka?.BrojPikova?.ispunjeno ?? 0;
                result.POMo_tezina_ispunjeno = skupPodataka?.Masa?.ispunjeno ?? 0;

                result.POMo_brojPikova_poSatu = skupPodataka?.BrojPikova?.isp_po_satu ?? 0;
                result.POMo_tezina_poSatu = skupPodataka?.Masa?.isp_po_satu ?? 0;

                result.POMo_brojPikova_poen = skupPodataka?.BrojPikova?.poen ?? 0;
                result.POMo_tezina_poen = skupPodataka?.Masa?.poen ?? 0;

                result.POMo_vremeTotal_H = skupPodataka?.BrojPikova?.vremeH ?? 0;
                result.POMo_zbir_poena = skupPodataka?.zbirPoena ?? 0;
            }
            PGvalue++;

            // Per-row totals over all seven sources. A source in which the operator did not appear
            // writes nothing to that row during this run.
            foreach (var item in KDataList)
            {
                item.TotalPoena = item.US_zbir_poena + item.UMOk_zbir_poena + item.UMMo_zbir_poena +
                                  item.UMVi_zbir_poena + item.ISTN_zbir_poena + item.ISMo_zbir_poena +
                                  item.POMo_zbir_poena;

                // Adds each source's hours, so an operator who worked in several sources gets all
                // of those hours summed.
                item.TotalVremena = item.US_vremeTotal_H + item.UMOk_vremeTotal_H + item.UMMo_vremeTotal_H +
                                    item.UMVi_vremeTotal_H + item.ISTN_vremeTotal_H + item.ISMo_vremeTotal_H +
                                    item.POMo_vremeTotal_H;
            }
            PGvalue++;

            // Items.Refresh makes the grid re-read every row, so values written into rows after
            // they were added are shown.
            mainGrid.Items.Refresh();

            // Reached only when every await above has completed.
            IsDataLoading = false;
        }

        /// <summary>
        /// The await sits inside the using block, so the context stays open until the query
        /// finishes. Returning the task without awaiting would dispose ent while the query still
        /// needs it.
        /// </summary>
        private async Task<Dictionary<short, Korisnici>> LoadUsers()
        {
            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                return await ent.Korisnici.ToDictionaryAsync(i => i.uID, u => u);
            }
        }

        #region Loaders

        /// <summary>
        /// Station receiving uses coefficients 11 to 14 (picks, mass, lines, documents) as koef_i,
        /// with koef_i_p set to 0 because this source has no targets. Each report row becomes one
        /// SkupPodataka keyed by uID, and ToDictionary throws if the function returns two rows for
        /// the same uID.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadUlaganjaStanice(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k11, k12, k13, k14;

            // Read before the context opens, so a code missing from KList throws before any
            // database work starts.
            k11 = KList[11].value;
            k12 = KList[12].value;
            k13 = KList[13].value;
            k14 = KList[14].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                // Calls the database function with the whole-day range and acts, and materialises
                // the rows asynchronously while ent is still open.
                var query = await ent.f_report_UlozStanic_Ispunj(startTime, endTime, acts).ToListAsync();

                // All four tuples receive the same ukupnoVreme, which LoadData reads back only
                // from the picks tuple.
                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Prijem robe",
                    Opis = "Ulaz robe registrovan na čekerskim stanicama",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k11,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k12,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k13,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDok,
                        koef_i = k14,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    }
                });
            }
        }

        /// <summary>
        /// Station delivery puts coefficients 51 to 54 in koef_i_p and 61 to 64 in koef_i. The
        /// query also supplies target picks and target mass; for lines and documents, the same
        /// column fills both ispunjeno and zadato.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadIsporukaStanice(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k51, k52, k53, k54, k61, k62, k63, k64, k65;

            k51 = KList[51].value;
            k52 = KList[52].value;
            k53 = KList[53].value;
            k54 = KList[54].value;
            k61 = KList[61].value;
            k62 = KList[62].value;
            k63 = KList[63].value;
            k64 = KList[64].value;
            k65 = KList[65].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                // Same call shape as the other loaders, using the station delivery function.
                var query = await ent.f_report_IsporStanic_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Prijem robe",
                    Opis = "Ulaz robe registrovan na čekerskim stanicama",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k61,
                        koef_i_p = k51,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.zadatoPikova
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k62,
                        koef_i_p = k52,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.zadataMasa
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k63,
                        koef_i_p = k53,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brLinija
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDokumenata,
                        koef_i = k64,
                        koef_i_p = k54,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brDokumenata
                    }
                });
            }
        }

        /// <summary>
        /// Mobile receiving, correct quantity, uses coefficients 21 to 24 in koef_i with koef_i_p
        /// set to 0. Only the lines and documents tuples get zadato, copied from the same column as
        /// ispunjeno; picks and mass leave it unset.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadUlaganjeMobOk(short[] acts,
            DateTime startTime, DateTime endTime)
        {
            decimal k21, k22, k23, k24;

            k21 = KList[21].value;
            k22 = KList[22].value;
            k23 = KList[23].value;
            k24 = KList[24].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                var query = await ent.f_report_UlozMTT_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Ulaganje robe - tačna količina",
                    Opis = "Ulaganje robe mobilnim terminalima - tačna količina",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k21,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k22,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k23,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brLinija
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDokumenata,
                        koef_i = k24,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brDokumenata
                    }
                });
            }
        }

        /// <summary>
        /// Same shape as LoadUlaganjeMobOk, with coefficients 31 to 34 and a different database
        /// function.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadUlaganjeMobManjak(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k31, k32, k33, k34;

            k31 = KList[31].value;
            k32 = KList[32].value;
            k33 = KList[33].value;
            k34 = KList[34].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                var query = await ent.f_report_UlozMMo_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Ulaganje robe - manjak",
                    Opis = "Ulaganje robe mobilnim terminalima - manjak",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k31,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k32,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k33,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brLinija
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDokumenata,
                        koef_i = k34,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brDokumenata
                    }
                });
            }
        }

        /// <summary>
        /// Same shape as LoadUlaganjeMobOk, with coefficients 41 to 44 and a different database
        /// function.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadUlaganjeMobVisak(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k41, k42, k43, k44;

            k41 = KList[41].value;
            k42 = KList[42].value;
            k43 = KList[43].value;
            k44 = KList[44].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                var query = await ent.f_report_UlozMMv_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Ulaganje robe - višak",
                    Opis = "Ulaganje robe mobilnim terminalima - višak",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k41,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k42,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k43,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brLinija
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDokumenata,
                        koef_i = k44,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brDokumenata
                    }
                });
            }
        }

        /// <summary>
        /// Mobile delivery puts coefficients 71 to 74 in koef_i_p and 81 to 84 in koef_i, and takes
        /// target picks and target mass from the query.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadIsporukaMob(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k71, k72, k73, k74, k81, k82, k83, k84;

            k71 = KList[71].value;
            k72 = KList[72].value;
            k73 = KList[73].value;
            k74 = KList[74].value;
            k81 = KList[81].value;
            k82 = KList[82].value;
            k83 = KList[83].value;
            k84 = KList[84].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                var query = await ent.f_report_IsporMTT_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Ulaganje robe - višak",
                    Opis = "Ulaganje robe mobilnim terminalima - višak",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k81,
                        koef_i_p = k71,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.zadatoPikova
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k82,
                        koef_i_p = k72,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.zadataMasa
                    },
                    BrojLinija = new PTuple()
                    {
                        ispunjeno = u.brLinija,
                        koef_i = k83,
                        koef_i_p = k73,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brLinija
                    },
                    BrojDokumenata = new PTuple()
                    {
                        ispunjeno = u.brDokumenata,
                        koef_i = k84,
                        koef_i_p = k74,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = u.brDokumenata
                    }
                });
            }
        }

        /// <summary>
        /// Inventory builds only picks and mass tuples, with coefficients 91 and 92 and zadato
        /// fixed at 0. LoadData reads only these two.
        /// </summary>
        private async Task<Dictionary<short, SkupPodataka>> LoadPopisMob(short[] acts, 
            DateTime startTime, DateTime endTime)
        {
            decimal k91, k92;

            k91 = KList[91].value;
            k92 = KList[92].value;

            using (MSWEntities ent = ModelFactory.getMSWModel())
            {
                var query = await ent.f_report_PopisMTT_Ispunj(startTime, endTime, acts).ToListAsync();

                return query.ToDictionary(i => i.uID, u => new SkupPodataka
                {
                    TipAktivnosti = PTipoviAktivnosti.prijem_robe,
                    TipTerminala = PTipoviTerminala.cekerski_terminal,
                    Naziv = "Popis Robe",
                    Opis = "Popis robe mobilnim terminalima",
                    BrojPikova = new PTuple()
                    {
                        ispunjeno = u.brojPikova,
                        koef_i = k91,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = 0
                    },
                    Masa = new PTuple()
                    {
                        ispunjeno = u.ukupnaMasa,
                        koef_i = k92,
                        koef_i_p = 0,
                        Naziv = "",
                        Opis = "",
                        vreme = u.ukupnoVreme,
                        zadato = 0
                    }
                });
            }
        }
        #endregion

        //Command handlers
        private async void Performanse_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reloads using the current dates and the KList in memory. Because of the await, the parts
        /// of LoadData after each awaited query resume on the UI thread.
        /// </summary>
        private async void OsveziD_OnClick(object sender, RoutedEventArgs e)
        {
            await LoadData();

        }

        /// <summary>
        /// Saves KList first, then reloads. The loaders read coefficients from KList, not from the
        /// table, so the save decides only what is stored; the reload is what applies edited values
        /// to the points.
        /// </summary>
        private async void OSveziK_OnClick(object sender, RoutedEventArgs e)
        {
            SaveKList();
            await LoadData();
        }

        /// <summary>
        /// Marks the figures on screen as stale after any edit in a text box wired to this handler.
        /// Nothing is recomputed here.
        /// </summary>
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsRefreshPending = true;
        }

        #region UIHelpers

        /// <summary>
        /// Selects the whole entry on focus, so typing replaces the coefficient instead of
        /// inserting into it.
        /// </summary>
        private void KText_OnGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Repeats the selection on mouse-up, so the text is still fully selected after a click.
        /// </summary>
        private void KText_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
        #endregion

        /// <summary>
        /// Context-menu route to the export.
        /// </summary>
        private void ContextExcelExport_OnClick(object sender, RoutedEventArgs e)
        {
            IzveziUExcel();
        }

        /// <summary>
        /// Builds the workbook in memory, then asks for a file and saves only if one is chosen.
        /// Rows 1 and 2 hold group headers. Each operator takes six rows starting at row 3: a label
        /// row with uID, name and column captions, four data rows (picks, mass, lines, documents)
        /// and a sums row. Any exception ends in a message box with nothing saved.
        /// </summary>
        private void IzveziUExcel()
        {

            try
            {
                using (ExcelPackage ep = new ExcelPackage())
                {
                    // Stays false until the first operator's block has merged every group header;
                    // it guards every merge in rows 1 and 2.
                    bool hdrAdded = false;
                    Color uc1Color = Color.DarkGreen;
                    Color uc2Color = Color.LightGreen;
                    Color ic1Color = Color.DarkBlue;
                    Color ic2Color = Color.LightBlue;
                    Color pc1Color = Color.DarkMagenta;
                    Color pc2Color = Color.LightPink;

                    // The dark styles, with white text, colour the row-1 groups, and the light
                    // styles colour the row-2 subgroups. Receiving, delivery and inventory each
                    // get one pair of colours.
                    var uc1S = ep.Workbook.Styles.CreateNamedStyle("UlaganjeDark");
                    uc1S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    uc1S.Style.Font.Color.SetColor(Color.White);
                    uc1S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    uc1S.Style.Fill.BackgroundColor.SetColor(uc1Color);

                    var ic1S = ep.Workbook.Styles.CreateNamedStyle("IsporukaDark");
                    ic1S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    ic1S.Style.Font.Color.SetColor(Color.White);
                    ic1S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ic1S.Style.Fill.BackgroundColor.SetColor(ic1Color);

                    var pc1S = ep.Workbook.Styles.CreateNamedStyle("PopisDark");
                    pc1S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    pc1S.Style.Font.Color.SetColor(Color.White);
                    pc1S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    pc1S.Style.Fill.BackgroundColor.SetColor(pc1Color);

                    var uc2S = ep.Workbook.Styles.CreateNamedStyle("UlaganjeLight");
                    uc2S.Style.Font.Color.SetColor(Color.Black);
                    uc2S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    uc2S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    uc2S.Style.Fill.BackgroundColor.SetColor(uc2Color);

                    var ic2S = ep.Workbook.Styles.CreateNamedStyle("IsporukaLight");
                    ic2S.Style.Font.Color.SetColor(Color.Black);
                    ic2S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    ic2S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ic2S.Style.Fill.BackgroundColor.SetColor(ic2Color);

                    var pc2S = ep.Workbook.Styles.CreateNamedStyle("PopisLight");
                    pc2S.Style.Font.Color.SetColor(Color.Black);
                    pc2S.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    pc2S.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    pc2S.Style.Fill.BackgroundColor.SetColor(pc2Color);

                    // Makes Worksheets[1] refer to the first sheet, the one added below.
                    ep.Compatibility.IsWorksheets1Based = true;

                    ep.Workbook.Worksheets.Add("Performanse pikera");
                    var ews = ep.Workbook.Worksheets[1];
                    ews.Select();

                    // Exports a copied list, so a refresh that changes KDataList does not change
                    // which rows are written.
                    List<PDataItem> itemsToPrint = KDataList.ToList();
                    // The first operator starts below the two header rows.
                    int rowIndex = 3;
                    int colIndex = 1;
                    // Starts at 1 and becomes 3, the column of the row labels, once the first
                    // caption pass has run; every data row restarts from it.
                    int ulaganjeStartColIndex = 1;
                    int blokStartColIndex = 1;
                    int startRowIndex = 1;
                    int colHeaderRowIndex = 1;
                    int headerRowIndex = 2;
                    int startColIndex = 0;
                    int endColIndex = 0;
                    int endRowIndex = 0;

                    // For each operator, holds the Vreme online cell of each of the seven blocks
                    // on the picks row.
                    List<ExcelAddress> vremeAddresses = new List<ExcelAddress>();

                    // Grey caption cells for columns 1 and 2 across both header rows; only row 2
                    // gets text.
                    using (var hdrCells = ews.Cells[colHeaderRowIndex, colIndex, headerRowIndex, 2])
                    {
                        hdrCells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        hdrCells.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                        hdrCells.Style.Font.Color.SetColor(Color.Black);
                        hdrCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        hdrCells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        hdrCells.Style.WrapText = true;
                    }
                    ews.Cells[headerRowIndex, 1].Value = "uID";
                    ews.Cells[headerRowIndex, 2].Value = "Operater";

                    foreach (PDataItem item in itemsToPrint)
                    {
                        // Each operator's label row starts at column 1: uID goes in column 1 and
                        // the name in column 2, leaving colIndex at 2.
                        colIndex = 1;
                        vremeAddresses.Clear();
                        ews.Cells[rowIndex, colIndex].Value = item.uID;
                        ews.Cells[rowIndex, ++colIndex].Value = item.operater;

                        // Labels for the first block go in column 3, in the four rows below the
                        // label row.
                        GenerisiRowHeadere(ews, rowIndex, ++colIndex);

                        // Always 3. Every data row resets colIndex to this value and
                        // pre-increments it, so the row's first value lands in column 4.
                        ulaganjeStartColIndex = colIndex;

                        // Four receiving blocks of five captions each, in columns 4–8, 10–14,
                        // 16–20 and 22–26. The row labels written after each block go into the
                        // next column (9, 15, 21, 27), which starts the following block. The
                        // numbers 1 to 4 in the Koef and Poen captions only label the block and do
                        // not pick a coefficient.
                        for (int i = 0; i < 4; i++)
                        {
                            //Headeri po uslugama / prijem
                            colIndex = GenerisiUS_ColHeadere(ews, rowIndex, ++colIndex, (short) (i + 1));
                            GenerisiRowHeadere(ews, rowIndex, ++colIndex);
                        }
 
                        // Two delivery blocks of nine captions each, in columns 28–36 and 38–46,
                        // with row labels in 37 and 47. The caption number pairs are 5/6 and 7/8.
                        for (int i = 0; i < 2; i++)
                        {
                            //Headeri po uslugama / isporuka sa stanice
                            colIndex = GenerisiIS_ColHeadere(ews, rowIndex, ++colIndex, (short) ((i*2) + 5), (short) ((i*2) + 6));
                            GenerisiRowHeadere(ews, rowIndex, ++colIndex);
                        }

                        //Headeri po uslugama / popis robe
                        colIndex = GenerisiPS_ColHeadere(ews, rowIndex, ++colIndex, 9);

                        //Vraćam se na prvu kolonu
                        colIndex = ulaganjeStartColIndex;

                        // The picks row sits directly under the label row. startRowIndex keeps it
                        // as the top of every SUM range for this operator.
                        rowIndex = rowIndex + 1;
                        startRowIndex = rowIndex;
                        // blokStartColIndex marks where each subgroup header starts and
                        // startColIndex marks where the top-level group starts. Both are
                        // reassigned before every block.
                        blokStartColIndex = colIndex;
                        startColIndex = colIndex;

                        // Picks for station receiving fill columns 4 to 8, with the points formula
                        // in column 8.
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_vremeTotal_H;


                        // Records the Vreme online cell for the operator's hour total.
                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);

                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[11].value;
                        // The left-hand indexer is evaluated first, so colIndex is already 8 when
                        // the offsets are taken. The formula multiplies column 4 (Ispunjeno) by
                        // column 7 (Koef), which gives D4 * G4 for the first operator. Moving a
                        // column inside a block changes these offsets.
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        // Group headers in rows 1 and 2 are written only while processing the
                        // first user. hdrAdded is set once the last group is merged, because
                        // merging the same range again for later users would repeat the headers.
                        if (!hdrAdded)
                        {
                            using (var blokHdrCells = ews.Cells[headerRowIndex, blokStartColIndex, 
                                headerRowIndex, colIndex])
                            {
                                // The row-2 header spans from label column 3 through Poen column
                                // 8.
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = uc2S.Name;
                                blokHdrCells.Value = "Prijem robe na stanicama.";
                            }
                        }

                        // Steps onto the next label column, 9, and records it as the block start;
                        // the data resumes at column 10.
                        blokStartColIndex = ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_vremeTotal_H;

                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);

                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[21].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var blokHdrCells = ews.Cells[headerRowIndex, blokStartColIndex, 
                                headerRowIndex, colIndex])
                            {
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = uc2S.Name;
                                blokHdrCells.Value = "Prijem robe na mobilnim terminalima - ispravno.";
                            }
                        }

                        blokStartColIndex = ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_vremeTotal_H;

                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);

                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[31].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var blokHdrCells = ews.Cells[headerRowIndex, blokStartColIndex,
                                headerRowIndex, colIndex])
                            {
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = uc2S.Name;
                                blokHdrCells.Value = "Prijem robe na mobilnim terminalima - manjak.";
                            }
                        }

                        blokStartColIndex = ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_vremeTotal_H;

                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);

                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[41].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var blokHdrCells = ews.Cells[headerRowIndex, blokStartColIndex, 
                                headerRowIndex, colIndex])
                            {
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = uc2S.Name;
                                blokHdrCells.Value = "Prijem robe na mobilnim terminalima - višak.";
                            }

                            // The row-1 group header spans all four receiving blocks, columns 3 to
                            // 26.
                            using (var blokHdrCells = ews.Cells[colHeaderRowIndex, startColIndex, colHeaderRowIndex, 
                                colIndex])
                            {
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = uc1S.Name;
                                blokHdrCells.Value = "Prijem robe";
                            }
                        }

                        // Delivery starts at label column 27. startColIndex keeps that column for
                        // the row-1 merge done after the second delivery block.
                        blokStartColIndex = ++colIndex;
                        startColIndex = colIndex;

                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojPikova_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojPikova_ispunjeno;
                        // The percentage was already multiplied by 100 in LoadData.
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojPikova_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_vremeTotal_H;
                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[51].value;
                        // Offset 4 here reaches Ispunjeno % in column 30, so the first delivery
                        // points are the percentage times coefficient 51. For the first operator
                        // this is AD4 * AG4.
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[61].value;
                        // Offset 7 reaches back to Ispunjeno in column 29, so the second points
                        // are the count times coefficient 61, placed in column 36.
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var isporukaHdr = 
                                ews.Cells[headerRowIndex, blokStartColIndex, headerRowIndex, colIndex])
                            {
                                isporukaHdr.Merge = true;
                                isporukaHdr.StyleName = ic2S.Name;
                                isporukaHdr.Value = "Isporuka robe sa stanica";
                            }
                        }

                        // Label column 37; mobile delivery data fills columns 38 to 46 with the
                        // same offsets as station delivery.
                        blokStartColIndex = ++colIndex;

                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojPikova_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojPikova_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_vremeTotal_H;
                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[71].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[81].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var isporukaHdr =
                                ews.Cells[headerRowIndex, blokStartColIndex, headerRowIndex, colIndex])
                            {
                                isporukaHdr.Merge = true;
                                isporukaHdr.StyleName = ic2S.Name;
                                isporukaHdr.Value = "Isporuka robe sa mobilnih terminala";
                            }

                            // The row-1 delivery header spans both delivery blocks, columns 27 to
                            // 46.
                            using (var hdrCells = ews.Cells[colHeaderRowIndex, startColIndex, colHeaderRowIndex, 
                                colIndex])
                            {
                                hdrCells.Merge = true;
                                hdrCells.StyleName = ic1S.Name;
                                hdrCells.Value = "Isporuka robe";
                            }
                        }

                        // Inventory uses label column 47 and data columns 48 to 52.
                        blokStartColIndex = ++colIndex;
                        startColIndex = colIndex;

                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_brojPikova_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_vremeTotal_H;
                        vremeAddresses.Add(ews.Cells[rowIndex, colIndex]);
                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_brojPikova_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[91].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        if (!hdrAdded)
                        {
                            using (var blokHdrCells = ews.Cells[headerRowIndex, blokStartColIndex,
                                headerRowIndex, colIndex])
                            {
                                blokHdrCells.Merge = true;
                                blokHdrCells.StyleName = pc2S.Name;
                                blokHdrCells.Value = "Popis robe na mobilnim terminalima";
                            }

                            using (var hdrCells = ews.Cells[colHeaderRowIndex, startColIndex, colHeaderRowIndex,
                                colIndex])
                            {
                                hdrCells.Merge = true;
                                hdrCells.StyleName = pc1S.Name;
                                hdrCells.Value = "Popis robe";
                            }

                            // Three total captions in columns 53 to 55 span both header rows. Each
                            // operator's sums row fills the same columns.
                            using (var hdrCells = ews.Cells[colHeaderRowIndex, colIndex + 1, headerRowIndex, colIndex + 1])
                            {
                                hdrCells.Merge = true;
                                hdrCells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                hdrCells.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                hdrCells.Style.Font.Color.SetColor(Color.Black);
                                hdrCells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                hdrCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                hdrCells.Value = "Ukupno poena";
                                hdrCells.Style.WrapText = true;
                            }

                            using (var hdrCells = ews.Cells[colHeaderRowIndex, colIndex + 2, headerRowIndex, colIndex + 2])
                            {
                                hdrCells.Merge = true;
                                hdrCells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                hdrCells.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                hdrCells.Style.Font.Color.SetColor(Color.Black);
                                hdrCells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                hdrCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                hdrCells.Value = "Ukupno vremena";
                                hdrCells.Style.WrapText = true;
                            }

                            using (var hdrCells = ews.Cells[colHeaderRowIndex, colIndex + 3, headerRowIndex, colIndex + 3])
                            {
                                hdrCells.Merge = true;
                                hdrCells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                hdrCells.Style.Fill.BackgroundColor.SetColor(Color.DarkGray);
                                hdrCells.Style.Font.Color.SetColor(Color.Black);
                                hdrCells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                                hdrCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                hdrCells.Value = "Poena po času";
                                hdrCells.Style.WrapText = true;
                            }

                            // Set only after the last merge, so the header is written once, during
                            // the first operator.
                            hdrAdded = true;
                        }

                        // Mass row: it follows the same column walk as the picks row, using a bare
                        // ++colIndex to step over each label column.
                        colIndex = ulaganjeStartColIndex;
                        rowIndex = rowIndex + 1;

                        ews.Cells[rowIndex, ++colIndex].Value = item.US_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[12].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[22].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[32].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[42].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_tezina_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_tezina_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[52].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[62].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_tezina_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_tezina_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[72].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[82].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_tezina_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.POMo_tezina_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[92].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        // Inventory has only picks and mass rows, so its points sum is written
                        // here, three rows down in the sums row, over the two inventory Poen
                        // cells. For the first operator this places SUM(AZ4:AZ5) in row 8, column
                        // 52.
                        ews.Cells[rowIndex + 3, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        // Column 53, the first column after inventory, which holds the operator's
                        // total points.
                        endColIndex = colIndex + 1;

                        // Lines row; the inventory columns stay empty here.
                        colIndex = ulaganjeStartColIndex;
                        rowIndex = rowIndex + 1;

                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[13].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[23].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[33].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[43].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojLinija_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojLinija_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[53].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[63].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojLinija_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojLinija_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojLinija_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojLinija_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[73].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[83].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        // Documents row, the last data row. After each block's points formula, the
                        // sums row below it gets a SUM over that Poen column's four data rows.
                        colIndex = ulaganjeStartColIndex;
                        rowIndex = rowIndex + 1;

                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.US_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[14].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        // For the first operator this is SUM(H4:H7), written in row 8, column 8.
                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMOk_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[24].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMMo_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[34].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.UMVi_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[44].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojDokumenata_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojDokumenata_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISTN_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[54].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[64].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        // Each delivery block gets a sum only under its last Poen column, the one
                        // built with koef_i.
                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        ++colIndex;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojDokumenata_zadato;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojDokumenata_ispunjeno;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojDokumenata_ispProc;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_vremeTotal_H;
                        ews.Cells[rowIndex, ++colIndex].Value = item.ISMo_brojDokumenata_poSatu;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[74].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 4].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;
                        ews.Cells[rowIndex, ++colIndex].Value = KList[84].value;
                        ews.Cells[rowIndex, ++colIndex].Formula = ews.Cells[rowIndex, colIndex - 7].Address + " * " +
                                                                  ews.Cells[rowIndex, colIndex - 1].Address;

                        ews.Cells[rowIndex + 1, colIndex].Formula =
                            "SUM(" + new ExcelAddress(startRowIndex, colIndex, rowIndex, colIndex).Address + ")";

                        // Total points: sums the whole sums row from column 3 to column 52, where
                        // only the Poen columns hold formulas. For the first operator this puts
                        // SUM(C8:AZ8) in BA8.
                        ews.Cells[rowIndex + 1, endColIndex].Formula =
                            "SUM(" + new ExcelAddress(rowIndex + 1, ulaganjeStartColIndex, rowIndex + 1, endColIndex - 1).Address + ")";

                        // vremeAddresses holds the Vreme online cell of each of the seven blocks
                        // on the picks row, so this total is hours. The list is cleared for every
                        // user.
                        ews.Cells[rowIndex + 1, endColIndex + 1].Formula =
                            "SUM(" + string.Join(",", vremeAddresses) + ")";

                        // Points per hour, BA8 / BB8 for the first operator. Excel shows #DIV/0!
                        // when the hour total is zero.
                        ews.Cells[rowIndex + 1, endColIndex + 2].Formula =
                            ews.Cells[rowIndex + 1, endColIndex].Address + " / " +
                            ews.Cells[rowIndex + 1, endColIndex + 1].Address + " ";

                        // Keeps the documents row so the autofit range reaches the last sums row.
                        // The next operator starts two rows further down; for example, row 7 leads
                        // to row 9.
                        endRowIndex = rowIndex;
                        rowIndex = rowIndex + 2;
                    }

                    // Autofits only from the first data row down, so the merged header text in
                    // rows 1–2 does not widen the columns. With no users there is no row to fit.
                    if (endColIndex > 0)
                    using (ExcelRange rng = ews.Cells[headerRowIndex + 1, 1, endRowIndex + 1, endColIndex])
                    {
                        // The range ends at row endRowIndex + 1, the last operator's sums row, and
                        // at column 53.
                        rng.AutoFitColumns();
                    }

                    // The file is chosen only after the workbook is built. Cancelling returns
                    // null, and the package is disposed without saving.
                    FileInfo file = SelectFile();

                    if (file != null)
                    {
                        ep.SaveAs(file);
                    }
                }
            }
            catch (Exception ex)
            {
              // One handler covers failures in building, in the dialog and in saving.
              MessageBox.Show("Došlo je do problem prilikom generisanja excel fajla."+ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick an .xlsx path and returns null on cancel or an empty name. It uses an
        /// open dialog with CheckFileExists turned off, so a new file name is accepted as well.
        /// </summary>
        private FileInfo SelectFile()
        {
            FileInfo fileInfo = null;
            try
            {

             
            string file = null;
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.CheckFileExists = false;
            dialog.Filter = "Excel fajl|*.xlsx";
            // Starts in the folder given by Preferences.dataPath.
            dialog.InitialDirectory = Preferences.dataPath;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                file = dialog.FileName;

                if (!String.IsNullOrEmpty(file))
                {
                    fileInfo = new FileInfo(file);
                }
            }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return fileInfo;
        }

        /// <summary>
        /// Writes the four measure labels in column ci, rows ri+1 to ri+4, in the same order as the
        /// data rows. ri and ci are value copies, so the caller's indices do not move.
        /// </summary>
        private void GenerisiRowHeadere(ExcelWorksheet ews, int ri, int ci)
        {
            ews.Cells[++ri, ci].Value = "Broj pikova";
            ews.Cells[++ri, ci].Value = "Težina (kg)";
            ews.Cells[++ri, ci].Value = "Broj linija";
            ews.Cells[++ri, ci].Value = "Broj dokumenata";
        }

        /// <summary>
        /// Writes five captions from ci to ci+4 and returns the last column written. With ci at 4
        /// it returns 8, so callers pre-increment before starting the next block.
        /// </summary>
        private int GenerisiUS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kVal)
        {
            ews.Cells[ri, ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = string.Format("Koef {0}", kVal);
            ews.Cells[ri, ++ci].Value = string.Format("Poen {0}", kVal);

            return ci;
        }

        /// <summary>
        /// Writes nine captions, ci to ci+8; with ci at 28 it returns 36. kValP labels the
        /// percentage-based Koef/Poen pair and kVal labels the count-based pair, matching the
        /// offsets the export formulas use.
        /// </summary>
        private int GenerisiIS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kValP, short kVal)
        {
            ews.Cells[ri, ci].Value = "Zadato";
            ews.Cells[ri, ++ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Ispunjeno %";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = string.Format("Koef {0}", kValP);
            ews.Cells[ri, ++ci].Value = string.Format("Poen {0}", kValP);
            ews.Cells[ri, ++ci].Value = string.Format("Koef {0}", kVal);
            ews.Cells[ri, ++ci].Value = string.Format("Poen {0}", kVal);


            return ci;

        }

        /// <summary>
        /// Same five-caption layout as the receiving header, used once, for inventory.
        /// </summary>
        private int GenerisiPS_ColHeadere(ExcelWorksheet ews, int ri, int ci, short kVal)
        {
            ews.Cells[ri, ci].Value = "Ispunjeno";
            ews.Cells[ri, ++ci].Value = "Vreme online";
            ews.Cells[ri, ++ci].Value = "Po satu";
            ews.Cells[ri, ++ci].Value = string.Format("Koef {0}", kVal);
            ews.Cells[ri, ++ci].Value = string.Format("Poen {0}", kVal);

            return ci;
        }

        /// <summary>
        /// A second menu route to the same export.
        /// </summary>
        private void IvzeziXlsItem_Click(object sender, RoutedEventArgs e)
        {
            IzveziUExcel();
        }
    }
}
