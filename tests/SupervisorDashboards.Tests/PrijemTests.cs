/*
 * Tests the receipt side: reading a pallet list from an .xlsx file, looking up separation lines by
 * key, and the change notices of a separation line. It also imports a separation list into
 * DirektnoOdvajanje. Files come from Xlsx.Napravi, and databases come from TestDb, seeded only
 * with the customer and article the import has to match.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MSWData;
using SupervisorDashboards.Prijem;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class PrijemTests
    {
        [Fact]
        public void PaleteRedList_ReadsTheKnownLayout_InAnyColumnOrder_SkippingEmptyRows()
        {
            // Shuffled header names, a blank row and number cells for LoadNumber and Potrebno show
            // that columns are found by name, empty rows are skipped, and cells are read as text
            // or decimal.
            var fajl = Xlsx.Napravi(
                new object[] { "Potrebno", "Artikal", "LoadNumber", "PalletReference" },
                new object[] { 5, "A1", "L-7", "P1" },
                null,
                new object[] { 2.5, "A2", 4711, "P2" });

            var lista = PaleteRedList.Ucitaj(fajl);

            // The blank row does not count, so two entries remain; 4711 comes back as text and 2.5
            // as a decimal.
            Assert.Equal(PaleteRedoviVersion.V1, lista.PaleteRedoviVersion);
            Assert.Equal(2, lista.Count);
            Assert.Equal(new[] { "L-7", "P1", "A1" }, new[] { lista[0].LoadNumber, lista[0].PalletReference, lista[0].Artikal });
            Assert.Equal(5m, lista[0].Potrebno);
            Assert.Equal("4711", lista[1].LoadNumber);
            Assert.Equal(2.5m, lista[1].Potrebno);
        }

        [Fact]
        public void PaleteRedList_RefusesAFileOfAnotherLayout()
        {
            // Apart from Artikal, none of the expected headers appear, so the layout is not
            // recognised and Ucitaj throws instead of reading any rows.
            var fajl = Xlsx.Napravi(
                new object[] { "Load", "Pallet", "Artikal", "Kolicina" },
                new object[] { "L-7", "P1", "A1", 5 });

            var e = Assert.Throws<InvalidDataException>(() => PaleteRedList.Ucitaj(fajl));
            Assert.StartsWith("Format fajla nije poznat", e.Message);
        }

        [Fact]
        public void DirektnoOdvajanjeObservable_FindsALoadedLineByItsKey()
        {
            var lista = new DirektnoOdvajanjeObservable<DirektnoOdvajanjeModel>
            {
                new DirektnoOdvajanjeModel { doID = 3 },
                new DirektnoOdvajanjeModel { doID = 8 }
            };

            // getItemByKey matches on doID and returns the same instance held in the list, or null
            // when no line has that key.
            Assert.Same(lista[1], lista.getItemByKey(8));
            Assert.Null(lista.getItemByKey(5));
        }

        [Fact]
        public void DirektnoOdvajanjeModel_NotifiesTheValuesTheSyncLoopAndRefreshSet()
        {
            var red = new DirektnoOdvajanjeModel();
            var promene = new List<string>();
            // Records each PropertyChanged name in order, so the assertion checks both that every
            // setter raises the event and that it passes the right name.
            red.PropertyChanged += (o, e) => promene.Add(e.PropertyName);

            red.odvKolicina = 4m;
            red.odvVreme = System.DateTime.Now;
            red.odvCount = 2;
            red.deklaracija = 1m;
            red.magacin = "M1";

            Assert.Equal(new[] { "odvKolicina", "odvVreme", "odvCount", "deklaracija", "magacin" }, promene);
        }

        private static string ListaOdvajanja(params object[][] redovi)
        {
            // Puts the six-column header row of the separation list in front of the given data
            // rows.
            return Xlsx.Napravi(new[] { new object[] { "Kupac", "Šifra", "Bar kod", "Od plombe", "Do plombe", "Za odvajanje" } }
                .Concat(redovi).ToArray());
        }

        /// <summary>
        /// Seeds delivery 5, customer Kupac A and article S1 with its required parent rows, then
        /// saves so their keys exist; the caller owns and disposes the context.
        /// </summary>
        private static MSWEntities BazaSaKupcemIArtiklom()
        {
            var ent = TestDb.Novi();
            ent.DobavljaciHederi.Add(new DobavljaciHederi { priDobID = 5 });
            ent.Kupci.Add(new Kupci { imeKupca = "Kupac A" });
            ent.ArtikliKomadi.Add(new ArtikliKomadi
            {
                sifraArtikla = "S1",
                ArtikliOsnovno = new ArtikliOsnovno { JediniceMere = new JediniceMere() }
            });
            ent.SaveChanges();
            return ent;
        }

        [Fact]
        public void DirektnoOdvajanjeUvoz_AddsOneRowPerLineForTheReceipt()
        {
            var redovi = DirektnoOdvajanjeUvoz.Procitaj(ListaOdvajanja(new object[] { "Kupac A", "S1", "B1", "100", "200", 12.5 }));

            using (var ent = BazaSaKupcemIArtiklom())
            {
                // An empty result means every customer and article was found. The line then
                // becomes one row whose customer and article keys come from the seeded rows, with
                // the plomb strings and quantity copied across.
                Assert.Empty(DirektnoOdvajanjeUvoz.Sacuvaj(ent, 5, redovi));

                var red = ent.DirektnoOdvajanje.Single();
                Assert.Equal(5, red.priDobID);
                Assert.Equal(ent.Kupci.Single().kupacID, red.kupacID);
                Assert.Equal(ent.ArtikliKomadi.Single().akID, red.akID);
                Assert.Equal(new[] { "B1", "S1", "100", "200" }, new[] { red.barKod, red.sifraArtikla, red.odPlombe, red.doPlombe });
                Assert.Equal(12.5m, red.zaOdvajanje);
            }
        }

        [Fact]
        public void DirektnoOdvajanjeUvoz_WithAnUnknownCustomerOrArticle_ListsThemAndSavesNothing()
        {
            var redovi = DirektnoOdvajanjeUvoz.Procitaj(ListaOdvajanja(
                new object[] { "Kupac A", "S1", "B1", "", "", 1 },
                new object[] { "Kupac X", "S1", "B2", "", "", 1 },
                new object[] { "Kupac A", "S9", "B3", "", "", 1 }));

            using (var ent = BazaSaKupcemIArtiklom())
            {
                // Each unknown name is reported once with its kind, in file order. Because some
                // lines fail, nothing is saved, not even the valid first line.
                Assert.Equal(new[] { "Kupac: Kupac X", "Artikal: S9" }, DirektnoOdvajanjeUvoz.Sacuvaj(ent, 5, redovi));
                Assert.Empty(ent.DirektnoOdvajanje.ToList());
            }
        }
    }
}
