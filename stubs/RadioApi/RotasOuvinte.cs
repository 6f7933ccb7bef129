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
            Api("consumidor/incluir", Acesso.Sessao, c => ComOuvinte(c, (dados, email, senha) =>
            {
                if (email == null || senha == null)
                    return Falha(400, "Informe seu e-mail e uma senha.", "cadastro sem e-mail ou senha");
                return Recusa(email, senha, null)
                    ?? Ok(null, "Cadastro realizado! Enviamos para " + Incluir(dados, senha, false).Email + " o código para ativar sua conta.");
            }));

            // Links the account that has this Facebook id or e-mail, else creates one.
            Api("consumidor/incluir-facebook", Acesso.Sessao, c => ComOuvinte(c, (dados, email, senha) =>
            {
                var facebook = Cadastro.Texto(dados, "FacebookId");
                if (string.IsNullOrWhiteSpace(facebook))
                    return Falha(400, "Não recebemos sua conta do Facebook. Tente de novo.", "FacebookId vazio");

                var cadastro = PorFacebook(facebook) ?? PorEmail(email);
                if (cadastro == null)
                {
                    Incluir(dados, senha, true);
                    return Ok(null, "Bem-vindo à " + Estacao.Nome + "! Sua conta foi criada com o Facebook.");
                }
                if (!string.IsNullOrEmpty(cadastro.FacebookId) && cadastro.FacebookId != facebook)
                    return Falha(400, "Este e-mail já está ligado a outra conta do Facebook.", "e-mail " + cadastro.Email + " ligado a outro FacebookId");

                cadastro.Dados["FacebookId"] = facebook;
                return Ok(null, "Sua conta foi ligada ao Facebook.");
            }));

            Api("consumidor/obter", Acesso.Ouvinte, c => Ok(c.Ouvinte.Dados));

            // A password sent replaces the account's; without one it stays.
            Api("consumidor/atualizar", Acesso.Ouvinte, c => ComOuvinte(c, (dados, email, senha) =>
            {
                if (email == null)
                    return Falha(400, "Informe seu e-mail.", "atualização sem e-mail");
                var recusa = Recusa(email, senha, c.Ouvinte);
                if (recusa != null)
                    return recusa;

                c.Ouvinte.Senha = senha ?? c.Ouvinte.Senha;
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
        /// Reads the JSON Ouvinte of the body, takes its password (Pass) out and hands the profile,
        /// its trimmed e-mail and the password (each null when empty) to the handler.
        /// </summary>
        private static Resposta ComOuvinte(Chamada c, Func<JsonObject, string, string, Resposta> tratar)
        {
            JsonObject dados = null;
            var erro = "corpo vazio";
            try
            {
                dados = JsonNode.Parse(c.Corpo ?? string.Empty, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (JsonException ex)
            {
                erro = ex.Message;
            }
            if (dados == null)
                return Falha(400, "Não conseguimos ler seus dados de cadastro.", erro);

            var email = Cadastro.Texto(dados, "Email")?.Trim();
            var senha = Cadastro.Texto(dados, "Pass");
            dados.Remove("Pass");
            dados["Email"] = email;
            return tratar(dados, string.IsNullOrEmpty(email) ? null : email, string.IsNullOrEmpty(senha) ? null : senha);
        }

        /// <summary>
        /// Why this account (null for a new one) can't take the e-mail and password, or null.
        /// </summary>
        private Resposta Recusa(string email, string senha, Cadastro conta)
        {
            if (senha != null && senha.Length < 6)
                return Falha(400, "Informe uma senha com 6 caracteres ou mais.", "senha curta");
            var dono = PorEmail(email);
            return dono != null && dono != conta
                ? Falha(400, "O e-mail " + email + " já está cadastrado. Use outro ou recupere sua senha.", "e-mail em uso")
                : null;
        }

        private Cadastro Incluir(JsonObject dados, string senha, bool ativo)
        {
            var cadastro = new Cadastro
            {
                Id = Ouvintes.Count + 1,
                Senha = senha,
                Ativo = ativo,
                CodigoAtivacao = ativo ? null : NovoCodigo(),
                Dados = dados
            };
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
    }
}
