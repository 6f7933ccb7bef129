// Replacement for MvvmCross's IoC and trace (MvvmCross is not served by any registry here): the
// singletons the app registers and resolves, and its error trace.
using System;
using System.Collections.Generic;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly object _trava = new object();
        private static readonly Dictionary<Type, Func<object>> _fabricas = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<Type, object> _instancias = new Dictionary<Type, object>();

        public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            lock (_trava)
            {
                _fabricas.Remove(typeof(TInterface));
                _instancias[typeof(TInterface)] = instance;
            }
        }

        /// <summary>
        /// The singleton is built on its first Resolve.
        /// </summary>
        public static void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            lock (_trava)
            {
                _instancias.Remove(typeof(TInterface));
                _fabricas[typeof(TInterface)] = constructor;
            }
        }

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            Func<object> fabrica;
            lock (_trava)
            {
                if (_instancias.TryGetValue(typeof(T), out var instancia))
                {
                    resolved = (T)instancia;
                    return true;
                }
                if (!_fabricas.TryGetValue(typeof(T), out fabrica))
                {
                    resolved = null;
                    return false;
                }
                _fabricas.Remove(typeof(T));
            }

            var criada = fabrica();
            lock (_trava)
                _instancias[typeof(T)] = criada;
            resolved = (T)criada;
            return true;
        }

        public static T Resolve<T>() where T : class
        {
            if (TryResolve<T>(out var resolved))
                return resolved;
            throw new InvalidOperationException("Failed to resolve type " + typeof(T).FullName);
        }

        public static void Error(string message, params object[] args)
        {
            Console.Error.WriteLine("mvx:Error: " + string.Format(message, args));
        }
    }
}

namespace MvvmCross.Platform.Core
{
    /// <summary>
    /// Runs an action on the UI thread: at once when called from it, else posted to it.
    /// </summary>
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}
