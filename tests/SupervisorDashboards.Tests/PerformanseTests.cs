/*
 * Checks how operator performance is scored. PTuple turns done work, assigned work and seconds
 * online into hours, a rate, points and percent points, and SkupPodataka sums the points of the
 * measures it holds. Two report functions add up EvidencijaRada rows per operator, within a date
 * range and a set of activities.
 */
using System;
using System.Linq;
using MSWData;
using MSWData.ExtensionMethods;
using MSWData.Performanse;
using Xunit;

namespace SupervisorDashboards.Tests
{
    public class PerformanseTests
    {
        [Fact]
        public void PTuple_DerivesHoursRatePointsAndPercentPoints()
        {
            // Worked through: 7200 s is 2 h, so 120 done gives 60 per hour, and 180 points at 1.5.
            // 120 of 150 is 0.8, and 0.8 times 100 times 0.2 gives 16.
            var t = new PTuple { ispunjeno = 120, zadato = 150, vreme = 7200, koef_i = 1.5m, koef_i_p = 0.2m };

            Assert.Equal(2m, t.vremeH);
            Assert.Equal(60m, t.isp_po_satu);
            Assert.Equal(180m, t.poen);
            Assert.Equal(0.8m, t.ispunjeno_p);
            Assert.Equal(16m, t.poen_p);
        }

        [Fact]
        public void PTuple_WithNoTimeOnlineAndNothingAssigned_GivesZeroRates()
        {
            // Zero time and nothing assigned hit the guards that return 0 instead of dividing by
            // zero; plain points still count, 40 times 2 giving 80.
            var t = new PTuple { ispunjeno = 40, zadato = 0, vreme = 0, koef_i = 2m, koef_i_p = 3m };

            Assert.Equal(0m, t.isp_po_satu);
            Assert.Equal(0m, t.ispunjeno_p);
            Assert.Equal(0m, t.poen_p);
            Assert.Equal(80m, t.poen);
        }

        [Fact]
        public void SkupPodataka_SumsThePointsOfTheTuplesThatAreSet()
        {
            // Only two measures are set, so the null ones are skipped. Picks give 10 times 2. Mass
            // gives 5 points, plus 5 of 10 done, that is 50 percent times 0.1, for 5 more.
            var popis = new SkupPodataka
            {
                BrojPikova = new PTuple { ispunjeno = 10, koef_i = 2m },
                Masa = new PTuple { ispunjeno = 5, zadato = 10, koef_i = 1m, koef_i_p = 0.1m }
            };

            Assert.Equal(20m + 5m + 5m, popis.zbirPoena);
        }

        [Fact]
        public void Report_SumsPerOperatorOnlyTheRowsOfItsReportActsAndDates()
        {
            using (var ent = TestDb.Novi())
            {
                var dan = new DateTime(2026, 3, 10, 12, 0, 0);
                // Each row gets mass 1.5n, 1800 seconds, one line, one document, and assigned work
                // of 2n picks and n mass, so every sum below follows from n alone.
                Func<short, short, string, DateTime, int, EvidencijaRada> rad = (uID, actID, izvestaj, vreme, n) => new EvidencijaRada
                {
                    uID = uID, actID = actID, izvestaj = izvestaj, vreme = vreme, brojPikova = n, masa = n * 1.5m,
                    brLinija = 1, brDokumenata = 1, trajanje = 1800, zadatoPikova = 2 * n, zadataMasa = n
                };
                // Only operator 1's and operator 2's IsporStanic rows for acts 7 and 8 inside the
                // range should count; the row twenty days earlier, the act 9 row and the
                // UlozStanic rows must be left out.
                ent.EvidencijaRada.AddRange(new[]
                {
                    rad(1, 7, "IsporStanic", dan, 10),
                    rad(1, 8, "IsporStanic", dan.AddDays(1), 5),
                    rad(2, 7, "IsporStanic", dan, 3),
                    rad(1, 7, "IsporStanic", dan.AddDays(-20), 100),
                    rad(1, 9, "IsporStanic", dan, 100),
                    rad(1, 7, "UlozStanic", dan, 4),
                    rad(1, 7, "UlozStanic", dan, 6)
                });
                ent.SaveChanges();

                var od = new DateTime(2026, 3, 1);
                var @do = new DateTime(2026, 3, 31, 23, 59, 59);
                var acts = new short[] { 7, 8 };

                // ToDictionary needs one row per operator. Operator 1 gets 10+5 picks, 15+7.5
                // mass, two lines and documents, 3600 seconds, 20+10 assigned picks and 10+5
                // assigned mass. Operator 2 has its 3 picks.
                var isporuka = ent.f_report_IsporStanic_Ispunj(od, @do, acts).ToList().ToDictionary(r => r.uID);
                Assert.Equal(2, isporuka.Count);
                Assert.Equal(15, isporuka[1].brojPikova);
                Assert.Equal(22.5m, isporuka[1].ukupnaMasa);
                Assert.Equal(2, isporuka[1].brLinija);
                Assert.Equal(2, isporuka[1].brDokumenata);
                Assert.Equal(3600, isporuka[1].ukupnoVreme);
                Assert.Equal(30, isporuka[1].zadatoPikova);
                Assert.Equal(15m, isporuka[1].zadataMasa);
                Assert.Equal(3, isporuka[2].brojPikova);

                // Only the two UlozStanic rows, with 4 and 6 picks, match, giving one row of 10
                // picks over 2 documents.
                var ulaganje = ent.f_report_UlozStanic_Ispunj(od, @do, acts).Single();
                Assert.Equal(10, ulaganje.brojPikova);
                Assert.Equal(2, ulaganje.brDok);
            }
        }
    }
}
