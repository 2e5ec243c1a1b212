using System;
using System.IO;
using OfficeOpenXml;

namespace SupervisorDashboards.Tests
{
    /// <summary>
    /// Writes an .xlsx file whose first worksheet holds the given rows; a null row stays empty.
    /// </summary>
    public static class Xlsx
    {
        public static string Napravi(params object[][] redovi)
        {
            var putanja = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N") + ".xlsx");

            using (var ep = new ExcelPackage())
            {
                var ws = ep.Workbook.Worksheets.Add("List1");

                for (var r = 0; r < redovi.Length; r++)
                    for (var c = 0; redovi[r] != null && c < redovi[r].Length; c++)
                        ws.Cells[r + 1, c + 1].Value = redovi[r][c];

                ep.SaveAs(new FileInfo(putanja));
            }

            return putanja;
        }
    }
}
