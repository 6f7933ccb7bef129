/*
 * Contract for opening an email composer, either for one recipient given as strings or for
 * recipient lists with optional attachments.
 */
using System.Collections.Generic;

namespace Radio.App.Plugins.Email
{
    public interface IEmailService
    {
        void ComposeEmail(string to, string cc = null, string subject = null, string body = null, bool isHtml = false, string dialogTitle = null);
        void ComposeEmail(IEnumerable<string> to, IEnumerable<string> cc = null, string subject = null, string body = null, bool isHtml = false, IEnumerable<EmailAttachment> attachments = null, string dialogTitle = null);
        bool CanSendEmail { get; }
        bool CanSendAttachments { get; }
    }
}
