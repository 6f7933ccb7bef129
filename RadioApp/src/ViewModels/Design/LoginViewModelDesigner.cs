/*
 * Prefills the user and password fields of a LoginViewModel subclass with fixed sample
 * credentials.
 */
namespace Radio.App.ViewModels.Design
{
    public sealed class LoginViewModelDesigner : LoginViewModel
    {
        public LoginViewModelDesigner()
        {
            Usuario = "fulano@exemplo.example";
            Senha = "123456";
        }
        
    }
}
