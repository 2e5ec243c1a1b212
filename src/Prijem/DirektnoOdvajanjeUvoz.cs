using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MSWData;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Loads a separation list from an .xlsx file into the database for one receipt; the panel
    /// DirektnoOdvajanjeImport runs it.
    /// </summary>
    public static class DirektnoOdvajanjeUvoz
    {
        /// <summary>
        /// Reads the lines of the file: a header row naming the grid's columns, one line per row.
        /// </summary>
        public static List<DirektnoOdvajanjeModel> Procitaj(string fpath)
        {
            var redovi = ExcelTabela.Procitaj(fpath, new[] { "Kupac", "Šifra", "Bar kod", "Od plombe", "Do plombe", "Za odvajanje" })
                         ?? throw new InvalidDataException(
                             "Format fajla nije poznat: u prvom redu se očekuju kolone Kupac, Šifra, Bar kod, Od plombe, Do plombe i Za odvajanje.");

            return redovi.Select(red => new DirektnoOdvajanjeModel
            {
                imeKupca = Convert.ToString(red[0], CultureInfo.InvariantCulture).Trim(),
                sifraArtikla = Convert.ToString(red[1], CultureInfo.InvariantCulture).Trim(),
                barKod = Convert.ToString(red[2], CultureInfo.InvariantCulture).Trim(),
                odPlombe = Convert.ToString(red[3], CultureInfo.InvariantCulture).Trim(),
                doPlombe = Convert.ToString(red[4], CultureInfo.InvariantCulture).Trim(),
                zaOdvajanje = Convert.ToDecimal(red[5], CultureInfo.InvariantCulture)
            }).ToList();
        }

        /// <summary>
        /// Finds each line's customer by name and article by code and adds one DirektnoOdvajanje
        /// row per line for the receipt. Returns the customers and articles that were not found;
        /// then nothing is saved.
        /// </summary>
        public static List<string> Sacuvaj(MSWEntities ent, int priDobID, List<DirektnoOdvajanjeModel> redovi)
        {
            var nepronadjeni = new List<string>();
            var noviRedovi = new List<MSWData.DirektnoOdvajanje>();

            foreach (var red in redovi)
            {
                var kupac = ent.Kupci.FirstOrDefault(k => k.imeKupca == red.imeKupca);
                var artikal = ent.ArtikliKomadi.FirstOrDefault(a => a.sifraArtikla == red.sifraArtikla);

                if (kupac == null)
                    nepronadjeni.Add("Kupac: " + red.imeKupca);
                if (artikal == null)
                    nepronadjeni.Add("Artikal: " + red.sifraArtikla);

                if (kupac != null && artikal != null)
                {
                    noviRedovi.Add(new MSWData.DirektnoOdvajanje
                    {
                        priDobID = priDobID,
                        kupacID = kupac.kupacID,
                        akID = artikal.akID,
                        barKod = red.barKod,
                        sifraArtikla = red.sifraArtikla,
                        odPlombe = red.odPlombe,
                        doPlombe = red.doPlombe,
                        zaOdvajanje = red.zaOdvajanje
                    });
                }
            }

            if (!nepronadjeni.Any())
            {
                ent.DirektnoOdvajanje.AddRange(noviRedovi);
                ent.SaveChanges();
            }

            return nepronadjeni.Distinct().ToList();
        }
    }
}
