// Stands in for the maker's MSWData library: only the members the program uses.
namespace MSWData.Performanse
{
    /// <summary>
    /// One measure (picks, weight, lines or documents) of one group of work, with its points.
    /// </summary>
    public class PTuple
    {
        public string Naziv { get; set; }
        public string Opis { get; set; }

        /// <summary>Done.</summary>
        public decimal ispunjeno { get; set; }

        /// <summary>Assigned.</summary>
        public decimal zadato { get; set; }

        /// <summary>Seconds online.</summary>
        public decimal vreme { get; set; }

        /// <summary>Points for each unit done.</summary>
        public decimal koef_i { get; set; }

        /// <summary>Points for each percent of the assigned work done.</summary>
        public decimal koef_i_p { get; set; }

        public decimal vremeH => vreme / 3600;

        public decimal isp_po_satu => vremeH == 0 ? 0 : ispunjeno / vremeH;

        public decimal poen => ispunjeno * koef_i;

        /// <summary>The part of the assigned work done, as a fraction.</summary>
        public decimal ispunjeno_p => zadato == 0 ? 0 : ispunjeno / zadato;

        public decimal poen_p => ispunjeno_p * 100 * koef_i_p;
    }
}
