/*
 * Planning entry with project, task, quarter and hours, plus a one-line summary.
 */
namespace NorvoTro.Models
{
    public class PlanningItem
    {
        public string ProjectNaam { get; set; }
        public string TaakNaam { get; set; }
        public int Kwartaal { get; set; }
        public float AantalUren { get; set; }
        public string OercodeNaam { get; set; }
        public string Opmerkingen { get; set; }
        /// <summary>
        /// Joins OercodeNaam and TaakNaam with a hyphen and appends Opmerkingen in parentheses when
        /// it is not empty; the Mock values give "Oer.. - Taakje (Opmerking)".
        /// </summary>
        public string Details => string.IsNullOrEmpty(Opmerkingen) ? $"{OercodeNaam} - {TaakNaam}" : $"{OercodeNaam} - {TaakNaam} ({Opmerkingen})";

        public static PlanningItem Mock()
        {
            return new PlanningItem()
            {
                Kwartaal = 1,
                ProjectNaam = "Projectnaam",
                OercodeNaam = "Oer..",
                TaakNaam = "Taakje",
                Opmerkingen = "Opmerking",
                AantalUren = 28.7f
            };
        }
    }
}
