namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// One line of the supplier's pallet file: an article and its quantity on one pallet.
    /// </summary>
    public class PaleteRedModel
    {
        public int priDobID { get; set; }
        public string LoadNumber { get; set; }
        public string PalletReference { get; set; }
        /// <summary>Matched against Artikli.artikal when the pallets are saved.</summary>
        public string Artikal { get; set; }
        public decimal Potrebno { get; set; }
    }
}
