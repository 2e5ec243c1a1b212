using System.Collections.ObjectModel;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// A collection of pallet rows that also carries the PaleteRedoviVersion it was read as.
    /// </summary>
    public class PaleteRedList : ObservableCollection<PaleteRedModel>
    {
        public PaleteRedoviVersion PaleteRedoviVersion { get; set; }
    }
}
