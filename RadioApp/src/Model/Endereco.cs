namespace Radio.App.Model
{
    /// <summary>
    /// Address found for a postal code.
    /// </summary>
    public class Cep
    {
        public string Endereco { get; set; }

        public string Bairro { get; set; }

        public string Cidade { get; set; }

        public string Estado { get; set; }
    }

    /// <summary>
    /// Place of the device's coordinates, taken from the geocoding answer.
    /// </summary>
    public class Localizacao
    {
        public string Cidade { get; set; }

        public string Estado { get; set; }

        public string Pais { get; set; }

        public string CodigoPostal { get; set; }
    }

    /// <summary>
    /// Banner slot of the splash screen; nothing fills it yet.
    /// </summary>
    public class AdBanner
    {
    }
}
