/*
 * Declares three mail jobs that platform code supplies through DependencyService; each reports
 * success as a bool.
 */
namespace WDM
{
    public interface IEmailService
    {
        bool sendFile(string email, string message, string fileName, string fileContent, string guid, string URL);
        bool sendEmail(string emailTo, string subject, string body, string attachmentFileName, string attachementText, string guid);
        bool sendChecksEmail(string emailTo, string subject, string body, string attachmentFileName, string attachmentPath);
    }
}
