/*
 * Implements the shared ISharing service on Android with intents. Email goes through a chooser for
 * an ACTION_SEND intent. Recipients, subject, a plain or HTML body and an optional text attachment
 * are added to it as extras. The attachment is written to the cache folder and shared through a
 * FileProvider content URI. Plain text sharing joins the text and link into one extra and starts a
 * chooser for a result. CanShareEmail and GetEmailClients query the package manager for installed
 * mail handlers, and ShareEmail returns without sending when GetEmailClients finds none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

//---   XAMARIN   ---//
using Xamarin.Essentials;
using Android.Content;
using AndroidX.Core.Content;

//---   INTERFACES   ---//
using VelraDor.Interfaces;
using VelraDor.Data;


[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.Sharing_Android))]
namespace VelraDor.Droid.Services
{
    public class Sharing_Android : Java.Lang.Object, VelraDor.Interfaces.ISharing
    {
		// FIELDS


		//  Constructor  //
		public Sharing_Android()
        {
        }

        // PROPERTIES


        // METHODS
        //  CanShareEmail  //
        public bool CanShareEmail
        {
            get
            {
                // Matching is on ACTION_SENDTO with a mailto: URI, which is what mail apps
                // register for.
                Intent emailIntent = new Intent(Intent.ActionSendto);
                emailIntent.SetType("text/plain");
                emailIntent.SetData(Android.Net.Uri.Parse("mailto:"));

                // Add the string array for the intent
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { "" });
                emailIntent.PutExtra(Intent.ExtraSubject, "");

                try
                {
                    // Get Email Clients for TO intent data.
                    var arrayEmailClients = Android.App.Application.Context.PackageManager.QueryIntentActivities(emailIntent, Android.Content.PM.PackageInfoFlags.MatchAll);
                    // True as soon as one activity matches; a query failure is logged and treated
                    // as no email support.
                    if (arrayEmailClients != null && arrayEmailClients.Count > 0)
                    {
                        return true;
                    }
                }
                catch (Exception ex1)
                {
                    App.Log(">>>>> Android.EmailService.CanSend -> Exception Thrown: " + ex1.Message);
                }

                return false;
            }
        }

        //  CanShareText  //
        public bool CanShareText
        {
            // Always true, since plain text sharing goes through the system chooser.
            get { return true; }
        }


        //  ShareEmail  //
        public void ShareEmail(string subject, string body, bool isHTML, string[] to, string[] cc = null, string[] bcc = null, string attachmentTextContent = null, string attachmentFileExtension = null)
        {
            try
            {
                // Found through the same fallbacks as GetEmailClients; the list only decides
                // whether to continue, because the chooser below gathers its own candidates.
                IList<Android.Content.PM.ResolveInfo> arrayEmailClients = GetEmailClients();
                if (arrayEmailClients == null || arrayEmailClients.Count == 0)
                {
                    App.Log(">>>>> Android.Email_Android.ShareEmail() -> Found No Email Clients but passed CanSend() routine");
                    return;
                }


                // Uses ACTION_SEND rather than SENDTO so an attachment stream can be added; each
                // recipient array is added only when it holds at least one entry.
                Intent emailIntent = new Intent(Intent.ActionSend);
                if (to != null && to.Length > 0)
                {
                    emailIntent.PutExtra(Intent.ExtraEmail, to);
                }
                if (cc != null && cc.Length > 0)
                {
                    emailIntent.PutExtra(Intent.ExtraCc, cc);
                }
                if (bcc != null && bcc.Length > 0)
                {
                    emailIntent.PutExtra(Intent.ExtraBcc, bcc);
                }
                emailIntent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);


                emailIntent.SetType(isHTML ? "text/html" : "text/plain");
                // These grants let the chosen app open the attachment's content URI.
                emailIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                emailIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);

                // https://xamarinhelp.com/xamarin-android-sendmail/ -> Sending HTML Email
                if (isHTML)
                {
                    // HTML bodies are converted to a Spanned in legacy mode, and a null body to an
                    // empty one. It goes in the text extra too, which mail apps require beside it.
                    var htmlBody = Android.Text.Html.FromHtml(body ?? string.Empty, Android.Text.FromHtmlOptions.ModeLegacy);
                    emailIntent.PutExtra(Intent.ExtraHtmlText, htmlBody);
                    emailIntent.PutExtra(Intent.ExtraText, htmlBody);
                }
                else
                {
                    emailIntent.PutExtra(Intent.ExtraText, body ?? string.Empty);
                }


                Java.IO.File fileAttachment = null;                
                // A null attachment means none is added, but an empty string still writes an empty
                // file.
                if (attachmentTextContent != null)
                {
                    string exceptions = "";

                    try
                    {
                        // A new File_Android instance supplies the Xamarin.Essentials cache path;
                        // the folder is created here if it is missing.
                        string strCacheFolder = new File_Android().Cache;

                        
                        // Make sure the directory exists
                        if (!System.IO.Directory.Exists(strCacheFolder))
                        {
                            System.IO.Directory.CreateDirectory(strCacheFolder);
                        }
                        
                        System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(strCacheFolder);
                        
                        // Make sure the Directory is Read-Write
                        System.IO.FileAttributes attributes = dirInfo.Attributes;
                        
                        if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            attributes = attributes & ~System.IO.FileAttributes.ReadOnly;
                        }
                        
                        if ((attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                        {
                            attributes = attributes & ~System.IO.FileAttributes.Hidden;
                        }
                        
                        
                        // Set the Folder Attributes to Normal & Directory
                        attributes = System.IO.FileAttributes.Normal | System.IO.FileAttributes.Directory;
                        
                        
                        // Write out file
                        string strAttachmentPath = System.IO.Path.Combine(strCacheFolder, "TaxRates." + attachmentFileExtension);
                        // The file is always named TaxRates plus the given extension, so each
                        // email overwrites the previous attachment; a null extension leaves the
                        // name ending in a dot.
                        System.IO.File.WriteAllText(strAttachmentPath, attachmentTextContent);

                        fileAttachment = new Java.IO.File(strAttachmentPath);

                        // The authority is the package name plus ".provider" and must match a
                        // FileProvider configured for this app, otherwise GetUriForFile throws and
                        // the email goes without the attachment.
                        emailIntent.PutExtra(Intent.ExtraStream,
                            FileProvider.GetUriForFile(Android.App.Application.Context,
                            Android.App.Application.Context.PackageName + ".provider", fileAttachment));                        
                    }
                    catch (Java.Lang.Exception jle1)
                    {
                        // Attachment failures are logged to analytics but do not stop the email,
                        // which is then sent without the attachment.
                        exceptions += "Error saving attachment to Cache [" + new File_Android().Cache + "] -> Java Exception: " + jle1.Message;

                        Analytics.TrackException("Email", "Android Email", "Add Attachments Failure", jle1.Message, "Email_Android.SendMail -> Save Attachments To Disk", jle1.StackTrace);
                    }
                    catch (Exception ex1)
                    {
                        exceptions += "Error saving attachmenet to Cache [" + new File_Android().Cache + "] -> Windows Exception: " + ex1.Message;

                        Analytics.TrackException("Email", "Android Email", "Add Attachments Failure", ex1.Message, "Email_Android.SendMail -> Save Attachments To Disk", ex1.StackTrace);
                    }
                }


                // Replaces any earlier handler on MainActivity with one that only logs.
                MainActivity.Instance.OnEmailIntentFinished = new MainActivity.EmailIntentFinished(delegate()
                {
                    App.Log(">>>>> Android.MainActivity.OnEmailIntentFinished Fired (Single Activity Implementation) ");
                }); 

                // Started with StartActivity rather than for a result, so nothing waits for the
                // mail app; the chooser is titled "App Chooser".
                MainActivity.Instance.StartActivity(Intent.CreateChooser(emailIntent, "App Chooser"));                
            }
            catch (Exception ex1)
            {
                App.Log(">>>>> Android.D.ShareEmail() Failed -> " + ex1.Message);
                // Any other failure, including a missing MainActivity instance, ends the method
                // after logging and tracking it.
                Analytics.TrackException("Email", "Android Email", "Delete Cached Attachments Failure", ex1);
            }
        }


        //  ShareText  //
        public void ShareText(string title, string subject, string text, string uri)
        {
            // Blank text or a blank link is left out, so with both present the extra is the text,
            // a newline, then the link; with neither it is an empty string.
            var values = new List<string>();
            if (!string.IsNullOrWhiteSpace(text))
            {
                values.Add(text);
            }
            if (!string.IsNullOrWhiteSpace(uri))
            {
                values.Add(uri);
            }

            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");

            intent.PutExtra(Intent.ExtraText, string.Join(Environment.NewLine, values));

            if (!string.IsNullOrWhiteSpace(subject))
            {
                intent.PutExtra(Intent.ExtraSubject, subject);
            }

            // A null title becomes an empty chooser title.
            var chooserIntent = Intent.CreateChooser(intent, title ?? string.Empty);
            // SetFlags replaces the whole flag set, so NewTask is added to ClearTop.
            chooserIntent.SetFlags(ActivityFlags.ClearTop);
            chooserIntent.AddFlags(ActivityFlags.NewTask);

            // The Email request code identifies this share in MainActivity's result handling.
            MainActivity.Instance.StartActivityForResult(chooserIntent, (int)MainActivity.IntentCallbackID.Email);
        }



        // ::  HELPER METHODS :: //
        //  GetEmailClients  //
        public static IList<Android.Content.PM.ResolveInfo> GetEmailClients()
        {
            // Returns the first non-empty result of two package-manager queries, or null when a
            // Java exception is caught.
            try
            {
                // Start with explicit email settings.
                // 0 returned results for my Gmail Setup.
                Intent intentTo = new Intent(Intent.ActionSendto);
                // A concrete mailto: address narrows the query to apps that can send to an
                // address, and any match list is returned whole.
                intentTo.SetData(Android.Net.Uri.Parse("mailto:some@emaildomain.com"));
                var arrayEmailClientsTo = Android.App.Application.Context.PackageManager.QueryIntentActivities(intentTo, Android.Content.PM.PackageInfoFlags.MatchAll);
                if (arrayEmailClientsTo != null && arrayEmailClientsTo.Count > 0)
                {
                    return arrayEmailClientsTo;
                }


                // If that does not work, try the Multiple approach in the applications manifest:
                //      </queries>
                //          <package android:name="com.google.android.gm" />
                //          <intent>
                //              <action android:name="android.intent.action.SENDTO" />
                //              <data android:scheme="mailto" />
                //          </intent>
                //      </queries>
                Intent intentMultiple = new Intent(Intent.ActionSendMultiple);
                // Second attempt: apps that accept several message/rfc822 items, the MIME type of
                // email messages.
                intentMultiple.SetType("message/rfc822");

                var arrayEmailClientsMultiple = Android.App.Application.Context.PackageManager.QueryIntentActivities(intentMultiple, Android.Content.PM.PackageInfoFlags.MatchAll);
                // A single match is wrapped in a new one-item list.
                if (arrayEmailClientsMultiple != null && arrayEmailClientsMultiple.Count == 1)
                {
                    // only one application available so use it
                    var emailResolveInfo = new List<Android.Content.PM.ResolveInfo>();
                    emailResolveInfo.Add(arrayEmailClientsMultiple[0]);
                    return emailResolveInfo;
                }

                // Loop through and find default if possible
                for (int i = 0; i < arrayEmailClientsMultiple.Count; i++)
                {
                    // With several matches, the first one marked as default is returned alone;
                    // without any default, the whole list is returned.
                    if (arrayEmailClientsMultiple[i].IsDefault)
                    {
                        var emailResolveInfo = new List<Android.Content.PM.ResolveInfo>();
                        emailResolveInfo.Add(arrayEmailClientsMultiple[i]);
                        return emailResolveInfo;
                    }
                }

                return arrayEmailClientsMultiple;
            }
            catch (Java.Lang.Exception jle1)
            {
                // Only Java exceptions are caught here; they are logged and tracked before null is
                // returned.
                App.Log(">>>>> Android.Email_Android.GetEmailClients() Failure -> " + jle1.Message);
                Analytics.TrackException("Email", "Android Email", "Get Email Clients Failure", jle1);
            }
                

            return null;
        }
    }
}
