/*
 * Emails a bug report for an exception. SendBugReport zips the collected log files into a numbered
 * temporary path. It builds a text header from the exception summary and a system report, then
 * mails it, attaching the zip only when collection succeeded. GetErrorHeader supplies the mail
 * body, and GetBugreportTempZipFilePath gives each call its own folder through a shared counter.
 * Any failure after the tags check is logged rather than thrown.
 */
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.License;
using TelnoRen.Model;
using TelnoRen.Model.Interfaces.Exceptions;
using TelnoRen.Model.Services.Email;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.IO;
using ProductInformation = TelnoRen.Installation.Info.ProductInformation;

namespace MotionCatalyst {
   public static class BugReportService {
      /// <summary>
      /// Shared across threads and incremented atomically, so concurrent reports get distinct
      /// folder names.
      /// </summary>
      private static int _numZipFilesGenerated;

      private static string GetErrorHeader(LicenseService licensingService, Exception exception) {
         StringBuilder sb = new StringBuilder();

         sb.AppendLine(@"### Exception ###");
         sb.Append(exception.GetExceptionSummary());
         sb.AppendLine();
         sb.AppendLine();

         sb.AppendLine(SystemReportGenerator.GenerateSystemReport(licensingService));

         return sb.ToString();
      }

      /// <summary>
      /// Only a null tags throws; errors after that point are caught and logged.
      /// </summary>
      public static void SendBugReport(IEnumerable<string> tags, LicenseService licensingService, Exception exception) {
         if(tags == null) {
            throw new ArgumentNullException(nameof(tags));
         }

         try {
            LogCollectionService logService = new LogCollectionService((str) => { Log.Model.Debug(str); }, 1.0);

            using(var zipFilePath = GetBugreportTempZipFilePath()) {
               if(zipFilePath.Directory != null) {
                  Log.Model.Debug($"Create parent folder: {zipFilePath.Directory}");

                  zipFilePath.Directory.Create();
               }

               using(Process currentProcess = Process.GetCurrentProcess()) {
                  LogCollectionResult result = logService.CollectFilesIntoZip(zipFilePath.TempFile, currentProcess);

                  // A failed collection is logged, and the mail still goes out without an
                  // attachment.
                  if(!result.Success) {
                     Log.Model.Error(result.Exception);
                  }

                  // Falls back to a placeholder owner when no license service was given.
                  string owner = licensingService?.LicenseInformation.Owner ?? "Unknown (no license info)";
                  string errorHeader = GetErrorHeader(licensingService, exception);
                  string errorHeaderHtml = EmailService.GetHtmlMonoSpaceText(errorHeader);
                  // The leading comma appends the tags to the BugReport marker: tags a and b give
                  // [BugReport,a,b], and no tags give [BugReport,].
                  string tagsString = "," + string.Join(",", tags);

                  var attachments = new List<FileInfo>();
                  if(result.Success) {
                     attachments.Add(new FileInfo(result.LogCollectionFile));
                  }

                  var subject = $"[BugReport{tagsString}] ({ProductInformation.Version}) {owner}";
                  if(EmailService.SendMail("bugreporter@bugreports.example", "bugreporter@bugreports.example", "bugreporter@bugreports.example", "SMTP_PASSWORD_PLACEHOLDER", "smtp.gmail.com", 587, true, subject, errorHeader, errorHeaderHtml, attachments)) {
                     Log.General.Info($"Email successfully sent.");
                  }
                  else {
                     Log.General.Warn($"Email failed and was not sent.");
                  }
               }
            }
         }
         catch(Exception e) {
            Log.General.Error(e);
         }
      }

      private static TemporaryFile GetBugreportTempZipFilePath() {
         // Interlocked.Increment returns the new value, so the first report is numbered 1.
         int zipFileNumber = Interlocked.Increment(ref _numZipFilesGenerated);

         // The counter keeps two reports made in the same second from sharing a folder.
         return TemporaryFile.WithSpecificName("files.zip", FilePlacementEnum.ProgramSpecific, true, "TelnoRen", "Bugreporter", $"{DateTime.Now:yyyy-MM-dd HHmmss}-{zipFileNumber}");
      }
   }
}
