/*
 * Holds the app's user-facing text, image names, email texts and link targets in one static class,
 * so pages and dialogs read them from a single place. Most members are const. HomePageTitle is a
 * static field because its value depends on Device.RuntimePlatform at run time, and
 * SelectFileFormat is static readonly. ItemsReportEmailBody is the only method; it builds an email
 * body from an item count and a file type. Several messages name buttons by their visible text, so
 * those texts must stay in step with the button constants.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace VelraDor
{
    /// <summary>
    /// App-Wide Strings
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Constants are compiled into each caller, so a changed value reaches another assembly
        /// only after that assembly is rebuilt.
        /// </summary>
        public const string OK = "Ok";
        public const string Revise = "Revise";
        public const string Continue = "Continue";
        public const string Cancel = "Cancel";
        public const string Delete = "Delete";
        public const string Done = "Done";
        public const string Loading = "Loading...";
        public const string Yes = "Yes";
        public const string No = "No";

        // Header
        public const string NavBack = "Back";
        public const string NavSearch = "Search";
        public const string NavList = "List";
        /// <summary>
        /// NavGoBack pairs with NavGoForward and has the same text as NavBack; changing one leaves
        /// the other as it was.
        /// </summary>
        public const string NavGoBack = "Back";
        public const string NavGoForward = "Forward";

        // Tabs
        public const string Tab1Label = "Location";
        public const string Tab2Label = "Address";

        // Input
        public const string AddressSearchButtonText = "Search";
        public const string AddressCancelButtonText = "Cancel";
        /// <summary>
        /// The location tab's search label is a call to action, rather than the plain "Search" used
        /// by AddressSearchButtonText.
        /// </summary>
        public const string LocationSearchButtonText = "Tap To Find Rate";
        public const string LocationCancelButtonText = "Cancel";

        // Footer
        public const string SelectIconLabel = "Select";
        public const string SavedListIconLabel = "Saved List";
        public const string SettingsIconLabel = "Settings";
        public const string MapIconLabel = "Map";
        public const string ShareIconLabel = "Share";
        public const string CalculateIconLabel = "Calculate";
        public const string SelectAllIconLabel = "Select All";
        public const string ClearAllIconLabel = "Clear All";
        public const string ExportCSVIconLabel = "Export CSV";
        public const string DeleteIconLabel = "Delete";
        public const string ExecuteIconLabel = "Go";
        public const string CancelIconLabel = "Cancel";
        /// <summary>
        /// These are short footer labels. Only ExportCSVIconLabelShort differs in text from its
        /// long form: "Export" against "Export CSV".
        /// </summary>
        public const string DeleteIconLabelShort = "Delete";
        public const string ExportCSVIconLabelShort = "Export";
        public const string ShareIconLabelShort = "Share";

        // Pages
        public const string RefreshIconLabel = "Refresh";

        // Icons
        public const string IconBack = "IconBack";
        /// <summary>
        /// Most values repeat their constant's name, but IconHelp, IconStreet and IconSatellite use
        /// lowercase values of a different form, and IconLocationMarker drops the Icon prefix. A
        /// constant's name is therefore no guide to its value, and renaming a constant does not
        /// rename its value.
        /// </summary>
        public const string IconForward = "IconForward";
        public const string IconDone = "IconDone";
        public const string IconInfo = "IconInfo";
        public const string IconRateReview = "IconRateReview";
        public const string IconTellFriend = "IconTellFriend";
        public const string IconSendFeedback = "IconSendFeedback";
        public const string IconSettings = "IconSettings";
        public const string IconList = "IconList";
        public const string IconCalculate = "IconCalculate";
        public const string IconShare = "IconShare";
        public const string IconMarker = "IconMarker";
        public const string IconDelete = "IconDelete";
        public const string IconSelect = "IconSelect";
        public const string IconCheckAll = "IconCheckAll";
        public const string IconUncheckAll = "IconUncheckAll";
        public const string IconExport = "IconExport";
        public const string IconExecute = "IconExecute";
        public const string IconHelp = "help";
        public const string IconStreet = "streetview";
        public const string IconSatellite = "satelliteview";
        public const string IconRefresh = "IconRefresh";
        public const string IconLocationMarker = "LocationMarker";
        public const string IconBlackCheckbox = "IconBlackCheckbox";
        public const string IconBlackCheckboxChecked = "IconBlackCheckboxChecked";

        // Settings
        public const string SettingsHeaderService = "Service";
        public const string SettingsHeaderShare = "Share";
        public const string SettingsHeaderLegal = "Legal";

        /// <summary>
        /// These are row labels for the settings screen. Several have a page title below with the
        /// same text, such as Rate/Review and Subscribe for News, but they are kept as separate
        /// constants.
        /// </summary>
        public const string SettingsRateReviewLabel = "Rate/Review";
        public const string SettingsTellAFriendLabel = "Tell a Friend";
        public const string SettingsSendFeedbackLabel = "Send Feedback";
        public const string SettingsAboutLabel = "About";
        public const string SettingsTermsOfUseLabel = "Terms of Use";
        public const string SettingsApplicationVersionLabel = "Version";
        public const string SettingsPrivacyPolicyLabel = "Privacy Policy";
        public const string SettingsAllowServiceAlertsLabel = "Service Alerts";
        public const string SettingsAllowServiceAlertsHelp = "Service alerts are notifications regarding changes or disruptions to service.";
        public const string SettingsAlwaysCalculateLabel = "Always Open Calculator";
        public const string SettingsSubscribeLabel = "Subscribe for News";
 
        /// <summary>
        /// These are email texts for sharing the app and for sending feedback, each given as a
        /// subject and a body, with FeedbackEmailSendTo as the feedback recipient. EmailUnavailable
        /// and EmailUnassociated are the title and message for a device that has no email client.
        /// </summary>
        public const string TellAFriendEmailBody = "Look up the sales tax rate and code - on the spot - for any location in WA! Created by the Regional Tax Office to help mobile users quickly find accurate sales tax rates. WA Sales Tax Rate Lookup apps: https://taxoffice.example/mobile-apps";
        public const string TellAFriendEmailSubject = "Here's an app you might find useful: WA State Tax Rate Lookup app";
        public const string EmailUnavailable = "Email unavailable";
        public const string EmailUnassociated = "Your device doesn’t appear to to have an email client. Please configure an email client for your device";
        public const string FeedbackEmailSubject = "WA Sales Tax Rates App Suggestion";
        public const string FeedbackEmailBody = "Support:";
        public const string FeedbackEmailSendTo = "mobilesupport@taxoffice.example";

        // Location digest email
        public const string EmailSubjectLocationCode = "WA Sales Tax Rates Totals by Location Code";

        // Page Strings
        public static string HomePageTitle = (Device.RuntimePlatform == "Android") ? "VelraDor" : "WA Sales Tax";
        /// <summary>
        /// Default title for a saved item. EmptyLocationTitle below promises this exact word, so
        /// the two must change together.
        /// </summary>
        public const string ItemTitleDefault = "Untitled";
        public const string ItemReportEmailSubject = "WA Sales Tax Rate";
        /// <summary>
        /// The singular subject goes with one item and the plural with several;
        /// ItemsReportEmailBody supplies the matching body.
        /// </summary>
        public const string ItemsReportEmailSubject = "WA Sales Tax Rates";

        /// <summary>
        /// Builds the body of a report email from the item count and the attachment's file type or
        /// name. For 2 and "report.csv" it returns "Attachment contains 2 tax locations. " followed
        /// by the CSV text. For 1 and "notes.txt" it returns "Attachment contains one tax location.
        /// " followed by the text-file description.
        /// </summary>
        public static string ItemsReportEmailBody (int numItems, string fileType)
        {
            // Only exactly 1 gets the word form. Zero, negative and larger counts use the number,
            // so 0 gives "0 tax locations. ".
            var itemsStr = (numItems == 1) ? "one tax location. " : (numItems.ToString() + " tax locations. ");

            // Lowercasing first makes the suffix test case-insensitive, so "Export.CSV" matches. A
            // null fileType throws here, before either branch runs.
            if (fileType.ToLower().EndsWith("csv"))
                return "Attachment contains " + itemsStr + " The CSV attachment (Comma Separated Value) is a tabular file that can be opened in Microsoft Excel and other spreadsheet applications.";
            else if (fileType.ToLower().EndsWith("txt"))
                return "Attachment contains " + itemsStr + " The text attachment is a standard text file openable in Microsoft Word, Notepad, and other text viewers/editors.";

            // Any other suffix, such as "pdf", yields an empty body rather than an error.
            return "";
        }
        /// <summary>
        /// Static readonly, so the value is read at run time rather than copied into callers. Its
        /// quoted button names 'CSV' and 'TEXT' match CSVLabel and TXTLabel.
        /// </summary>
        public static readonly string SelectFileFormat = "Tap 'CSV' to create a spreadsheet or tap 'TEXT' to create a plain text file.";
        public const string ExpiredSalesTaxLabel = "Expired Tax Rate";

        /// <summary>
        /// Labels for the calculation form: the amount input, the rate and the total.
        /// </summary>
        public const string EnterTaxedAmount = "Enter Taxable Amount";
        public const string SalesTaxRate = "Sales Tax Rate";
        public const string Total = "Total";

        public const string EmptyLocationTitleTitle = "No Title Entered";
        /// <summary>
        /// Names the Revise and Continue buttons and the 'Untitled' default by their text, matching
        /// Revise, Continue and ItemTitleDefault.
        /// </summary>
        public const string EmptyLocationTitle = "You have not entered a title. Tap 'Revise' to enter a title or 'Continue' to label as 'Untitled'.";
        public const string EmptyListNotice = "No Saved Locations";
        public const string NoItemsSelected = "No Locations Selected";

        // Location Service Message Strings
        public const string LocationServiceFailureTitle = "Service Failure";
        public const string LocationServiceUnknownFailure = "You may be unable to receive GPS signal reception at your location.";
        /// <summary>
        /// The zip messages agree on lengths: a 5-digit code plus the 4-digit extension gives the 9
        /// digits allowed by LocationServiceZipCodeInvalidLength.
        /// </summary>
        public const string LocationServiceInvalidZipExtension = "Invalid 4-digit zip code extension";
        public const string LocationServiceInvalidAddress = "Invalid Address";
        public const string LocationServiceInvalidCoordinates = "Your current location is outside Bellanex state";
        public const string LocationServiceZipCodeRequired = "Zip code is required";
        public const string LocationServiceZipCodeInvalidLength = "Zip code must be 5 or 9 digits";
        public const string LocationServiceNonBellanexZipCode = "Invalid Bellanex zip code";
        public const string LocationServiceTimeout = "Location service took too long and timed out.";
        public const string LocationServiceServerFailure = "The app cannot connect to the tax office at this time.";
        public const string LocationServicePartialMatchTitle = "Partial Match";
        /// <summary>
        /// Refers to the 'Revise' and 'Ok' buttons, matching the Revise and OK constants. The
        /// verbose form explains the same case without naming any buttons.
        /// </summary>
        public const string LocationServicePartialMatch = "Unable to find exact match. Tap 'Revise' to enter a full street address to find an exact match or 'Ok' to continue.";
        public const string LocationServicePartialMatchVerbose = "We were unable to find an exact match. There may be multiple location codes and rates per zip code. Enter a full street address, city, and zip code to get the correct tax rate.";
        public const string LocationServiceDisabledGlobally = "Your location services are disabled or restricted for this app. Enable location services in your device settings.";
        /// <summary>
        /// Ends with a question, so it suits a yes/no dialog; StorageServiceDisabledApp follows the
        /// same pattern for storage.
        /// </summary>
        public const string LocationServiceDenied = "Location service permissions are not granted for this application. To enable, open your device settings and select this app, then select 'Location' under permissions. Would you like to go there now?";
        public const string LocationServiceDisabledTitle = "Location Disabled";
        /// <summary>
        /// Text for the iOS emulator case where no emulated position has been chosen; the arrows
        /// spell out a settings path.
        /// </summary>
        public const string LocationServiceIOSEmulatedPositionNotSet = "Emulated Position Not Set -> [Emulator->Settings->Location->Select From DropDownList]";

        // Storage Service
        public const string StorageServiceDisabledGlobally = "Storage permissions are disabled on this device. Go to device settings to grant permission.";
        public const string StorageServiceDisabledApp = "Storage permissions are disabled for this application. To enable, open your device settings and select this app, then select 'Storage' under permissions. Would you like to go there now?";
        public const string StorageServiceUnmounted = "Writeable storage is unavailable (unmounted or readonly)";
        public const string StorageFileExistsMessage = "File Exists";
        public const string StorageCSVOverwriteMessage = "File Exists, Overwrite?";


        /// <summary>
        /// These page titles are the same on every platform, unlike HomePageTitle above, which
        /// differs by platform.
        /// </summary>
        public const string MapPageTitle = "Map";
        public const string CalculatePageTitle = "Calculate Tax";
        public const string DetailsPageTitle = "Tax Details";
        public const string ListPageTitle = "Saved Locations";
        public const string SettingsPageTitle = "Settings";

        public const string AboutPageTitle = "About";
        public const string PrivacyPolicyPageTitle = "Privacy Policy";
        public const string RateReviewPageTitle = "Rate/Review";
        public const string TermsOfUsePageTitle = "Terms Of Use";
        public const string ApplicationVersionPageTitle = "Version";
        public const string SubscribePageTitle = "Subscribe for News";

        // Dialog Titles

        public const string ExportCSVHeaderText = "Export CSV";
        public const string ShareHeaderText = "Send Item(s)";
        public const string DeleteHeaderText = "Delete Item(s)";
        public const string SelectFormatHeaderText = "Select Format";
        /// <summary>
        /// Same text as LocationServicePartialMatchTitle, but the two are separate constants.
        /// </summary>
        public const string PartialMatchTitle = "Partial Match";

        // File Type Labels
        public const string CSVLabel = "CSV";
        public const string TXTLabel = "TEXT";
        /// <summary>
        /// These descriptions repeat the text that ItemsReportEmailBody returns for each file type.
        /// That method holds its own copies, so editing the text here does not change the email
        /// body.
        /// </summary>
        public const string CSVFileDescription = "The CSV attachment (Comma Separated Value) is a tabular file that can be opened in Microsoft Excel and other spreadsheet applications.";
        public const string TXTFileDescription = "The text attachment is a standard text file openable in Microsoft Word, Notepad, and other text viewers/editors.";

        // URLS
        public const string URLPrivacyPolicy = "https://taxoffice.example/your-privacy";
        public const string URLAndroidAppLink = "https://play.google.com/store/apps/details?id=APP_ID_PLACEHOLDER&showAllReviews=true";
        public const string URLTermsOfUse = "https://taxoffice.example/gis-disclaimer";
        /// <summary>
        /// The iOS store page appears twice, once as a web address and once with an app-link
        /// scheme. Both hold the same app id and must be changed together.
        /// </summary>
        public const string URLIOSAppHTML = "https://itunes.apple.com/us/app/wa-sales-tax/idAPP_STORE_ID_PLACEHOLDER?mt=8";
        public const string URLIOSAppLink = "itms-appss://itunes.apple.com/us/app/wa-sales-tax/idAPP_STORE_ID_PLACEHOLDER?mt=8";
        public const string URLDORMobileApps = "https://taxoffice.example/mobile-apps";
        public const string URLSubscribe = "https://taxoffice.example/subscribe";
    }
}
