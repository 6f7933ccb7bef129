/*
 * Sets Texto of a TermosUsoViewModel subclass to two sample paragraphs separated by a \r\n\r\n
 * blank line.
 */
namespace Radio.App.ViewModels.Design
{
    public class TermosUsoViewModelDesigner : TermosUsoViewModel
    {
        public TermosUsoViewModelDesigner()
        {
            Texto = "Texto do termos de uso de teste do aplicativo\r\n\r\nSegundo paragrafo";
        }
    }
}
