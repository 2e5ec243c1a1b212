using System;
using System.Data.SQLite;
using System.IO;
using MSWData;

namespace SupervisorDashboards.Tests
{
    /// <summary>
    /// A fresh SQLite database made from schema.sql, with foreign keys on.
    /// </summary>
    public static class TestDb
    {
        /// <summary>Makes the database and returns its connection string.</summary>
        public static string Napravi()
        {
            var putanja = Path.Combine(Path.GetTempPath(), "msw-test-" + Guid.NewGuid().ToString("N") + ".db");
            var cs = "Data Source=" + putanja + ";Foreign Keys=True";

            using (var konekcija = new SQLiteConnection(cs))
            using (var komanda = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), konekcija))
            {
                konekcija.Open();
                komanda.ExecuteNonQuery();
            }

            return cs;
        }

        public static MSWEntities Otvori(string cs)
        {
            return new MSWEntities(new SQLiteConnection(cs), true);
        }

        public static MSWEntities Novi()
        {
            return Otvori(Napravi());
        }
    }
}
