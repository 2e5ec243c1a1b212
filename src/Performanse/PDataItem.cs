/*
 * Holds one operator's figures as plain auto-properties with no change notification, so a bound
 * grid shows new values only when it is refreshed as a whole. The figures are flat: each group of
 * work has its own prefix (US, UMOk, UMMo, UMVi, ISTN, ISMo, POMo), and under it there are
 * properties for documents, lines, picks and weight, split by the suffixes ispunjeno, poSatu and
 * poen. Each group ends with its vremeTotal_H and zbir_poena. Groups differ in which measures they
 * carry, so code that goes over the groups by name must not assume every group has every property.
 */
using System.Collections.Generic;

namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// One operator's row of the grid: for each of the seven groups of work what was assigned and
    /// done, per hour, its points and the hours online. Values are set by LoadData, which then
    /// refreshes the grid itself.
    /// </summary>
    public class PDataItem
    {
        /// <summary>
        /// Identifies the operator the row belongs to; operater is the display text kept beside it,
        /// and nothing here keeps the two consistent.
        /// </summary>
        public short uID { get; set; }
        public string operater { get; set; }
        /// <summary>
        /// Coefficients of the points model, looked up by a short key. The dictionary is not
        /// created here, so it stays null until whoever fills the row assigns one, and indexing it
        /// before then throws a NullReferenceException.
        /// </summary>
        public Dictionary<short, Koeficijent> Koeficijenti { get; set; }
        /// <summary>
        /// The totals are stored values, not computed from the group properties, so whoever sets
        /// the group figures must set these too or the totals will disagree with the group columns.
        /// </summary>
        public decimal TotalPoena { get; set; }
        public decimal TotalVremena { get; set; }

        /// <summary>
        /// The US block is the basic layout: documents, lines, picks and weight each have an
        /// ispunjeno, a poSatu and a poen value. UMOk, UMMo and UMVi below repeat it exactly, with
        /// only the prefix changed, fourteen properties per block.
        /// </summary>
        public decimal US_brojDokumenata_ispunjeno { get; set; }
        public decimal US_brojDokumenata_poSatu { get; set; }
        public decimal US_brojDokumenata_poen { get; set; }
        public decimal US_brojLinija_ispunjeno { get; set; }
        public decimal US_brojLinija_poSatu { get; set; }
        public decimal US_brojLinija_poen { get; set; }
        public decimal US_brojPikova_ispunjeno { get; set; }
        public decimal US_brojPikova_poSatu { get; set; }
        public decimal US_brojPikova_poen { get; set; }
        public decimal US_tezina_ispunjeno { get; set; }
        public decimal US_tezina_poSatu { get; set; }
        public decimal US_tezina_poen { get; set; }
        /// <summary>
        /// Each block closes with its time and its zbir_poena. Being decimal, these keep fractions,
        /// so a partial hour or a per-hour ratio is not rounded to a whole number.
        /// </summary>
        public decimal US_vremeTotal_H { get; set; }
        public decimal US_zbir_poena { get; set; }

        public decimal UMOk_brojDokumenata_ispunjeno { get; set; }
        public decimal UMOk_brojDokumenata_poSatu { get; set; }
        public decimal UMOk_brojDokumenata_poen { get; set; }
        public decimal UMOk_brojLinija_ispunjeno { get; set; }
        public decimal UMOk_brojLinija_poSatu { get; set; }
        public decimal UMOk_brojLinija_poen { get; set; }
        public decimal UMOk_brojPikova_ispunjeno { get; set; }
        public decimal UMOk_brojPikova_poSatu { get; set; }
        public decimal UMOk_brojPikova_poen { get; set; }
        public decimal UMOk_tezina_ispunjeno { get; set; }
        public decimal UMOk_tezina_poSatu { get; set; }
        public decimal UMOk_tezina_poen { get; set; }
        public decimal UMOk_vremeTotal_H { get; set; }
        public decimal UMOk_zbir_poena { get; set; }

        public decimal UMMo_brojDokumenata_ispunjeno { get; set; }
        public decimal UMMo_brojDokumenata_poSatu { get; set; }
        public decimal UMMo_brojDokumenata_poen { get; set; }
        public decimal UMMo_brojLinija_ispunjeno { get; set; }
        public decimal UMMo_brojLinija_poSatu { get; set; }
        public decimal UMMo_brojLinija_poen { get; set; }
        public decimal UMMo_brojPikova_ispunjeno { get; set; }
        public decimal UMMo_brojPikova_poSatu { get; set; }
        public decimal UMMo_brojPikova_poen { get; set; }
        public decimal UMMo_tezina_ispunjeno { get; set; }
        public decimal UMMo_tezina_poSatu { get; set; }
        public decimal UMMo_tezina_poen { get; set; }
        public decimal UMMo_vremeTotal_H { get; set; }
        public decimal UMMo_zbir_poena { get; set; }

        public decimal UMVi_brojDokumenata_ispunjeno { get; set; }
        public decimal UMVi_brojDokumenata_poSatu { get; set; }
        public decimal UMVi_brojDokumenata_poen { get; set; }
        public decimal UMVi_brojLinija_ispunjeno { get; set; }
        public decimal UMVi_brojLinija_poSatu { get; set; }
        public decimal UMVi_brojLinija_poen { get; set; }
        public decimal UMVi_brojPikova_ispunjeno { get; set; }
        public decimal UMVi_brojPikova_poSatu { get; set; }
        public decimal UMVi_brojPikova_poen { get; set; }
        public decimal UMVi_tezina_ispunjeno { get; set; }
        public decimal UMVi_tezina_poSatu { get; set; }
        public decimal UMVi_tezina_poen { get; set; }
        public decimal UMVi_vremeTotal_H { get; set; }
        public decimal UMVi_zbir_poena { get; set; }

        /// <summary>
        /// ISTN widens the basic layout: each measure also has zadato, ispProc and a second points
        /// value poen_p next to poen, six properties per measure instead of three. ISMo below has
        /// the same twenty-six properties.
        /// </summary>
        public decimal ISTN_brojDokumenata_ispProc { get; set; }
        public decimal ISTN_brojDokumenata_ispunjeno { get; set; }
        public decimal ISTN_brojDokumenata_poSatu { get; set; }
        public decimal ISTN_brojDokumenata_poen { get; set; }
        public decimal ISTN_brojDokumenata_poen_p { get; set; }
        public decimal ISTN_brojDokumenata_zadato { get; set; }
        public decimal ISTN_brojLinija_ispProc { get; set; }
        public decimal ISTN_brojLinija_ispunjeno { get; set; }
        public decimal ISTN_brojLinija_poSatu { get; set; }
        public decimal ISTN_brojLinija_poen { get; set; }
        public decimal ISTN_brojLinija_poen_p { get; set; }
        public decimal ISTN_brojLinija_zadato { get; set; }
        public decimal ISTN_brojPikova_ispProc { get; set; }
        public decimal ISTN_brojPikova_ispunjeno { get; set; }
        public decimal ISTN_brojPikova_poSatu { get; set; }
        public decimal ISTN_brojPikova_poen { get; set; }
        public decimal ISTN_brojPikova_poen_p { get; set; }
        public decimal ISTN_brojPikova_zadato { get; set; }
        public decimal ISTN_tezina_ispProc { get; set; }
        public decimal ISTN_tezina_ispunjeno { get; set; }
        public decimal ISTN_tezina_poSatu { get; set; }
        public decimal ISTN_tezina_poen { get; set; }
        public decimal ISTN_tezina_poen_p { get; set; }
        public decimal ISTN_tezina_zadato { get; set; }
        public decimal ISTN_vremeTotal_H { get; set; }
        public decimal ISTN_zbir_poena { get; set; }

        public decimal ISMo_brojDokumenata_ispProc { get; set; }
        public decimal ISMo_brojDokumenata_ispunjeno { get; set; }
        public decimal ISMo_brojDokumenata_poSatu { get; set; }
        public decimal ISMo_brojDokumenata_poen { get; set; }
        public decimal ISMo_brojDokumenata_poen_p { get; set; }
        public decimal ISMo_brojDokumenata_zadato { get; set; }
        public decimal ISMo_brojLinija_ispProc { get; set; }
        public decimal ISMo_brojLinija_ispunjeno { get; set; }
        public decimal ISMo_brojLinija_poSatu { get; set; }
        public decimal ISMo_brojLinija_poen { get; set; }
        public decimal ISMo_brojLinija_poen_p { get; set; }
        public decimal ISMo_brojLinija_zadato { get; set; }
        public decimal ISMo_brojPikova_ispProc { get; set; }
        public decimal ISMo_brojPikova_ispunjeno { get; set; }
        public decimal ISMo_brojPikova_poSatu { get; set; }
        public decimal ISMo_brojPikova_poen { get; set; }
        public decimal ISMo_brojPikova_poen_p { get; set; }
        public decimal ISMo_brojPikova_zadato { get; set; }
        public decimal ISMo_tezina_ispProc { get; set; }
        public decimal ISMo_tezina_ispunjeno { get; set; }
        public decimal ISMo_tezina_poSatu { get; set; }
        public decimal ISMo_tezina_poen { get; set; }
        public decimal ISMo_tezina_poen_p { get; set; }
        public decimal ISMo_tezina_zadato { get; set; }
        public decimal ISMo_vremeTotal_H { get; set; }
        public decimal ISMo_zbir_poena { get; set; }

        /// <summary>
        /// POMo is the narrowest block, with only picks and weight and no documents or lines, so
        /// code that treats all seven groups alike must skip the missing measures here.
        /// </summary>
        public decimal POMo_brojPikova_ispunjeno { get; set; }
        public decimal POMo_brojPikova_poSatu { get; set; }
        public decimal POMo_brojPikova_poen { get; set; }
        public decimal POMo_tezina_ispunjeno { get; set; }
        public decimal POMo_tezina_poSatu { get; set; }
        public decimal POMo_tezina_poen { get; set; }
        public decimal POMo_vremeTotal_H { get; set; }
        public decimal POMo_zbir_poena { get; set; }
    }
}
