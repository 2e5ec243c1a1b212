/*
 * Reads an Excel pallet file into a collection of pallet rows, one per data row, converting the
 * four named columns to trimmed strings and a decimal quantity.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

namespace SupervisorDashboards.Prijem
{
    public class PaleteRedList : ObservableCollection<PaleteRedModel>
    {
        public PaleteRedoviVersion PaleteRedoviVersion { get; set; }

        /// <summary>
        /// Reads the supplier's pallet file; a file of an unknown layout is refused.
        /// </summary>
        public static PaleteRedList Ucitaj(string fpath)
        {
            // A null result from ExcelTabela.Procitaj becomes an InvalidDataException, so callers
            // get rows or an exception; red[0] to red[3] are read in the order of the names
            // passed.
            var redovi = ExcelTabela.Procitaj(fpath, new[] { "LoadNumber", "PalletReference", "Artikal", "Potrebno" })
                         ?? throw new InvalidDataException(
                             "Format fajla nije poznat: u prvom redu se očekuju kolone LoadNumber, PalletReference, Artikal i Potrebno.");
            var lista = new PaleteRedList { PaleteRedoviVersion = PaleteRedoviVersion.V1 };

            foreach (var red in redovi)
            {
                // With invariant culture, a null cell becomes an empty string or a quantity of 0.
                lista.Add(new PaleteRedModel
                {
                    LoadNumber = Convert.ToString(red[0], CultureInfo.InvariantCulture).Trim(),
                    PalletReference = Convert.ToString(red[1], CultureInfo.InvariantCulture).Trim(),
                    Artikal = Convert.ToString(red[2], CultureInfo.InvariantCulture).Trim(),
                    Potrebno = Convert.ToDecimal(red[3], CultureInfo.InvariantCulture)
                });
            }

            return lista;
        }
    }
}
