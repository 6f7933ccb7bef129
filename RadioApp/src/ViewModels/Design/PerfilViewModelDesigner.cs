/*
 * Fills Ouvinte of a PerfilViewModel subclass with a fixed profile record, one property at a time.
 */
using System;

namespace Radio.App.ViewModels.Design
{
    public sealed class PerfilViewModelDesigner : PerfilViewModel
    {
        public PerfilViewModelDesigner()
        {
            // The new Ouvinte must be assigned before the following lines, which all write onto
            // this same instance. No Pass value is set here, unlike the registration samples in
            // this namespace.
            Ouvinte = new Model.Ouvinte();
            Ouvinte.Nome = "Fulano de Tal";
            Ouvinte.DataNascimento = new DateTime(1983, 1, 7);
            Ouvinte.SexoMasculino = true;
            Ouvinte.Documento = "12345678909";
            Ouvinte.Email = "fulano@exemplo.example";
            Ouvinte.AceitaEmailsPromocionais = true;
            Ouvinte.AceitaNewsletter = true;
            Ouvinte.Telefone = "11 9 0000.0000";
            Ouvinte.Cep = "01000000";
            Ouvinte.Endereco = "Rua Exemplo";
            Ouvinte.EnderecoNumero = "100";
            Ouvinte.EnderecoComplemento = "Sala 1";
            Ouvinte.Bairro = "Barra Funda";
            Ouvinte.Cidade = "São Paulo";
            Ouvinte.Estado = "SP";
            Ouvinte.Pais = "BR";
            Ouvinte.AceitaEmailsPromocionais = true;
            Ouvinte.AceitaNewsletter = true;
        }
    }
}
