using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content.PM;
using Android.Views;
using Syncfusion.Licensing;
using Syncfusion.XForms.Android.PopupLayout;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Helpers;
using Android.Content;
using Plugin.VersionTracking;
using ElneVik.Templates;
using Xamarin.Forms;

namespace ElneVik.Droid
{
    [Activity(Label = "RenriNo", Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public const int MessageUncolorStart = 0;
        public const int MessageUncolorStop = 1;
        public const int MessageServiceObj = 2;
        public int kJobId = 0;
        public const string TAG = "MainActivity";        
        

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;

                base.OnCreate(bundle);

                Classes.Install.CreateDatabase();

                InitializeNotifications();

                InitializeFFImageLoading();
                
                RegisterAppCenter();
                
                InitializeVersionTracking();

                InitializeSyncFusion();
                
                CreateNotificationChannel();

                Forms.Init(this, bundle);

                SfPopupLayoutRenderer.Init();
                LoadApplication(new App());

                SetScreenResolutionProperties();

                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

                Classes.Analytics.SaveAnalyticsUserProperties();
            }
            catch (Exception ex)
            {
                Classes.Logging.WriteExceptionLogging(ex);
            }
        }
        
        /// <summary>
        /// Initializes the sync fusion.
        /// </summary>
        private static void InitializeSyncFusion()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        }

        /// <summary>
        /// Ons the new intent.
        /// </summary>
        /// <param name="intent">The intent.</param>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            NotificationClickedOn(intent);
        }

        /// <summary>
        /// Notifications the clicked on.
        /// </summary>
        /// <param name="intent">The intent.</param>
        private void NotificationClickedOn(Intent intent)
        {
            if (intent.Action == "Notification" && intent.HasExtra("Url"))
            {
                Uri uri = new Uri(intent.Extras.GetString("Url"));

                Xamarin.Forms.Application.Current.MainPage = new NavigationDetail(uri, true, false)
                {
                    FromNotification = true
                };
            }
        }

        

      
        /// <summary>
        /// Initializes the notifications.
        /// </summary>
        private void InitializeNotifications()
        {
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key != null)
                    {
                        var value = Intent.Extras.GetString(key);
                        Android.Util.Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Initializes the ff image loading.
        /// </summary>
        private static void InitializeFFImageLoading()
        {
            CachedImageRenderer.Init(true);

            var config = new FFImageLoading.Config.Configuration
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                Logger = new CustomLogger()
            };

            FFImageLoading.ImageService.Instance.Initialize(config);
        }
        
        /// <summary>
        /// Androids the environment unhandled exception raiser.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RaiseThrowableEventArgs" /> instance containing the event data.</param>
        private static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
        }

        public class CustomLogger : IMiniLogger
        {
            public void Debug(string message)
            {
                Console.WriteLine(message);
            }

            public void Error(string errorMessage)
            {
                Console.WriteLine(errorMessage);
            }

            public void Error(string errorMessage, Exception ex)
            {
                Error(errorMessage + Environment.NewLine + ex.ToString());
            }
        }

        /// <summary>
        /// Registers the app center.
        /// </summary>
        private static void RegisterAppCenter()
        {
            try
            {
#if !DEBUG
                Microsoft.AppCenter.AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
#endif
            }
            catch (Exception ex)
            {
                Classes.Logging.WriteExceptionLogging(ex);
            }
        }

        /// <summary>
        /// Initializes the version tracking.
        /// </summary>
        private static void InitializeVersionTracking()
        {
            try
            {
                CrossVersionTracking.Current.Track();
            }
            catch (Exception ex)
            {
                Classes.Logging.WriteExceptionLogging(ex);
            }
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Sets the screen resolution properties.
        /// </summary>
        private void SetScreenResolutionProperties()
        {
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            Window.SetStatusBarColor(global::Android.Graphics.Color.Rgb(235, 193, 48));
            
            double dpWidth = Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            double dpHeight = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;

            Classes.Install.SetScreenResolutionPreferenceValue(Convert.ToInt32(Math.Round(dpWidth)), Convert.ToInt32(Math.Round(dpHeight)));
        }

        /// <summary>
        /// This method will call when an activity will start interacting with user.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
        }



        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }
        protected override void JavaFinalize()
        {
            base.JavaFinalize();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Create Notification channel for Android Version 8 and above
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel(Classes.Constants.CHANNEL_ID, "Renrino Notifications", NotificationImportance.Default)
            {
                Description = "Renrino notification channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
