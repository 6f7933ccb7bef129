/*
 * Sets the continue and cancel button captions and an update-request message on an InitViewModel
 * subclass to fixed Portuguese text.
 */
namespace Radio.App.ViewModels.Design
{
    public class InitViewModelDesigner : InitViewModel
    {
        public InitViewModelDesigner()
        {
            this.TextoBotaoContinuarPainel = "Continuar";
            this.TextoBotaoCancelarPainel = "Cancelar";
            this.TextoMensagem = "Temos uma atualização para o app. Por favor, atualize para continuar.";
        }
    }
}
