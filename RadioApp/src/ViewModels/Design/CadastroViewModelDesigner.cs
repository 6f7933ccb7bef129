/*
 * Gives a CadastroViewModel subclass a constructor that fills Ouvinte with one fixed, fully
 * populated record. As a result, every field of the registration data has a value before any user
 * input.
 */
using System;

namespace Radio.App.ViewModels.Design
{
    public sealed class CadastroViewModelDesigner : CadastroViewModel
    {
        public CadastroViewModelDesigner()
        {
            // The record is built in a single object initializer and assigned once, so Ouvinte is
            // never observed partly filled.
            Ouvinte = new Model.Ouvinte()
            {
                Nome = "Fulano de Tal",
                DataNascimento = new DateTime(1983, 1, 7),
                SexoMasculino = true,
                Documento = "12345678909",
                Email = "fulano@exemplo.example",
                Telefone = "11 9 0000.0000",
                Pass = "123456",
                Cep = "01000000",
                Endereco = "Rua Exemplo",
                EnderecoNumero = "100",
                EnderecoComplemento = "Sala 1",
                Bairro = "Barra Funda",
                Cidade = "São Paulo",
                Estado = "SP",
                Pais = "Brazil",
                AceitaEmailsPromocionais = true,
                AceitaNewsletter = true
            };
        }
    }
}
