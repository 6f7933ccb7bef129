/*
 * Sets the Titulo of a LandingViewModel subclass to fixed text.
 */
namespace Radio.App.ViewModels.Design
{
    public class LandingViewModelDesigner : LandingViewModel
    {
        public LandingViewModelDesigner()
        {
            this.Titulo = "Apoio OBRILOR";
        }
    }
}
