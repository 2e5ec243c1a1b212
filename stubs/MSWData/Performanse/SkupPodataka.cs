// Stands in for the maker's MSWData library: only the members the program uses.
using System.Linq;

namespace MSWData.Performanse
{
    /// <summary>
    /// The measures of one group of work of one operator.
    /// </summary>
    public class SkupPodataka
    {
        public PTipoviAktivnosti TipAktivnosti { get; set; }
        public PTipoviTerminala TipTerminala { get; set; }
        public string Naziv { get; set; }
        public string Opis { get; set; }

        public PTuple BrojPikova { get; set; }
        public PTuple Masa { get; set; }
        public PTuple BrojLinija { get; set; }
        public PTuple BrojDokumenata { get; set; }

        /// <summary>
        /// The points of the measures that are set; a group may set only some of them.
        /// </summary>
        public decimal zbirPoena =>
            new[] { BrojPikova, Masa, BrojLinija, BrojDokumenata }
                .Where(t => t != null)
                .Sum(t => t.poen + t.poen_p);
    }
}
