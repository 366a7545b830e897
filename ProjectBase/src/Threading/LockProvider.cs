using System;
using System.Collections.Generic;

namespace ProjectBase.Threading
{
	/// <summary>
	/// Hands out one lock object per key. Every GetOrCreate for a key returns the same object until
	/// all holders have disposed it; then the key is forgotten.
	/// </summary>
	public class LockProvider
	{
		private readonly Dictionary<object, KeyLock> _locks = new Dictionary<object, KeyLock>();

		public KeyLock GetOrCreate(object key)
		{
			if (key == null) throw new ArgumentNullException("key");
			lock (_locks)
			{
				KeyLock keyLock;
				if (!_locks.TryGetValue(key, out keyLock))
				{
					keyLock = new KeyLock(this, key);
					_locks.Add(key, keyLock);
				}
				keyLock.Users++;
				return keyLock;
			}
		}

		private void Release(KeyLock keyLock)
		{
			lock (_locks)
			{
				if (--keyLock.Users == 0)
					_locks.Remove(keyLock.Key);
			}
		}

		public sealed class KeyLock : IDisposable
		{
			private readonly LockProvider _provider;

			internal KeyLock(LockProvider provider, object key)
			{
				_provider = provider;
				Key = key;
			}

			internal object Key { get; private set; }

			internal int Users { get; set; }

			public void Dispose()
			{
				_provider.Release(this);
			}
		}
	}
}
