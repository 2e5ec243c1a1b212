// Stands in for the maker's MSWData library: in the warehouse database the seven work reports are
// its report functions; here they sum the rows of the table EvidencijaRada.
using System;
using System.Linq;

namespace MSWData.ExtensionMethods
{
    /// <summary>
    /// A work report's row: the work of one operator.
    /// </summary>
    public class f_report_Ispunj_Result
    {
        public short uID { get; set; }
        public int brojPikova { get; set; }
        public decimal ukupnaMasa { get; set; }
        public int brLinija { get; set; }
        public int brDokumenata { get; set; }
        /// <summary>Seconds online.</summary>
        public int ukupnoVreme { get; set; }
        public int zadatoPikova { get; set; }
        public decimal zadataMasa { get; set; }
    }

    /// <summary>
    /// The row of the report UlozStanic, which names the number of documents brDok.
    /// </summary>
    public class f_report_UlozStanic_Ispunj_Result
    {
        public short uID { get; set; }
        public int brojPikova { get; set; }
        public decimal ukupnaMasa { get; set; }
        public int brLinija { get; set; }
        public int brDok { get; set; }
        public int ukupnoVreme { get; set; }
    }

    public static class Izvestaji
    {
        /// <summary>
        /// The rows of the report izvestaj whose act is one of acts and whose time lies within
        /// [startTime, endTime], summed per operator.
        /// </summary>
        private static IQueryable<f_report_Ispunj_Result> Izvestaj(MSWEntities ent, string izvestaj,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return from er in ent.EvidencijaRada
                   where er.izvestaj == izvestaj
                         && Enumerable.Contains(acts, er.actID)
                         && er.vreme >= startTime && er.vreme <= endTime
                   group er by er.uID into grp
                   select new f_report_Ispunj_Result
                   {
                       uID = grp.Key,
                       brojPikova = grp.Sum(i => i.brojPikova),
                       ukupnaMasa = grp.Sum(i => i.masa),
                       brLinija = grp.Sum(i => i.brLinija),
                       brDokumenata = grp.Sum(i => i.brDokumenata),
                       ukupnoVreme = grp.Sum(i => i.trajanje),
                       zadatoPikova = grp.Sum(i => i.zadatoPikova),
                       zadataMasa = grp.Sum(i => i.zadataMasa)
                   };
        }

        public static IQueryable<f_report_UlozStanic_Ispunj_Result> f_report_UlozStanic_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "UlozStanic", startTime, endTime, acts).Select(r => new f_report_UlozStanic_Ispunj_Result
            {
                uID = r.uID,
                brojPikova = r.brojPikova,
                ukupnaMasa = r.ukupnaMasa,
                brLinija = r.brLinija,
                brDok = r.brDokumenata,
                ukupnoVreme = r.ukupnoVreme
            });
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_UlozMTT_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "UlozMTT", startTime, endTime, acts);
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_UlozMMo_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "UlozMMo", startTime, endTime, acts);
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_UlozMMv_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "UlozMMv", startTime, endTime, acts);
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_IsporStanic_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "IsporStanic", startTime, endTime, acts);
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_IsporMTT_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "IsporMTT", startTime, endTime, acts);
        }

        public static IQueryable<f_report_Ispunj_Result> f_report_PopisMTT_Ispunj(this MSWEntities ent,
            DateTime startTime, DateTime endTime, short[] acts)
        {
            return Izvestaj(ent, "PopisMTT", startTime, endTime, acts);
        }
    }
}
