// Stands in for the maker's MSWData library: only the members the program uses.
namespace MSWData.Performanse
{
    public enum PTipoviAktivnosti
    {
        prijem_robe
    }

    public enum PTipoviTerminala
    {
        cekerski_terminal
    }
}
