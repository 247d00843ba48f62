// Stand-in for Akavache.Sqlite3's SQLitePersistentBlobCache and SQLiteEncryptedBlobCache: the
// cache kept in one SQLite file (through sqlite-net), the encrypted one passing each value
// through its encryption provider on the way in and out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using SQLite;

namespace Akavache.Sqlite3
{
	/// <summary>
	/// This row has only key, value and times; Akavache's CacheElement also keeps a TypeName
	/// column, which its object methods use to find entries by type.
	/// </summary>
	[Table("CacheElement")]
	class CacheElement
	{
		[PrimaryKey]
		public string Key { get; set; }

		public byte[] Value { get; set; }

		public long CreatedAt { get; set; }

		public long? Expiration { get; set; }
	}

	public class SQLitePersistentBlobCache : IBlobCache
	{
		readonly SQLiteConnection _Connection;
		readonly object _Lock = new object();
		bool _Disposed;

		public SQLitePersistentBlobCache(string databaseFile, IScheduler scheduler = null)
		{
			Scheduler = scheduler ?? BlobCache.TaskpoolScheduler;
			_Connection = new SQLiteConnection(databaseFile, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
			_Connection.CreateTable<CacheElement>();
		}

		public IScheduler Scheduler { get; private set; }

		protected virtual byte[] BeforeWriteToDiskFilter(byte[] data)
		{
			return data;
		}

		protected virtual byte[] AfterReadFromDiskFilter(byte[] data)
		{
			return data;
		}

		/// <summary>Runs the work on the scheduler at once; the result is replayed to later subscribers.</summary>
		IObservable<T> Run<T>(Func<T> work)
		{
			return Observable.Start(() => {
				lock (_Lock) {
					if (_Disposed)
						throw new ObjectDisposedException("SQLitePersistentBlobCache");
					return work();
				}
			}, Scheduler);
		}

		CacheElement Find(string key)
		{
			var element = _Connection.Find<CacheElement>(key);
			if (element != null && element.Expiration.HasValue && element.Expiration.Value <= DateTimeOffset.UtcNow.UtcTicks) {
				_Connection.Delete<CacheElement>(key);
				return null;
			}
			return element;
		}

		public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return Run(() => {
				_Connection.InsertOrReplace(new CacheElement {
					Key = key,
					Value = BeforeWriteToDiskFilter(data),
					CreatedAt = DateTimeOffset.UtcNow.UtcTicks,
					Expiration = absoluteExpiration.HasValue ? absoluteExpiration.Value.UtcTicks : (long?)null,
				});
				return Unit.Default;
			});
		}

		public IObservable<byte[]> Get(string key)
		{
			return Run(() => {
				var element = Find(key);
				if (element == null)
					throw new KeyNotFoundException("The given key '" + key + "' was not present in the cache.");
				return AfterReadFromDiskFilter(element.Value);
			});
		}

		public IObservable<DateTimeOffset?> GetCreatedAt(string key)
		{
			return Run(() => {
				var element = Find(key);
				return element == null ? (DateTimeOffset?)null : new DateTimeOffset(element.CreatedAt, TimeSpan.Zero);
			});
		}

		public IObservable<IEnumerable<string>> GetAllKeys()
		{
			return Run(() => (IEnumerable<string>)_Connection.Table<CacheElement>().ToList()
				.Where(e => !e.Expiration.HasValue || e.Expiration.Value > DateTimeOffset.UtcNow.UtcTicks)
				.Select(e => e.Key).ToList());
		}

		public IObservable<Unit> Invalidate(string key)
		{
			return Run(() => {
				_Connection.Delete<CacheElement>(key);
				return Unit.Default;
			});
		}

		public IObservable<Unit> InvalidateAll()
		{
			return Run(() => {
				_Connection.DeleteAll<CacheElement>();
				return Unit.Default;
			});
		}

		/// <summary>
		/// Here Flush only runs a no-op behind the lock, while Akavache's Flush waits until the
		/// operations already queued have been written.
		/// </summary>
		public IObservable<Unit> Flush()
		{
			return Run(() => Unit.Default);
		}

		public void Dispose()
		{
			lock (_Lock) {
				if (_Disposed)
					return;
				_Disposed = true;
				_Connection.Dispose();
			}
		}
	}

	public class SQLiteEncryptedBlobCache : SQLitePersistentBlobCache
	{
		readonly IEncryptionProvider _EncryptionProvider;

		public SQLiteEncryptedBlobCache(string databaseFile, IEncryptionProvider encryptionProvider = null, IScheduler scheduler = null)
			: base(databaseFile, scheduler)
		{
			_EncryptionProvider = encryptionProvider ?? new DeviceEncryptionProvider();
		}

		protected override byte[] BeforeWriteToDiskFilter(byte[] data)
		{
			return _EncryptionProvider.EncryptBlock(data).Wait();
		}

		protected override byte[] AfterReadFromDiskFilter(byte[] data)
		{
			return _EncryptionProvider.DecryptBlock(data).Wait();
		}

		/// <summary>Without a provider the cache is protected for this device alone.</summary>
		class DeviceEncryptionProvider : IEncryptionProvider
		{
			public IObservable<byte[]> EncryptBlock(byte[] block)
			{
				return Observable.Return(ProtectedData.Protect(block, null));
			}

			public IObservable<byte[]> DecryptBlock(byte[] block)
			{
				return Observable.Return(ProtectedData.Unprotect(block, null));
			}
		}
	}
}
