using System;
#if __IOS__
#endif
using Xamarin.Forms;
using VelraDor.Interfaces;
using VelraDor.Pages;
using VelraDor.Views;
using VelraDor.Data;

namespace VelraDor.ViewModels
{    
   public class SettingsViewModel : ViewModel
   {
      public bool AlwaysCalculateVal
      {
         get 
         { 
            if (!Application.Current.Properties.ContainsKey("AlwaysCaclulateProperty"))
               Application.Current.Properties.Add("AlwaysCaclulateProperty", false);
            return Convert.ToBoolean(Application.Current.Properties["AlwaysCaclulateProperty"]);
         }
         set
         {
            DoAlwaysCalculate();
         }
      }
      
      public bool ServiceAlertsEnabledVal
      {
         get 
         {
            if (!Application.Current.Properties.ContainsKey("ServiceAlertsEnabledProperty"))
               Application.Current.Properties.Add("ServiceAlertsEnabledProperty", true);
            return Convert.ToBoolean(Application.Current.Properties["ServiceAlertsEnabledProperty"]);
         }
         set
         {
            DoServiceAlerts();
         }
      }
      
      public Command ServiceCommand { get; private set; }
      public Command ReviewCommand { get; private set; }
      public Command ShareCommand { get; private set; }
      public Command FeedbackCommand { get; private set; }
      public Command AboutCommand { get; private set; }
      public Command TermsCommand { get; private set; }
      public Command PolicyCommand { get; private set; }
      public Command VersionCommand { get; private set; }
      public Command AlwaysCalculateCommand { get; private set; }
      public Command ServiceAlertsCommand { get; private set; }
      public Command SubscribeCommand { get; private set; }

      private Switch _CheckboxServiceAlerts;
      private Switch _CheckboxAlwaysCalculate;

      public SettingsViewModel()
      {
         Title = "Settings";
         ServiceCommand = new Command(DoService);
         ReviewCommand = new Command(DoRate);
         ShareCommand = new Command(DoShare);
         FeedbackCommand = new Command(DoFeedback);
         AboutCommand = new Command(DoAbout);
         TermsCommand = new Command(DoTerms);
         PolicyCommand = new Command(DoPolicy);
         VersionCommand = new Command(DoVersion);
         AlwaysCalculateCommand = new Command(DoAlwaysCalculate);
         ServiceAlertsCommand = new Command(DoServiceAlerts);
         SubscribeCommand = new Command(DoSubscribe);
      }

      public SettingsViewModel(Switch checkboxServiceAlerts, Switch checkboxAlwaysCalculate)
      {
         _CheckboxServiceAlerts = checkboxServiceAlerts;
         _CheckboxAlwaysCalculate = checkboxAlwaysCalculate;
         Title = "Settings";
         ServiceCommand = new Command(DoService);
         ReviewCommand = new Command(DoRate);
         ShareCommand = new Command(DoShare);
         FeedbackCommand = new Command(DoFeedback);
         AboutCommand = new Command(DoAbout);
         TermsCommand = new Command(DoTerms);
         PolicyCommand = new Command(DoPolicy);
         VersionCommand = new Command(DoVersion);
         AlwaysCalculateCommand = new Command(DoAlwaysCalculate);
         ServiceAlertsCommand = new Command(DoServiceAlerts);
         SubscribeCommand = new Command(DoSubscribe);
      }

      public void SetCheckboxes(Switch checkboxServiceAlerts, Switch checkboxAlwaysCalculate)
      {
         _CheckboxServiceAlerts = checkboxServiceAlerts;
         _CheckboxAlwaysCalculate = checkboxAlwaysCalculate;
      }

      public void DoShare()
      {
         ISharing sharingService = DependencyService.Get<ISharing>();
         if (!sharingService.CanShareEmail && Device.RuntimePlatform == Device.iOS)
         {
            App.Popup.Show(String.Empty, "Your device doesn’t appear to to have an email client. Please configure an email client for your device", null, null, "Ok");
            return;
         }
         sharingService.ShareEmail("Here's an app you might find useful: WA State Tax Rate Lookup app",
            "Look up the sales tax rate and code - on the spot - for any location in WA! Created by the Example Revenue Agency to help mobile users quickly find accurate sales tax rates. WA Sales Tax Rate Lookup apps: https://taxagency.example/find-taxes-rates/sales-and-use-tax-rates/tax-rate-lookup-tool/mobile-apps", false);
      }

      public void DoFeedback()
      {
         ISharing sharingService = DependencyService.Get<ISharing>();
         if (!sharingService.CanShareEmail && Device.RuntimePlatform == Device.iOS)
         {
            App.Popup.Show(String.Empty, "Your device doesn’t appear to to have an email client. Please configure an email client for your device", null, null, "Ok");
            return;
         }
         sharingService.ShareEmail("WA Sales Tax Rates App Suggestion", "Support:", false, new string[] { "support@taxagency.example" });
      }

      public void DoRate()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         Analytics.TrackPage("Rate/Review", "RateReviewPage");
         DependencyService.Get<IWebHandler>().LaunchUrlInDeviceBrowser(Device.RuntimePlatform == Device.Android
            ? "https://play.google.com/store/apps/details?id=APP_ID_PLACEHOLDER&showAllReviews=true"
            : Device.RuntimePlatform == Device.iOS
               ? "itms-appss://itunes.apple.com/us/app/APP_NAME_PLACEHOLDER/idAPP_STORE_ID_PLACEHOLDER?mt=8"
               : "");
      }

      public void DoAbout()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         App.NavStack.PushModalAsync(new AboutPage());
      }

      public void DoTerms()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         App.NavStack.PushModalAsync(new TermsOfUsePage());
      }

      public void DoVersion()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         App.NavStack.PushModalAsync(new VersionPage());
      }

      public void DoPolicy()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         App.NavStack.PushModalAsync(new PolicyPage());
      }

      public void DoService()
      {
         bool serviceAlerts = ServiceManager.ServiceAlertsEnabled;
         ServiceManager.ServiceAlertsEnabled = serviceAlerts;
         _CheckboxServiceAlerts.IsToggled = serviceAlerts;

      }

      public void DoServiceAlerts()
      {
         if (_CheckboxServiceAlerts == null)
            return;
         if (!Application.Current.Properties.ContainsKey("ServiceAlertsEnabledProperty"))
            Application.Current.Properties.Add("ServiceAlertsEnabledProperty", _CheckboxServiceAlerts.IsToggled);
         else
            Application.Current.Properties["ServiceAlertsEnabledProperty"] = _CheckboxServiceAlerts.IsToggled;
         Application.Current.SavePropertiesAsync();
         if (_CheckboxServiceAlerts.IsToggled)
            ServiceManager.Startup();
      }

      public void DoAlwaysCalculate()
      {
         if (_CheckboxAlwaysCalculate == null)
            return;
         if (!Application.Current.Properties.ContainsKey("AlwaysCaclulateProperty"))
            Application.Current.Properties.Add("AlwaysCaclulateProperty", _CheckboxAlwaysCalculate.IsToggled);
         else
            Application.Current.Properties["AlwaysCaclulateProperty"] = _CheckboxAlwaysCalculate.IsToggled;
         Application.Current.SavePropertiesAsync();
      }
      
      public void DoSubscribe()
      {
         if (App.NavStack.ModalStack.Count > 0)
            return;
         App.NavStack.PushModalAsync(new SubscribePage());
      }
   }
}
