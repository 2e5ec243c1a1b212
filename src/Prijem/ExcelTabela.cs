using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// Reads a table from the first worksheet of an .xlsx file: the first row names the columns,
    /// each row below it is one line.
    /// </summary>
    public static class ExcelTabela
    {
        /// <summary>
        /// The values of the named columns, in the order of kolone, for each row that is not
        /// empty; null when the header row does not name every column.
        /// </summary>
        public static List<object[]> Procitaj(string fpath, string[] kolone)
        {
            using (var ep = new ExcelPackage(new FileInfo(fpath)))
            {
                var ws = ep.Workbook.Worksheets.FirstOrDefault();

                if (ws?.Dimension == null)
                    return null;

                var zaglavlje = Enumerable.Range(1, ws.Dimension.End.Column)
                    .ToDictionary(c => c, c => ws.Cells[1, c].Text.Trim());
                var indeksi = kolone
                    .Select(k => zaglavlje.Where(z => z.Value == k).Select(z => z.Key).FirstOrDefault())
                    .ToArray();

                if (indeksi.Contains(0))
                    return null;

                var redovi = new List<object[]>();

                for (var r = 2; r <= ws.Dimension.End.Row; r++)
                {
                    var red = indeksi.Select(c => ws.Cells[r, c].Value).ToArray();

                    if (red.Any(v => !String.IsNullOrWhiteSpace(Convert.ToString(v))))
                        redovi.Add(red);
                }

                return redovi;
            }
        }
    }
}
