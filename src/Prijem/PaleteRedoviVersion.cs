namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// The layout a pallet file was read as.
    /// </summary>
    public enum PaleteRedoviVersion
    {
        /// <summary>
        /// The first worksheet, a header row naming LoadNumber, PalletReference, Artikal and
        /// Potrebno in any order, one pallet line per row below it.
        /// </summary>
        V1
    }
}
