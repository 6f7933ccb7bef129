// Replacement for Acr.Settings (not served by any registry here): the app's key-value settings,
// kept as JSON in a file of the device's data folder (LocalApplicationData, which the device
// points at its own folder), so they survive from one start of the app to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Acr.Settings
{
    public interface ISettings
    {
        bool Contains(string key);

        T Get<T>(string key, T defaultValue = default(T));

        void Set<T>(string key, T value);

        void Remove(string key);
    }

    public static class Settings
    {
        private static ISettings _local;

        public static ISettings Local
        {
            get { return _local ?? (_local = new ArquivoSettings()); }
        }
    }

    internal sealed class ArquivoSettings : ISettings
    {
        private readonly object _trava = new object();
        private readonly string _arquivo;
        private readonly Dictionary<string, string> _valores;

        public ArquivoSettings()
        {
            var pasta = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            _arquivo = Path.Combine(pasta, "settings.json");
            _valores = File.Exists(_arquivo)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_arquivo))
                : new Dictionary<string, string>();
        }

        public bool Contains(string key)
        {
            lock (_trava)
                return _valores.ContainsKey(key);
        }

        public T Get<T>(string key, T defaultValue = default(T))
        {
            lock (_trava)
                return _valores.TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) : defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            lock (_trava)
            {
                _valores[key] = JsonSerializer.Serialize(value);
                Gravar();
            }
        }

        public void Remove(string key)
        {
            lock (_trava)
            {
                if (_valores.Remove(key))
                    Gravar();
            }
        }

        private void Gravar()
        {
            File.WriteAllText(_arquivo, JsonSerializer.Serialize(_valores));
        }
    }
}
