using System;

namespace Radio.App.Plugins.Social
{
    /// <summary>
    /// The user's profile on the social network, as read after signing in.
    /// </summary>
    public class Perfil
    {
        public string Id { get; set; }

        public string Nome { get; set; }

        public string Email { get; set; }

        public bool SexoMasculino { get; set; }

        public bool SexoFeminino { get; set; }

        public DateTime? DataNascimento { get; set; }
    }
}
