namespace Radio.App.Exception
{
    /// <summary>
    /// Failure seen by the app itself (a bad server answer, a player error) and sent to analytics.
    /// The player's listener copies the original source and stack trace into it.
    /// </summary>
    public class AppException : System.Exception
    {
        public AppException(string message) : base(message)
        {
        }

        public new string StackTrace { get; set; }
    }

    /// <summary>
    /// A rule the user has to act on; the message is shown in a panel, with TextoBotao on its
    /// button.
    /// </summary>
    public class BusinessException : System.Exception
    {
        public BusinessException(string message, string textoBotao = "ok") : base(message)
        {
            TextoBotao = textoBotao;
        }

        public string TextoBotao { get; private set; }
    }
}
