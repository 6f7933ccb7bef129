/*
 * Plain data holder with no logic for a listener's account: personal data, postal address, e-mail
 * choices, an optional social-network id and the time of its last sync with the server.
 */
using System;

namespace Radio.App.Model
{
    /// <summary>
    /// The station's listener, as signed up, edited and fetched from the server.
    /// </summary>
    public class Ouvinte
    {
        public string Nome { get; set; }

        public string Apelido { get; set; }

        public string Email { get; set; }

        public string Pass { get; set; }

        public string Telefone { get; set; }

        public string Documento { get; set; }

        /// <summary>
        /// Nullable, so a listener with no birth date stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? DataNascimento { get; set; }

        /// <summary>
        /// These are two separate flags, and nothing here stops both from being true.
        /// </summary>
        public bool SexoMasculino { get; set; }

        public bool SexoFeminino { get; set; }

        public string Cep { get; set; }

        public string Endereco { get; set; }

        public string EnderecoNumero { get; set; }

        public string EnderecoComplemento { get; set; }

        public string Bairro { get; set; }

        public string Cidade { get; set; }

        public string Estado { get; set; }

        public string Pais { get; set; }

        public bool AceitaEmailsPromocionais { get; set; }

        public bool AceitaNewsletter { get; set; }

        public string FacebookId { get; set; }

        public DateTime DataUltimaSincronizacao { get; set; }
    }
}
