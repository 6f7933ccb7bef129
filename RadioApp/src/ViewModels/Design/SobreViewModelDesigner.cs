/*
 * Sets Versao of a SobreViewModel subclass to a fixed four-part version string.
 */
namespace Radio.App.ViewModels.Design
{
    public sealed class SobreViewModelDesigner : SobreViewModel
    {
        public SobreViewModelDesigner()
        {
            Versao = "1.1.2.3";
        }
    }
}
