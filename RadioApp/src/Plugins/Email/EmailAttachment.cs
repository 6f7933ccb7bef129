namespace Radio.App.Plugins.Email
{
    /// <summary>
    /// A file attached to a composed e-mail; no screen attaches one yet.
    /// </summary>
    public class EmailAttachment
    {
    }
}
