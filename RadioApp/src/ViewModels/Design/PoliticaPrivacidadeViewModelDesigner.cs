/*
 * Sets the Texto of a PoliticaPrivacidadeViewModel subclass to two sample paragraphs separated by
 * \r\n\r\n.
 */
namespace Radio.App.ViewModels.Design
{
    public class PoliticaPrivacidadeViewModelDesigner : PoliticaPrivacidadeViewModel
    {
        public PoliticaPrivacidadeViewModelDesigner()
        {
            Texto = "Texto da politica de privacidade de teste do aplicativo\r\n\r\nSegundo paragrafo";
        }
    }
}
