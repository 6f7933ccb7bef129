/*
 * Drives the sign-up screen. The user fills a new Ouvinte that starts with preset defaults, and
 * its address can be looked up from the postal code through ICepService. Saving checks the fields,
 * creates the listener through IOuvinteService and then logs in through IAppService. A successful
 * login stores the token, listener, e-mail and password in the shared Sessao, then shows a fixed
 * panel whose only button closes the screen. Validation errors are written to the inherited
 * TextoMensagem, which the panel then shows.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Radio.App.Api;
using Radio.App.Model;
using Radio.App.Plugins.Analytics;
using Radio.App.Services;

namespace Radio.App.ViewModels
{
	[DataContract]
	public class CadastroViewModel : SimpleViewModel
	{
		/// <summary>
		/// Set only after sign-up and login both succeed, so that closing the confirmation panel
		/// also leaves the screen.
		/// </summary>
		private bool _voltar;
		/// <summary>
		/// Counts failed postal code lookups for the life of this screen and is never reset, so
		/// after the first failure every later one opens manual address entry.
		/// </summary>
		private int _tentativaCep;

        private Ouvinte _ouvinte;
		private string _senhaConfirmacao;
		private bool _botaoSalvarHabilitado;
		private bool _cepValidado;
		private bool _preenchimentoEnderecoRequerido;
        private MvxCommand _validarCepCommand;
		private MvxCommand _salvarCommand;

		public CadastroViewModel()
		{
			// Defaults preselect the male option and both mail opt-ins; the birth date starts on 1
			// January at 22:00, thirty years before the current year.
			_ouvinte = new Ouvinte
			{
			    SexoMasculino = true,
			    AceitaEmailsPromocionais = true,
			    AceitaNewsletter = true,
			    DataNascimento = new DateTime(DateTime.Now.Year - 30, 1, 1, 22, 0, 0)
			};
		}

		[DataMember]
        public Ouvinte Ouvinte
		{
			get { return _ouvinte; }
			set { SetProperty(ref _ouvinte, value); }
		}

		[DataMember]
		public string SenhaConfirmacao
		{
			get { return _senhaConfirmacao; }
			set { SetProperty(ref _senhaConfirmacao, value); }
		}

		[DataMember]
		public bool BotaoSalvarHabilitado
		{
			get { return _botaoSalvarHabilitado; }
			set { SetProperty(ref _botaoSalvarHabilitado, value); }
		}

		[DataMember]
		public bool CepValidado
		{
			get { return _cepValidado; }
			set { SetProperty(ref _cepValidado, value); }
		}

		[DataMember]
		public bool PreenchimentoEnderecoRequerido
		{
			get { return _preenchimentoEnderecoRequerido; }
			set { SetProperty(ref _preenchimentoEnderecoRequerido, value); }
		}

        public MvxCommand ValidarCep
		{
			get
			{
				// Created on first read and cached, so every binding gets the same command.
				_validarCepCommand = _validarCepCommand ?? new MvxCommand(ExecutarValidarCep);
				return _validarCepCommand;
			}
		}

		public MvxCommand Salvar
		{
			get
			{
				_salvarCommand = _salvarCommand ?? new MvxCommand(ExecutarSalvar);
				return _salvarCommand;
			}
		}

		//Carrega os dados iniciais
		public override void Start()
		{
			Mvx.Resolve<IAnalyticsService>().SendView("APP/CADASTRO");

			// Both start enabled so the form can be saved without a lookup; a failed first lookup
			// later sets CepValidado to false.
			CepValidado = true;
			BotaoSalvarHabilitado = true;

		}

		protected virtual async void ExecutarSalvar()
		{
			// Disabled while the request runs so a second tap cannot start another sign-up; the
			// finally block re-enables it on every path, including the silent returns.
			ProgressoVisivel = true;
			BotaoSalvarHabilitado = false;

			try
			{
				// false marks a new sign-up, so the password and its confirmation are always
				// required.
				if (DadosValidos(false))
				{
					if (!string.IsNullOrEmpty(Ouvinte.Nome))
					{
						Ouvinte.Nome = Ouvinte.Nome.Trim();
					}

					if (!string.IsNullOrEmpty(Ouvinte.Email))
					{
						Ouvinte.Email = Ouvinte.Email.Trim();
					}

					if (!string.IsNullOrEmpty(Ouvinte.Telefone))
					{
						Ouvinte.Telefone = Ouvinte.Telefone.Trim();
					}

					var respostaInclusaoOuvinte = await Mvx.Resolve<IOuvinteService>
					                                 ().IncluirAsync(Ouvinte, TaskToken);

					// A null answer or a cancelled token ends the save without any message; the
					// finally block still hides the progress and re-enables the button.
					if (respostaInclusaoOuvinte == null || TaskToken.IsCancellationRequested)
					{
						//Usuário foi pra tela de login
						return;
					}

					if (respostaInclusaoOuvinte.EhSucesso)
					{
						var mensagem = respostaInclusaoOuvinte.Mensagem.Texto;

                        //O usuário foi inserido, registra o login no app
                        var respostaLogin = await Mvx.Resolve<IAppService>()
                            .FazerLoginAsync(Ouvinte.Email, SenhaConfirmacao, Sessao.Latitude, Sessao.Longitude, TaskToken);

                        // Login counts as done only with the success code and a token in Detalhe;
                        // the password sent above is SenhaConfirmacao, which validation has made
                        // equal to Ouvinte.Pass.
                        if (respostaLogin.Codigo == CODIGOS.SUCESSO && respostaLogin.Detalhe != null)
                        {
                            Sessao.Token = respostaLogin.Detalhe;

                            //Passa as credenciais para o resto do app usar
                            Sessao.EstaAutenticado = true;
                            Sessao.Ouvinte = Ouvinte;
                            Sessao.Usuario = Ouvinte.Email;
                            Sessao.Senha = SenhaConfirmacao;

                            _voltar = true;
                            // The text "continuar" is passed as the cancel button label, so
                            // tapping it runs ExecutarPainelBotaoCancelar, which sees _voltar and
                            // closes the screen.
                            ExibirPainelFixo(mensagem, "continuar");
                        }
                        else
                        {
                            ExibirPainelDispensavel(respostaLogin.Mensagem.Texto, "ok");
                        }
                    }
					else
					{
						ExibirPainelDispensavel(respostaInclusaoOuvinte.Mensagem.Texto, "ok");
					}
				}
				else
				{
					ExibirPainelDispensavel(TextoMensagem, "ok");
				}
			}
			catch (System.Exception e)
			{
				Mvx.Resolve<IAnalyticsService>().SendException("CADASTRO-VIEW-EXECUTAR-SALVAR", e);
				ExibirMensagemAmigavelErroNoApp();
			}
			finally
			{
				ProgressoVisivel = false;
				BotaoSalvarHabilitado = true;
			}
		}

		protected override void ExecutarPainelBotaoCancelar()
		{
			// Only after a completed sign-up does dismissing the panel also close the screen,
			// which cancels TaskToken.
			base.ExecutarPainelBotaoCancelar();

			if (_voltar)
				ExecutarVoltar();
		}

		/// <summary>
		/// Writes one line per failing rule into TextoMensagem, joined by CRLF, and returns whether
		/// all passed; every rule runs, so several lines can appear. Example: an empty name and an
		/// empty e-mail give "- Informe seu Nome Completo;\r\n- Informe seu E-mail;" and false.
		/// </summary>
		protected bool DadosValidos(bool atualizando)
		{
			bool dadosValidos = true;
			TextoMensagem = string.Empty;

			if (string.IsNullOrEmpty(Ouvinte.Nome))
			{
				TextoMensagem = "- Informe seu Nome Completo;";
				dadosValidos = false;
			}

            // An empty phone passes; a non-empty one needs at least 10 characters.
            if (!string.IsNullOrEmpty(Ouvinte.Telefone) && Ouvinte.Telefone.Length < 10)
            {
                if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
                    TextoMensagem += "\r\n";

                TextoMensagem += "- Número de Telefone inválido (não esqueça o DDD);";
                dadosValidos = false;
            }

            // The e-mail must be present and must match the whole pattern, ignoring case:
            // dot-separated local parts, an @, then dot-ended labels and a final label.
            if (string.IsNullOrEmpty(Ouvinte.Email))
			{
				if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
					TextoMensagem += "\r\n";

				TextoMensagem += "- Informe seu E-mail;";
				dadosValidos = false;
			}
			else if (
				!Regex.IsMatch(Ouvinte.Email,
				@"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
			{
				if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
					TextoMensagem += "\r\n";

				TextoMensagem += "- Endereço de E-mail inválido;";
				dadosValidos = false;
			}

			//Senha é obrigatória em cadastro novo e se digitada no componente de senha da edicao de dados
			if (!atualizando || (atualizando &&
			                     (!string.IsNullOrEmpty(Ouvinte.Pass) || !string.IsNullOrEmpty(SenhaConfirmacao))))
			{
				// With atualizando true these rules run only when a password or its confirmation
				// was typed. Only the first failing rule is reported: missing, shorter than 6,
				// then confirmation missing or not equal by ordinal comparison.
				if (string.IsNullOrEmpty(Ouvinte.Pass))
				{
					if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
						TextoMensagem += "\r\n";

					TextoMensagem += "- Informe uma Senha com 6 caracteres ou mais;";
					dadosValidos = false;
				}
				else if (Ouvinte.Pass.Length < 6)
				{
					if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
						TextoMensagem += "\r\n";

					TextoMensagem += "- Informe uma Senha com 6 caracteres ou mais;";
					dadosValidos = false;
				}
				else if (string.IsNullOrEmpty(SenhaConfirmacao) || !SenhaConfirmacao.Equals(Ouvinte.Pass))
				{
					if (!string.IsNullOrEmpty(TextoMensagem) && TextoMensagem.Length > 0)
						TextoMensagem += "\r\n";

					TextoMensagem += "- A Senha e sua Confirmação devem ser iguais;";
					dadosValidos = false;
				}
			}
			return dadosValidos;
		}




		private async void ExecutarValidarCep()
		{
			try
			{
				// Input under 8 characters is rejected before any request; longer input is sent
				// exactly as typed, separators included.
				if (string.IsNullOrEmpty(Ouvinte.Cep) || Ouvinte.Cep.Length < 8)
				{
					ExibirPainelDispensavel("Cep inválido. Verifique e tente novamente.", "ok");
				}
				else
				{
					ProgressoVisivel = true;
					var respostaCep = await Mvx.Resolve<ICepService>().ValidarAsync(Ouvinte.Cep, TaskToken);

					if (respostaCep.EhSucesso)
					{
						CepValidado = true;

						// The four address fields are overwritten with the lookup result,
						// replacing anything typed before.
						Ouvinte.Endereco = respostaCep.Detalhe.Endereco;
						Ouvinte.Bairro = respostaCep.Detalhe.Bairro;
						Ouvinte.Cidade = respostaCep.Detalhe.Cidade;
						Ouvinte.Estado = respostaCep.Detalhe.Estado;

						//Caso a api não saiba o endereço do cep
						if (string.IsNullOrEmpty(Ouvinte.Endereco))
						{
							PreenchimentoEnderecoRequerido = true;
							ExibirPainelDispensavel("Verifique os dados e complete seu endereço.", "ok");
						}
					}
					else
					{
						// Example: the first failure makes the count 1, shows the retry message
						// and sets CepValidado to false; the second makes it 2, which is over 1,
						// and opens manual entry.
						_tentativaCep++;
						if (_tentativaCep > 1)
						{
							//Se é a segunda tentativa, o cep não foi encontrado, permite inserir o endereço na mão.
							CepValidado = true;
							PreenchimentoEnderecoRequerido = true;
							ExibirPainelDispensavel("Por favor, preencha manualmente seu endereço pois não estamos encontrando seu Cep.",
								"ok");
						}
						else
						{
							ExibirPainelDispensavel(
								"Não encontramos um Cep com os números informados. Verifique se estão corretos e tente novamente.", "ok");
							CepValidado = false;
						}
					}

					// Not reached when an exception is thrown; the catch hides the progress
					// indicator on that path.
					ProgressoVisivel = false;
				}
			}
			catch (System.Exception e)
			{
				ProgressoVisivel = false;
				Mvx.Resolve<IAnalyticsService>().SendException("CADASTRO-VIEW-VALIDAR-CEP", e);
				ExibirMensagemAmigavelErroNoApp();
			}
		}

		/// <summary>
		/// Strips whitespace at the ends and removes dots and hyphens, requires 11 characters, and
		/// recomputes two check digits. Each digit is 11 minus the weighted sum mod 11, or 0 when
		/// the remainder is below 2; weights run 10 to 2 over the first 9 digits, then 11 to 2 over
		/// those plus the first check digit. Example: "111.444.777-35" gives 162 mod 11 = 8, digit
		/// 3, then 204 mod 11 = 6, digit 5, so it ends with "35" and passes. A non-digit among the
		/// 11 characters makes int.Parse throw.
		/// </summary>
		static bool EhCpf(string cpf)
		{
			int[] multiplicador1 = new int[9] {10, 9, 8, 7, 6, 5, 4, 3, 2};
			int[] multiplicador2 = new int[10] {11, 10, 9, 8, 7, 6, 5, 4, 3, 2};
			string tempCpf, digito;
			int soma;
			int resto;

            cpf = cpf.Trim();
			cpf = cpf.Replace(".", "").Replace("-", "");

			if (cpf.Length != 11)
				return false;

			tempCpf = cpf.Substring(0, 9);
			soma = 0;

			for (int i = 0; i < 9; i++)
				soma += int.Parse(tempCpf[i].ToString())*multiplicador1[i];

			resto = soma%11;
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			digito = resto.ToString();
			tempCpf = tempCpf + digito;
			soma = 0;

			for (int i = 0; i < 10; i++)
				soma += int.Parse(tempCpf[i].ToString())*multiplicador2[i];

			resto = soma%11;
			if (resto < 2)
				resto = 0;
			else
				resto = 11 - resto;

			digito = digito + resto;

			return cpf.EndsWith(digito);
		}
	}
}
