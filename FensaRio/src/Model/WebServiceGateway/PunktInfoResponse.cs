/*
 * Holds the text fields describing a point (Punkt), plus two flags telling whether the point and
 * its installation are active; it has no logic.
 */
namespace FensaRio.Model.WebServiceGateway
{
    public class PunktInfoResponse
    {
        public string Punkt { get; set; }
        public string Nazwa1 { get; set; }
        public string Nazwa2 { get; set; }
        public string Adres1 { get; set; }
        public string Adres2 { get; set; }
        public string Opis { get; set; }
        public string Csk { get; set; }
        public string Nip { get; set; }
        public bool CzyPunktAktywny { get; set; }
        public bool CzyInstalacjaAktywna { get; set; }
    }
}
