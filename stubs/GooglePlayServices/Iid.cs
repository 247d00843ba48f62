// Stand-in for Google Play services' Instance ID (Xamarin.GooglePlayServices.Iid, Android.Gms.Gcm.Iid):
// the registration token of this app on this device. A token is made once for each sender and
// scope and kept in the device's data folder (gms/instance_id_tokens.txt), so it stays the same
// across starts, as it does on a phone until the token is rotated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.Content;
using Android.OS;
using Serilog;

namespace Android.Gms.Gcm.Iid
{
	public partial class InstanceID : Java.Lang.Object
	{
		static readonly object _Lock = new object();
		static InstanceID _Instance;

		InstanceID()
		{
		}

		public static InstanceID GetInstance(Context context)
		{
			lock (_Lock)
				return _Instance ?? (_Instance = new InstanceID());
		}

		static string TokensFile
		{
			get { return Path.Combine(Android.App.Application.DeviceDataDir, "gms", "instance_id_tokens.txt"); }
		}

		/// <summary>The token for the sender (authorizedEntity) and scope: read from the data folder, else made and stored.</summary>
		public string GetToken(string authorizedEntity, string scope, Bundle extras)
		{
			if (string.IsNullOrEmpty(authorizedEntity) || string.IsNullOrEmpty(scope))
				throw new Java.IO.IOException("INVALID_PARAMETERS");
			var key = authorizedEntity + " " + scope;
			lock (_Lock) {
				var tokens = Read();
				string token;
				if (!tokens.TryGetValue(key, out token)) {
					token = NewToken();
					tokens[key] = token;
					Write(tokens);
					Log.ForContext("TAG", "InstanceID").Information("New token for sender {Sender}, scope {Scope}: {Token}", authorizedEntity, scope, token);
				}
				return token;
			}
		}

		static string NewToken()
		{
			var bytes = RandomNumberGenerator.GetBytes(105);
			return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
		}

		static Dictionary<string, string> Read()
		{
			var tokens = new Dictionary<string, string>();
			if (!File.Exists(TokensFile))
				return tokens;
			foreach (var line in File.ReadAllLines(TokensFile)) {
				var tab = line.LastIndexOf('\t');
				if (tab > 0)
					tokens[line.Substring(0, tab)] = line.Substring(tab + 1);
			}
			return tokens;
		}

		static void Write(Dictionary<string, string> tokens)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(TokensFile));
			var lines = new List<string>();
			foreach (var pair in tokens)
				lines.Add(pair.Key + "\t" + pair.Value);
			var temp = TokensFile + ".tmp";
			File.WriteAllLines(temp, lines);
			File.Move(temp, TokensFile, true);
		}
	}

	/// <summary>The service told when the tokens must be made again; Play services starts it with an InstanceID intent.</summary>
	public abstract partial class InstanceIDListenerService : Android.App.Service
	{
		public const string ActionInstanceID = "com.google.android.gms.iid.InstanceID";

		protected InstanceIDListenerService()
		{
		}

		public virtual void OnTokenRefresh()
		{
		}

		public override void OnStart(Intent intent, int startId)
		{
			if (intent != null && intent.Action == ActionInstanceID)
				OnTokenRefresh();
		}
	}
}
