/*
 * Builds an email draft with a file attached, saves it as a uniquely named .eml file in the temp
 * folder and opens it with the program the system associates with that file type, so the user can
 * review and send it. Returns true when the draft was written and opened; any failure is logged,
 * shown in a message box and reported as false.
 */
using Calvoro.CB.SDT.SDK.Logging;
using MimeKit;
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK
{
    public static class EmailHelper
    {
        public static bool SendEmailReport(string filePath, string subject)
        {
            bool result = false;
            try
            {
                MimeMessage mail = new MimeMessage();
                if (!string.IsNullOrEmpty(SDTGlobal.UserEmail))
                {
                    mail.From.Add(new MailboxAddress("OneConnect™", SDTGlobal.UserEmail));
                }
                else
                {
                    mail.From.Add(new MailboxAddress("OneConnect™", ""));
                }
                mail.Subject = subject;
                // An X-Unsent header of 1 asks mail clients that honor it to open the message as
                // an editable unsent draft.
                mail.Headers.Add("X-Unsent", "1");

                var builder = new BodyBuilder()
                {
                    TextBody = "The report is attached.",
                };

                builder.Attachments.Add(filePath);

                mail.Body = builder.ToMessageBody();

                var tempPath = Path.Combine(Path.GetTempPath(), $"Draft_{Guid.NewGuid()}.eml");

                mail.WriteTo(tempPath);

                Process.Start(new ProcessStartInfo(tempPath) { UseShellExecute = true });
                result = true;
            }
            catch (Exception ex)
            {
                SDTLogger.Debug($"SendEmailReport error:{ex.Message}");
                MessageBox.Show("Error occurred while creating email: " + ex.Message);
            }
            return result;
        }
    }
}
