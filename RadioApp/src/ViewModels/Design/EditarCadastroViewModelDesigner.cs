/*
 * Fills Ouvinte of an EditarCadastroViewModel subclass with a fixed record, one property at a
 * time, so an edit form starts with every value present.
 */
using System;

namespace Radio.App.ViewModels.Design
{
    public sealed class EditarCadastroViewModelDesigner : EditarCadastroViewModel
    {
        public EditarCadastroViewModelDesigner()
        {
            // A fresh Ouvinte is assigned first because each following line writes onto this same
            // instance, so this line must stay ahead of them.
            Ouvinte = new Model.Ouvinte();
            Ouvinte.Nome = "Fulano de Tal";
            Ouvinte.DataNascimento = new DateTime(1983, 1, 7);
            Ouvinte.SexoMasculino = true;
            Ouvinte.Documento = "12345678909";
            Ouvinte.Email = "fulano@exemplo.example";
            Ouvinte.Telefone = "11 9 0000.0000";
            Ouvinte.Pass = "123456";
            Ouvinte.Cep = "01000000";
            Ouvinte.Endereco = "Rua Exemplo";
            Ouvinte.EnderecoNumero = "100";
            Ouvinte.EnderecoComplemento = "Sala 1";
            Ouvinte.Bairro = "Barra Funda";
            Ouvinte.Cidade = "São Paulo";
            Ouvinte.Estado = "SP";
            // The country is given here as a two-letter code rather than a full name.
            Ouvinte.Pais = "BR";
            Ouvinte.AceitaEmailsPromocionais = true;
            Ouvinte.AceitaNewsletter = true;
        }
    }
}
