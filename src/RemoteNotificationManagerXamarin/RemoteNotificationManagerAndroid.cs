using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using RestSharp;
using SelreBex.MiscUtilsXamarin;
using SelreBex.SyveTo;
using Serilog;

namespace SelreBex.RemoteNotificationManagerXamarin
{
    /// <summary>
    /// Push through Google Play services: the app's RegistrationIntentService gets the token from
    /// InstanceID and stores it under RemoteNotificationDeviceTokenKey; UploadDeviceToken sends the
    /// stored token with the custom properties to the push registry, signed with IMAuthenticator.
    /// </summary>
    public class RemoteNotificationManagerAndroid : IRemoteNotificationManager
    {
        private static readonly string TAG = "RemoteNotificationManagerAndroid";

        /// <summary>
        /// The intent extra set on the main activity's intent when the user opens a push
        /// notification.
        /// </summary>
        public static readonly string LaunchedFromPushNotificationKey = "LaunchedFromPushNotification";

        /// <summary>
        /// The one id every push notification is posted under, so a new one replaces the last.
        /// </summary>
        public const int NOTIFICATION_ID = 1;

        const string Platform = "android";

        /// <summary>
        /// The app's registration service. This library can't name the app's class, so it starts it
        /// by its Java name as Xamarin.Android gives it: the app's namespace, lower-cased, and the
        /// class name.
        /// </summary>
        const string RegistrationServiceName = "RegistrationIntentService";

        private readonly string _GcmSenderId;
        private readonly string _AppVersion;
        private readonly uint _PushNotificationTypes;
        private readonly string _WebServicesAccessKeyId;
        private readonly string _WebServicesAccessSharedSecret;
        private readonly string _PushNotificationRegistrationBaseUrl;

        public RemoteNotificationManagerAndroid(string gcmSenderId, string appVersion, uint pushNotificationTypes,
                                                string webServicesAccessKeyId, string webServicesAccessSharedSecret,
                                                string pushNotificationRegistrationBaseUrl)
        {
            _GcmSenderId = gcmSenderId;
            _AppVersion = appVersion;
            _PushNotificationTypes = pushNotificationTypes;
            _WebServicesAccessKeyId = webServicesAccessKeyId;
            _WebServicesAccessSharedSecret = webServicesAccessSharedSecret;
            _PushNotificationRegistrationBaseUrl = pushNotificationRegistrationBaseUrl;
        }

        /// <summary>
        /// Starts the app's registration service, which stores the device token when it has one.
        /// </summary>
        public override void RegisterRemoteNotification()
        {
            var context = Application.Context;
            var serviceName = context.GetType().Namespace.ToLowerInvariant() + "." + RegistrationServiceName;
            Log.ForContext("TAG", TAG).Information("RegisterRemoteNotification: starting {Service}", serviceName);

            var intent = new Intent();
            intent.SetClassName(context, serviceName);
            context.StartService(intent);
        }

        public override void RemoveNotification()
        {
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            if (notificationManager != null)
            {
                notificationManager.Cancel(NOTIFICATION_ID);
            }
        }

        /// <summary>
        /// Sends the stored token with the custom properties; without a stored token nothing is sent.
        /// </summary>
        public override void UploadDeviceToken()
        {
            var token = PreferencesUtils.GetStringPreference(RemoteNotificationDeviceTokenKey, null);
            if (String.IsNullOrEmpty(token))
            {
                Log.ForContext("TAG", TAG).Information("UploadDeviceToken: no device token yet");
                return;
            }

            Dictionary<string, string> properties;
            lock (_CustomProperties)
            {
                properties = new Dictionary<string, string>(_CustomProperties);
            }
            Task.Run(() => Upload(token, properties));
        }

        async Task Upload(string token, Dictionary<string, string> properties)
        {
            try
            {
                // Path.Combine joins with '/' on Android, giving {PushNotificationRegistrationBaseUrl}/android.
                var client = new RestClient(Path.Combine(_PushNotificationRegistrationBaseUrl, Platform));
                client.Authenticator = new IMAuthenticator(_WebServicesAccessKeyId, _WebServicesAccessSharedSecret);
                var request = new RestRequest(Method.POST);
                request.AddJsonBody(new Dictionary<string, object>
                {
                    { "token", token },
                    { "platform", Platform },
                    { "appVersion", _AppVersion },
                    { "properties", properties },
                });
                IRestResponse response = await client.ExecuteTaskAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Log.ForContext("TAG", TAG).Information("Device token uploaded");
                }
                else if (response.ErrorException != null)
                {
                    Log.ForContext("TAG", TAG).Error(response.ErrorException, "Response exception uploading device token");
                }
                else
                {
                    Log.ForContext("TAG", TAG).Error("Error uploading device token, status code = {0}", response.StatusDescription);
                }
            }
            catch (Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Unknown exception uploading device token");
            }
        }
    }
}
