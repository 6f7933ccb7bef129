// Replacement for the radio station's web API (no registry serves it): the "consumidor/..."
// EndPoints: sign-up (with e-mail or Facebook), profile, password reset and activation.
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RadioApi
{
    public sealed partial class ServidorRadio
    {
        private void MapearOuvinte()
        {
            Api("consumidor/incluir", Acesso.Sessao, c => ComOuvinte(c, dados =>
            {
                var senha = Cadastro.Texto(dados, "Pass");
                if (string.IsNullOrWhiteSpace(Cadastro.Texto(dados, "Email")) || string.IsNullOrEmpty(senha))
                    return Falha(400, "Informe seu e-mail e uma senha.", "cadastro sem e-mail ou senha");
                if (senha.Length < 6)
                    return SenhaCurta();
                if (PorEmail(Cadastro.Texto(dados, "Email")) != null)
                    return EmailEmUso(Cadastro.Texto(dados, "Email"));

                var cadastro = Incluir(dados, false);
                return Ok(null, "Cadastro realizado! Enviamos para " + cadastro.Email + " o código para ativar sua conta.");
            }));

            // Links the account that has this Facebook id or e-mail, else creates one.
            Api("consumidor/incluir-facebook", Acesso.Sessao, c => ComOuvinte(c, dados =>
            {
                var facebook = Cadastro.Texto(dados, "FacebookId");
                if (string.IsNullOrWhiteSpace(facebook))
                    return Falha(400, "Não recebemos sua conta do Facebook. Tente de novo.", "FacebookId vazio");

                var cadastro = PorFacebook(facebook) ?? PorEmail(Cadastro.Texto(dados, "Email"));
                if (cadastro == null)
                {
                    Incluir(dados, true);
                    return Ok(null, "Bem-vindo à " + Estacao.Nome + "! Sua conta foi criada com o Facebook.");
                }
                if (!string.IsNullOrEmpty(cadastro.FacebookId) && cadastro.FacebookId != facebook)
                    return Falha(400, "Este e-mail já está ligado a outra conta do Facebook.", "e-mail " + cadastro.Email + " ligado a outro FacebookId");

                cadastro.Dados["FacebookId"] = facebook;
                return Ok(null, "Sua conta foi ligada ao Facebook.");
            }));

            Api("consumidor/obter", Acesso.Ouvinte, c => Ok(c.Ouvinte.Dados));

            Api("consumidor/atualizar", Acesso.Ouvinte, c => ComOuvinte(c, dados =>
            {
                var email = Cadastro.Texto(dados, "Email");
                var senha = Cadastro.Texto(dados, "Pass");
                if (string.IsNullOrWhiteSpace(email))
                    return Falha(400, "Informe seu e-mail.", "atualização sem e-mail");
                var dono = PorEmail(email);
                if (dono != null && dono != c.Ouvinte)
                    return EmailEmUso(email);
                if (!string.IsNullOrEmpty(senha))
                {
                    if (senha.Length < 6)
                        return SenhaCurta();
                    c.Ouvinte.Senha = senha;
                }

                dados.Remove("Pass");
                dados["Email"] = email.Trim();
                c.Ouvinte.Dados = dados;
                return Ok(null, "Seus dados foram atualizados.");
            }));

            Api("consumidor/iniciar-resetar-senha", Acesso.Sessao, c =>
            {
                var cadastro = PorEmail(c["email"]);
                if (cadastro == null)
                    return Falha(404, "Não encontramos um cadastro com o e-mail " + c["email"] + ".", "e-mail desconhecido");

                cadastro.CodigoNovaSenha = NovoCodigo();
                return Ok("Enviamos para " + cadastro.Email + " as instruções para criar uma nova senha.");
            });

            Api("consumidor/ativar", Acesso.Sessao, c =>
            {
                var codigo = c["codigo"].Trim();
                var cadastro = codigo == string.Empty ? null : Ouvintes.FirstOrDefault(o => !o.Ativo && o.CodigoAtivacao == codigo);
                if (cadastro == null)
                    return Falha(400, "Código de ativação inválido ou já usado.", "código sem cadastro pendente: '" + codigo + "'");

                cadastro.Ativo = true;
                return Ok("Conta ativada.", "Sua conta foi ativada. Boa audição!");
            });
        }

        /// <summary>
        /// Reads the JSON Ouvinte of the body and hands it to the handler.
        /// </summary>
        private static Resposta ComOuvinte(Chamada c, Func<JsonObject, Resposta> tratar)
        {
            JsonObject dados;
            try
            {
                dados = JsonNode.Parse(c.Corpo ?? string.Empty, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException ex)
            {
                return Falha(400, "Não conseguimos ler seus dados de cadastro.", ex.Message);
            }
            return dados == null ? Falha(400, "Não conseguimos ler seus dados de cadastro.", "corpo vazio") : tratar(dados);
        }

        private Cadastro Incluir(JsonObject dados, bool ativo)
        {
            var senha = Cadastro.Texto(dados, "Pass");
            var cadastro = new Cadastro
            {
                Id = Ouvintes.Count + 1,
                Senha = string.IsNullOrEmpty(senha) ? null : senha,
                Ativo = ativo,
                CodigoAtivacao = ativo ? null : NovoCodigo(),
                Dados = dados
            };
            dados.Remove("Pass");
            dados["Email"] = Cadastro.Texto(dados, "Email")?.Trim();
            Ouvintes.Add(cadastro);
            return cadastro;
        }

        private string NovoCodigo()
        {
            string codigo;
            do
                codigo = Random.Shared.Next(100000, 1000000).ToString();
            while (Ouvintes.Any(o => o.CodigoAtivacao == codigo || o.CodigoNovaSenha == codigo));
            return codigo;
        }

        private Cadastro PorEmail(string email)
        {
            return string.IsNullOrWhiteSpace(email) ? null : Ouvintes.FirstOrDefault(o => Igual(o.Email, email));
        }

        private Cadastro PorFacebook(string facebook)
        {
            return string.IsNullOrWhiteSpace(facebook) ? null : Ouvintes.FirstOrDefault(o => o.FacebookId == facebook.Trim());
        }

        /// <summary>
        /// Null when the e-mail and password match an account, else the failure to answer.
        /// </summary>
        private Resposta Entrar(string email, string senha, out Cadastro ouvinte)
        {
            ouvinte = PorEmail(email);
            if (ouvinte != null && ouvinte.Senha != null && ouvinte.Senha == senha)
                return null;
            ouvinte = null;
            return Falha(401, "E-mail ou senha inválidos.", "login recusado para '" + email + "'");
        }

        private Resposta FacebookDesconhecido(string facebook)
        {
            return Falha(404, "Não encontramos uma conta ligada a este Facebook. Entre com o Facebook para se cadastrar.", "FacebookId desconhecido: '" + facebook + "'");
        }

        private static Resposta EmailEmUso(string email)
        {
            return Falha(400, "O e-mail " + email.Trim() + " já está cadastrado. Use outro ou recupere sua senha.", "e-mail em uso");
        }

        private static Resposta SenhaCurta()
        {
            return Falha(400, "Informe uma senha com 6 caracteres ou mais.", "senha curta");
        }
    }
}
