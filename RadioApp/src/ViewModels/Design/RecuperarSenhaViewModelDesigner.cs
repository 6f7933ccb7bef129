/*
 * Prefills the Email of a RecuperarSenhaViewModel subclass with a fixed sample address.
 */
namespace Radio.App.ViewModels.Design
{
    public class RecuperarSenhaViewModelDesigner : RecuperarSenhaViewModel
    {
        public RecuperarSenhaViewModelDesigner()
        {
            this.Email = "teste@exemplo.example";
        }
    }
}
