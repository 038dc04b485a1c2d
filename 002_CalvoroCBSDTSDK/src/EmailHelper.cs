using System.Diagnostics;
using System.IO;
using System.Threading;
using Calvoro.CB.SDT.SDK.Logging;
using MimeKit;
using System;
using GlobalCommunication;
using GlobalUI;
using Calvoro.CB.SDT.Business;
using Timer = System.Threading.Timer;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK
{
  public static class EmailHelper
  {
    /// <summary>
    /// Returns true once the draft is written and handed to the shell. It does not mean the mail
    /// was sent, since the user sends it from their mail client.
    /// </summary>
    public static bool SendEmailReport(string filePath, string subject)

    {
      bool isSuccess = false;
      try
      {
        var message = new MimeMessage();

        // Set the sender
        if (!string.IsNullOrEmpty(SDTGlobal.UserEmail))
        {
          message.From.Add(new MailboxAddress("OneConnect™", SDTGlobal.UserEmail));
        }
        else
        {
          // When no user address is set, the sender is given an empty address so the From header
          // still carries the display name.
          message.From.Add(new MailboxAddress("OneConnect™", ""));
        }

        // Set the email subject
        message.Subject = subject;

        // Add the custom header
        message.Headers.Add("X-Unsent", "1");

        // Create the email body and attachment
        var builder = new BodyBuilder
        {
          TextBody = "The report is attached."
        };
        // Throws if filePath does not exist; the catch below turns that into a message box and a
        // false result.
        builder.Attachments.Add(filePath);
        message.Body = builder.ToMessageBody();

        // Save the message to a temporary .eml file
        var tempFilePath = Path.Combine(Path.GetTempPath(), $"Draft_{Guid.NewGuid()}.eml");
        message.WriteTo(tempFilePath);

        // Open the default email client with the .eml file
        Process.Start(new ProcessStartInfo(tempFilePath) { UseShellExecute = true });
        isSuccess = true;
      }
      catch (Exception exception)
      {
        // Errors are logged and also shown to the user, and the method returns false instead of
        // rethrowing.
        SDTLogger.Debug("SendEmailReport error:" + exception.Message);
        MessageBox.Show(@"Error occurred while creating email: " + exception.Message);
      }
      return isSuccess;
    }
  }
}
