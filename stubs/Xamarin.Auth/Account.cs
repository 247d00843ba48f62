// Stand-in for Xamarin.Auth's Account and AccountStore: a signed-in user with the token's
// properties, kept per service as JSON files in the app's files folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account()
			: this(string.Empty)
		{
		}

		public Account(string username)
			: this(username, null)
		{
		}

		public Account(string username, IDictionary<string, string> properties)
		{
			Username = username;
			Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
		}

		public string Username { get; set; }

		public Dictionary<string, string> Properties { get; private set; }
	}

	public abstract class AccountStore
	{
		/// <summary>
		/// Create here keeps each account as a JSON file under .xamarin.auth in the app's files
		/// folder, with one folder per service, while Xamarin.Auth's Android store keeps accounts
		/// in a password-protected keystore file.
		/// </summary>
		public static AccountStore Create(Context context)
		{
			return new FileAccountStore(Path.Combine(context.FilesDir.AbsolutePath, ".xamarin.auth"));
		}

		public abstract IEnumerable<Account> FindAccountsForService(string serviceId);

		public abstract void Save(Account account, string serviceId);

		public abstract void Delete(Account account, string serviceId);
	}

	/// <summary>One file per account: {folder}/{service}/{username}.json.</summary>
	class FileAccountStore : AccountStore
	{
		static readonly object _Lock = new object();
		readonly string _Folder;

		public FileAccountStore(string folder)
		{
			_Folder = folder;
		}

		class StoredAccount
		{
			public string username;
			public Dictionary<string, string> properties;
		}

		string ServiceFolder(string serviceId)
		{
			return Path.Combine(_Folder, Uri.EscapeDataString(serviceId));
		}

		string AccountPath(Account account, string serviceId)
		{
			return Path.Combine(ServiceFolder(serviceId), Uri.EscapeDataString(account.Username ?? string.Empty) + ".json");
		}

		public override IEnumerable<Account> FindAccountsForService(string serviceId)
		{
			lock (_Lock) {
				var folder = ServiceFolder(serviceId);
				if (!Directory.Exists(folder))
					return new List<Account>();
				return Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
					.Select(f => JsonConvert.DeserializeObject<StoredAccount>(File.ReadAllText(f)))
					.Select(s => new Account(s.username, s.properties))
					.ToList();
			}
		}

		public override void Save(Account account, string serviceId)
		{
			lock (_Lock) {
				Directory.CreateDirectory(ServiceFolder(serviceId));
				File.WriteAllText(AccountPath(account, serviceId), JsonConvert.SerializeObject(new StoredAccount {
					username = account.Username,
					properties = account.Properties,
				}));
			}
		}

		public override void Delete(Account account, string serviceId)
		{
			lock (_Lock) {
				var path = AccountPath(account, serviceId);
				if (File.Exists(path))
					File.Delete(path);
			}
		}
	}
}
