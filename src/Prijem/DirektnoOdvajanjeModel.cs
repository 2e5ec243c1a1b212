/*
 * The fields behind the five notifying properties are set through Postavi. It raises
 * PropertyChanged on every assignment, even when the value is unchanged, so a bound grid refreshes
 * that cell each time. The other properties are plain and do not notify, so changing them after
 * the line is bound leaves the grid showing the old value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SupervisorDashboards.Prijem
{
    /// <summary>
    /// One line of the direct separation list. The members that change while the line is on
    /// screen (the separated quantity, its time and count, the declaration and the warehouse)
    /// notify the grid.
    /// </summary>
    public class DirektnoOdvajanjeModel : INotifyPropertyChanged
    {
        private decimal _odvKolicina;
        private DateTime? _odvVreme;
        private int _odvCount;
        private decimal _deklaracija;
        private string _magacin;

        public event PropertyChangedEventHandler PropertyChanged;

        public int priDobID { get; set; }
        public int doID { get; set; }
        public string brojIsporuke { get; set; }
        public string brojIsporukeDob { get; set; }
        public string odPlombe { get; set; }
        public string doPlombe { get; set; }
        public string barKod { get; set; }
        public string sifraArtikla { get; set; }
        public string nazArtikla { get; set; }
        public string grupacija { get; set; }
        public string nazJedMere { get; set; }
        public string imeKupca { get; set; }
        public decimal komapk { get; set; }
        public decimal zaOdvajanje { get; set; }

        public decimal odvKolicina
        {
            get => _odvKolicina;
            set => Postavi(ref _odvKolicina, value);
        }

        public DateTime? odvVreme
        {
            get => _odvVreme;
            set => Postavi(ref _odvVreme, value);
        }

        public int odvCount
        {
            get => _odvCount;
            set => Postavi(ref _odvCount, value);
        }

        public decimal deklaracija
        {
            get => _deklaracija;
            set => Postavi(ref _deklaracija, value);
        }

        public string magacin
        {
            get => _magacin;
            set => Postavi(ref _magacin, value);
        }

        /// <summary>
        /// The compiler fills ime with the calling property's name, so each setter notifies under
        /// its own name. A call from anywhere other than a property setter would need ime passed
        /// explicitly.
        /// </summary>
        private void Postavi<T>(ref T polje, T vrednost, [CallerMemberName] string ime = null)
        {
            polje = vrednost;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ime));
        }
    }
}
