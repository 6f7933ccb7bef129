// Stand-in for Xamarin.Android's Java bridge (Mono.Android is not served by any registry here):
// every Android object derives from Java.Lang.Object, whose Class names the .NET type.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class
        {
            get { return Class.FromType(GetType()); }
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class Class
    {
        private Class(Type tipo)
        {
            Tipo = tipo;
        }

        public Type Tipo { get; private set; }

        public string Name
        {
            get { return Tipo.FullName; }
        }

        public static Class FromType(Type type)
        {
            return new Class(type);
        }
    }
}
