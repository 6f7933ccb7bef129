/*
 * Keeps objects in the settings store resolved from the MvvmCross container, serialized to strings
 * under keys built from the type's simple name. Single objects use the prefix "syvario-" and lists
 * "syvario-list-", so one type can hold a single entry and a list entry at once, while types
 * sharing a simple name share a key. Reads give default or null when the key is absent, and writes
 * remove any old entry before setting the new one.
 */
using Acr.Settings;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Radio.App.Services
{
	public class LocalStorageService
	{
		readonly ISettings _localSettings = null;

		public LocalStorageService ()
		{
			// ISettings must be registered with Mvx before any derived service is constructed.
			_localSettings = Mvx.Resolve<ISettings> ();
		}

		protected T Table<T>() where T : new()
		{
			var name = "syvario-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				return _localSettings.Get<string>(name).ToObject<T>();
			}

			return default(T);
		}

		protected List<T> List<T>() where T : new()
		{
			var name = "syvario-list-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				return _localSettings.Get<string>(name).ToObject<List<T>>();
			}

			return null;
		}

		protected void Update<T>(T obj)
		{
			var name = "syvario-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				_localSettings.Remove(name);
			}

			var json = obj.ToJson();
			_localSettings.Set(name, json);
		}

		protected void UpdateAll<T>(IEnumerable<T> list)
		{
			var name = "syvario-list-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				_localSettings.Remove(name);
			}

			var json = list.ToJson();
			_localSettings.Set(name, json);
		}

		public void Clear<T>()
		{
			var name = "syvario-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				_localSettings.Remove(name);
			}
		}

		public void ClearList<T>()
		{
			var name = "syvario-list-" + typeof(T).Name;
			if (_localSettings.Contains(name))
			{
				_localSettings.Remove(name);
			}
		}

	}
}
