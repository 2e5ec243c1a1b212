/*
 * Runs the MSWEntities model against a fresh SQLite database from TestDb. Every DbSet must read
 * back empty. The navigation chains and grouped joins used by the separation queries must resolve
 * to the seeded values. Removing a pallet must remove its article lines. Each test seeds only the
 * rows its queries reach, and calls SaveChanges between steps whose later rows need keys the
 * database assigns.
 */
using System;
using System.Data.Entity;
using System.Linq;
using MSWData;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class MSWDataTests
    {
        [Fact]
        public void EveryEntitySet_ReadsFromAFreshDatabase()
        {
            using (var ent = TestDb.Novi())
            {
                // Reflection picks each public property typed DbSet<T>, so adding a set to the
                // context or dropping one changes the count of 22 and fails the test.
                var skupovi = typeof(MSWEntities).GetProperties()
                    .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                    .ToList();

                Assert.Equal(22, skupovi.Count);
                foreach (var skup in skupovi)
                {
                    // The cast to IQueryable<object> works because IQueryable<T> is covariant, and
                    // ToList forces a real query, so each set is read against the schema.
                    Assert.Empty(((IQueryable<object>) skup.GetValue(ent)).ToList());
                }
            }
        }

        [Fact]
        public void NavigationChains_OfTheSeparationQueries_Resolve()
        {
            using (var ent = TestDb.Novi())
            {
                // The delivery header gets its key 5 directly; the separation row, the receipt
                // header and the queries below refer to it by that value.
                ent.DobavljaciHederi.Add(new DobavljaciHederi { priDobID = 5, brojIsporuke = "I-1", brojIsporukeDob = "D-1" });
                var kupac = ent.Kupci.Add(new Kupci { imeKupca = "Kupac A" });
                var artikal = ent.ArtikliKomadi.Add(new ArtikliKomadi
                {
                    sifraArtikla = "S1",
                    stepenKonverzije = 2.5m,
                    ArtikliOsnovno = new ArtikliOsnovno { nazArtikla = "Artikal 1", gtnGr = "G", JediniceMere = new JediniceMere { nazJedMere = "kom" } }
                });
                ent.Komadi.Add(new Komadi
                {
                    barKod = "B1", sifraArtikla = "S1", deklaracija = 7.25m,
                    Lokacije = new Lokacije { Regali = new Regali { Podrucja = new Podrucja { Magacini = new Magacini { nazivMagacina = "M1" } } } }
                });
                // This first save assigns kupacID and akID, which the separation row then reads
                // from the added entities.
                ent.SaveChanges();
                var odvajanje = ent.DirektnoOdvajanje.Add(new MSWData.DirektnoOdvajanje
                {
                    priDobID = 5, kupacID = kupac.kupacID, akID = artikal.akID, barKod = "B1", sifraArtikla = "S1", zaOdvajanje = 10m
                });
                // Saved again so odvajanje.doID holds its assigned key before the separated goods
                // row refers to it.
                ent.SaveChanges();
                ent.DirektnoOdvojenaRoba.Add(new DirektnoOdvojenaRoba { doID = odvajanje.doID, kolicina = 4m, vreme = new DateTime(2026, 1, 1, 10, 0, 0) });
                ent.PrijemiHederi.Add(new PrijemiHederi { prID = 1, priDobID = 5 });
                ent.PrijemiSignalling.Add(new PrijemiSignalling { prID = 1, stID = 6 });
                ent.SaveChanges();

                // Single requires exactly one row for delivery 5, and each selected column is
                // reached through a different navigation chain from the separation row.
                var red = (from dod in ent.DirektnoOdvajanje
                           where dod.priDobID == 5
                           select new
                           {
                               dod.DobavljaciHederi.brojIsporukeDob,
                               dod.Kupci.imeKupca,
                               dod.ArtikliKomadi.stepenKonverzije,
                               dod.ArtikliKomadi.ArtikliOsnovno.nazArtikla,
                               dod.ArtikliKomadi.ArtikliOsnovno.JediniceMere.nazJedMere
                           }).Single();
                Assert.Equal(new { brojIsporukeDob = "D-1", imeKupca = "Kupac A", stepenKonverzije = 2.5m, nazArtikla = "Artikal 1", nazJedMere = "kom" }, red);

                // The piece reaches its warehouse name through the Lokacije, Regali, Podrucja and
                // Magacini chain.
                Assert.Equal("M1", ent.Komadi.Where(k => k.barKod == "B1").Select(k => k.Lokacije.Regali.Podrucja.Magacini.nazivMagacina).Single());
                Assert.Equal(7.25m, ent.Komadi.Select(k => k.deklaracija).Single());

                // Groups separated quantities per separation line; with one row of 4, the sum is 4
                // and the latest time is that row's time.
                var odvojeno = (from dor in ent.DirektnoOdvojenaRoba
                                join dod in ent.DirektnoOdvajanje on dor.doID equals dod.doID
                                group dor by dod.doID into grp
                                select new { kolicina = grp.Sum(i => i.kolicina), maxTime = grp.Max(i => i.vreme) }).Single();
                Assert.Equal(new { kolicina = 4m, maxTime = new DateTime(2026, 1, 1, 10, 0, 0) }, odvojeno);

                // Finds the signalling state of the receipt belonging to delivery 5 by joining on
                // prID; the expected value is cast to byte to match stID.
                Assert.Equal((byte) 6, (from ps in ent.PrijemiSignalling
                                        join ph in ent.PrijemiHederi on ps.prID equals ph.prID
                                        where ph.priDobID == 5
                                        select ps.stID).FirstOrDefault());
            }
        }

        [Fact]
        public void DeletingAPaleta_DeletesItsArticles()
        {
            // One connection string is kept so both contexts open the same database file. The
            // second context never loads the article lines, so removing them is left to the
            // database's foreign key rule rather than to tracked entities.
            var cs = TestDb.Napravi();
            using (var ent = TestDb.Otvori(cs))
            {
                // The article is saved first so artID has its assigned value before the pallet
                // line refers to it.
                var artikal = ent.Artikli.Add(new Artikli { artikal = "A1" });
                ent.SaveChanges();
                var paleta = new Palete { priDobID = 1, loadNumber = "L1", palletReference = "P1", vreme = DateTime.Now };
                // The line is added through the pallet's collection, so one SaveChanges inserts
                // the pallet and then the line under it.
                paleta.PaleteArtikli.Add(new PaleteArtikli { artID = artikal.artID, potrebno = 3m, vreme = DateTime.Now });
                ent.Palete.Add(paleta);
                ent.SaveChanges();
            }

            using (var ent = TestDb.Otvori(cs))
            {
                ent.Palete.Remove(ent.Palete.Single());
                ent.SaveChanges();

                Assert.Empty(ent.PaleteArtikli.ToList());
            }
        }
    }
}
