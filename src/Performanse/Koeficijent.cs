namespace SupervisorDashboards.Performanse
{
    /// <summary>
    /// One coefficient of the points model, edited in the coefficient list.
    /// </summary>
    public class Koeficijent
    {
        public short index { get; set; }
        public decimal value { get; set; }
    }
}
