// Stands in for the maker's MSWData library: the warehouse database context, mapped onto the
// SQLite tables of schema.sql instead of the warehouse's SQL Server database.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace MSWData
{
    public class MSWEntities : DbContext
    {
        /// <summary>
        /// Opens the database of the connection string "MSWEntities" in the program's App.config.
        /// </summary>
        public MSWEntities() : base("name=MSWEntities")
        {
        }

        public MSWEntities(DbConnection connection, bool contextOwnsConnection)
            : base(connection, contextOwnsConnection)
        {
        }

        public virtual DbSet<Koeficijenti> Koeficijenti { get; set; }
        public virtual DbSet<Korisnici> Korisnici { get; set; }
        public virtual DbSet<Artikli> Artikli { get; set; }
        public virtual DbSet<Palete> Palete { get; set; }
        public virtual DbSet<PaleteArtikli> PaleteArtikli { get; set; }
        public virtual DbSet<DobavljaciHederi> DobavljaciHederi { get; set; }
        public virtual DbSet<Kupci> Kupci { get; set; }
        public virtual DbSet<JediniceMere> JediniceMere { get; set; }
        public virtual DbSet<ArtikliOsnovno> ArtikliOsnovno { get; set; }
        public virtual DbSet<ArtikliKomadi> ArtikliKomadi { get; set; }
        public virtual DbSet<DirektnoOdvajanje> DirektnoOdvajanje { get; set; }
        public virtual DbSet<DirektnoOdvojenaRoba> DirektnoOdvojenaRoba { get; set; }
        public virtual DbSet<PrijemiHederi> PrijemiHederi { get; set; }
        public virtual DbSet<PrijemiSignalling> PrijemiSignalling { get; set; }
        public virtual DbSet<Magacini> Magacini { get; set; }
        public virtual DbSet<Podrucja> Podrucja { get; set; }
        public virtual DbSet<Regali> Regali { get; set; }
        public virtual DbSet<Lokacije> Lokacije { get; set; }
        public virtual DbSet<Komadi> Komadi { get; set; }
        public virtual DbSet<ZakljuciZaIzlaz> ZakljuciZaIzlaz { get; set; }
        public virtual DbSet<StoZakljuciZaIzlaz> StoZakljuciZaIzlaz { get; set; }
        public virtual DbSet<EvidencijaRada> EvidencijaRada { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Table names equal entity names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }

    /// <summary>
    /// Registers the SQLite provider for Entity Framework; the schema comes from schema.sql, so
    /// no initializer creates or checks the database.
    /// </summary>
    public class MSWDbConfiguration : DbConfiguration
    {
        public MSWDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite",
                (DbProviderServices) SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetDatabaseInitializer<MSWEntities>(null);
        }
    }
}
