// Stand-in for Akavache (4.x API): the blob cache interface, its schedulers, the object
// (JSON) extension methods and the encryption provider interface.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
	public interface IBlobCache : IDisposable
	{
		IScheduler Scheduler { get; }

		/// <summary>Stores data under key; the write starts at once, whether or not anyone subscribes.</summary>
		IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

		/// <summary>The data under key; errors with KeyNotFoundException when there is none (or it expired).</summary>
		IObservable<byte[]> Get(string key);

		/// <summary>When the entry under key was written, or null when there is none.</summary>
		IObservable<DateTimeOffset?> GetCreatedAt(string key);

		IObservable<IEnumerable<string>> GetAllKeys();

		IObservable<Unit> Invalidate(string key);

		IObservable<Unit> InvalidateAll();

		IObservable<Unit> Flush();
	}

	public interface IEncryptionProvider
	{
		IObservable<byte[]> EncryptBlock(byte[] block);

		IObservable<byte[]> DecryptBlock(byte[] block);
	}

	public static class BlobCache
	{
		public static IScheduler TaskpoolScheduler
		{
			get { return System.Reactive.Concurrency.TaskPoolScheduler.Default; }
		}
	}

	/// <summary>Objects are kept as their JSON text (UTF-8).</summary>
	public static class JsonSerializationMixin
	{
		static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.None,
		};

		public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
		{
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Settings));
			return blobCache.Insert(key, bytes, absoluteExpiration);
		}

		public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
		{
			return blobCache.Get(key).Select(bytes => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Settings));
		}
	}
}
