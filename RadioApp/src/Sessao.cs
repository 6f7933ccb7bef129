/*
 * Holds the signed-in listener's session as static properties, most of them backed by the
 * key-value settings store so they survive restarts. Each persisted property reads the store on
 * demand and caches the value in a private field. Setters remove the key, write the new value and
 * then update the cache. The settings and device-info services are resolved from the Mvx container
 * on first use, so the registrations made in AppInitializer.Initialize must already exist. AppId,
 * Secret, the version numbers and the coordinates are kept only in memory.
 */
using System;
using Acr.Settings;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Radio.App.Model;
using Radio.App.Plugins.Device;
using Newtonsoft.Json.Linq;
using System.Linq;


namespace Radio.App
{
    internal static class Sessao
    {
        private static ISettings localSettings;
        private static IDeviceInfoService localDeviceInfo;

        /// <summary>
        /// Resolves both services together, keyed on localSettings alone, so after the first call
        /// both fields are set and later calls do nothing.
        /// </summary>
        private static void Init()
        {
            if (localSettings == null)
            {
                localSettings = Mvx.Resolve<ISettings>();
                localDeviceInfo = Mvx.Resolve<IDeviceInfoService>();
            }
        }

        private static Radio.App.Model.Radio _radio;

        private static Radio.App.Model.Ouvinte _ouvinte;

        /// <summary>
        /// Returns null when nothing was ever stored; callers such as EditarCadastroViewModel.Start
        /// read its members directly and need a listener to be present.
        /// </summary>
        public static Radio.App.Model.Ouvinte Ouvinte
        {
            get
            { 
                Init();

                // A cached object wins over the store, so the stored JSON is deserialized once;
                // with no stored key the getter returns null and checks the store again on the
                // next read.
                if (_ouvinte != null)
                {
                    return _ouvinte;  
                }

                if (localSettings.Contains("CURRENT-OUVINTE"))
                {
                    _ouvinte = localSettings.Get<string>("CURRENT-OUVINTE").ToObject <Radio.App.Model.Ouvinte>();
                    return _ouvinte;
                }

                return null; 
            }
            set
            {
                Init();

                // The value is kept as JSON text and read back through ToObject, so only members
                // that Json.NET serializes survive a restart.
                localSettings.Remove("CURRENT-OUVINTE");
                localSettings.Set("CURRENT-OUVINTE", value.ToJson());

                _ouvinte = value;
            }
        }

        public static Radio.App.Model.Radio Radio
        {
            get
            { 
                Init();

                if (_radio != null)
                {
                    return _radio;  
                }

                if (localSettings.Contains("CURRENT-RADIO"))
                {
                    _radio = localSettings.Get<string>("CURRENT-RADIO").ToObject <Radio.App.Model.Radio>();
                    return _radio;
                }

                return null; 
            }
            set
            {
                Init();

                localSettings.Remove("CURRENT-RADIO");
                localSettings.Set("CURRENT-RADIO", value.ToJson());

                _radio = value;
            }
        }

        private static String _tokenFacebook;

        public static String TokenFacebook
        {
            get
            {  
                // The test is on emptiness, not null, so an empty or absent token is looked up in
                // the store again on every read.
                if (String.IsNullOrEmpty(_tokenFacebook))
                {
                    Init();
                    _tokenFacebook = localSettings.Contains("SESSION-TOKEN-FACEBOOK") ? localSettings.Get<string>("SESSION-TOKEN-FACEBOOK") : String.Empty;
                }

                return _tokenFacebook;
            }
            set
            {
                Init();

                localSettings.Remove("SESSION-TOKEN-FACEBOOK");
                localSettings.Set("SESSION-TOKEN-FACEBOOK", value);

                _tokenFacebook = value;
            }
        }

        private static String _token;

        public static String Token
        {
            get
            {  
                if (String.IsNullOrEmpty(_token))
                {
                    Init();
                    _token = localSettings.Contains("SESSION-TOKEN") ? localSettings.Get<string>("SESSION-TOKEN") : String.Empty;
                }

                return _token;
            }
            set
            {
                Init();

                localSettings.Remove("SESSION-TOKEN");
                localSettings.Set("SESSION-TOKEN", value);

                _token = value;
            }
        }

        /// <summary>
        /// Set by the AppInitializer constructor and never persisted.
        /// </summary>
        public static String Secret { get; set; }

        private static String _usuario;

        public static String Usuario
        {
            get
            {  
                if (String.IsNullOrEmpty(_usuario))
                {
                    Init();
                    _usuario = localSettings.Contains("OUVINTE-EMAIL") ? localSettings.Get<string>("OUVINTE-EMAIL") : String.Empty;
                }

                return _usuario;
            }
            set
            {
                Init();

                localSettings.Remove("OUVINTE-EMAIL");
                localSettings.Set("OUVINTE-EMAIL", value);

                _usuario = value;
            }
        }

        private static String _senha;

        public static String Senha
        {
            get
            {  
                if (String.IsNullOrEmpty(_senha))
                {
                    Init();
                    // This is the value EditarCadastroViewModel compares against the
                    // current-password field before it saves.
                    _senha = localSettings.Contains("OUVINTE-PASS") ? localSettings.Get<string>("OUVINTE-PASS") : String.Empty;
                }

                return _senha;
            }
            set
            {
                Init();

                localSettings.Remove("OUVINTE-PASS");
                localSettings.Set("OUVINTE-PASS", value);

                _senha = value;
            }
        }

        private static String _usuarioFace;

        public static String UsuarioFace
        {
            get
            {  
                if (String.IsNullOrEmpty(_usuarioFace))
                {
                    Init();
                    _usuarioFace = localSettings.Contains("OUVINTE-FACE-ID") ? localSettings.Get<string>("OUVINTE-FACE-ID") : String.Empty;
                }

                return _usuarioFace;
            }
            set
            {
                Init();

                localSettings.Remove("OUVINTE-FACE-ID");
                localSettings.Set("OUVINTE-FACE-ID", value);

                _usuarioFace = value;
            }
        }

        /// <summary>
        /// In memory only; both reset to 0 on each start.
        /// </summary>
        public static double Latitude{ get; set; }

        public static double Longitude{ get; set; }



        /// <summary>
        /// Nullable so that a cached false differs from "not yet loaded"; unlike the string
        /// properties, a missing key is cached as false and the store is not read again.
        /// </summary>
        private static Boolean? _estaAutenticado;

        public static Boolean EstaAutenticado
        {
            get { 
                if (_estaAutenticado == null)
                {
                    Init();
 
                    _estaAutenticado = localSettings.Contains("OUVINTE-ESTA-AUTENTICADO") ? localSettings.Get<Boolean>("OUVINTE-ESTA-AUTENTICADO") : false;
                }
                return _estaAutenticado.Value; 
            }
            set { 
                Init();

                localSettings.Remove("OUVINTE-ESTA-AUTENTICADO");
                localSettings.Set("OUVINTE-ESTA-AUTENTICADO", value);

                _estaAutenticado = value;
            }
        }


        /// <summary>
        /// Like Secret, these come from the AppInitializer constructor and are not stored.
        /// </summary>
        public static String AppId{ get; set; }

        public static ushort AppMajor{ get; set; }

        public static ushort AppMinor{ get; set; }

        public static ushort AppBuild{ get; set; }

        public static ushort AppRevision{ get; set; }

        /// <summary>
        /// Resolving on read lets this work without any earlier call to another Sessao member.
        /// </summary>
        public static IDeviceInfoService DeviceInfo
        {
            get { 
                Init(); 
                return localDeviceInfo;
            }
        }
    }
}
