/*
 * Handles Facebook login and posting on Android. IniciarAutenticacao opens FBWebViewAuthActivity
 * with the app id and permission list. The token and profile live in internal static properties,
 * and ObterToken and ObterPerfilAsync return whatever those hold, ignoring their arguments.
 * CompartilharAsync posts text to the user's feed with that token, turns known authorization
 * errors into BusinessException messages for the user, and turns other failures into false.
 */
using System;
using Android.Content;
using Java.Lang;
using MvvmCross.Platform;
using Radio.App.Exception;
using Radio.App.Plugins.Analytics;
using Facebook;
using Android.App;
using Radio.App.Plugins.Social;
using System.Threading.Tasks;
using Android.Net;
using System.Linq;

namespace Radio.App.Droid.Plugins.Social
{
    public class FacebookService : IFacebookService
    {
        const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
        const string FacebookPermissions = "email,public_profile,user_birthday,publish_actions";

        internal static string AuthToken { get; set; }
        internal static Perfil Perfil { get; set; }

        public void IniciarAutenticacao()
        {
            Intent it = new Intent(Application.Context, typeof(FBWebViewAuthActivity));
            it.PutExtra("AppId", FacebookAppId);
            it.PutExtra("ExtendedPermissions", FacebookPermissions);
            // Starting an activity from the application context rather than from an activity
            // requires the NewTask flag.
            it.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(it);
        }

        public void IniciarAutenticacao(object uiVC)
        {
        }

        public string ObterToken(StatusAutenticacao status, System.Uri uriResposta)
        {
            return AuthToken;
        }

        public async Task<Perfil> ObterPerfilAsync(string token)
        {
            return Perfil;
        }

        public async Task<bool> CompartilharAsync(string texto)
        {
            // With no token, the user is asked to log in again before any request is made.
            if (string.IsNullOrEmpty(FacebookService.AuthToken))
            {
                throw new BusinessException("O Facebbok está exigindo que valide seu login novamente.");
            }
            else
            {
                var fb = new FacebookClient(FacebookService.AuthToken);

                try
                {
                    await fb.PostTaskAsync("me/feed", new
                    {
                        message = texto
                    });

                    return true;
                }
                catch (System.Exception ex)
                {
                    // Every failure is reported to analytics before it is classified.
                    Mvx.Resolve<IAnalyticsService>().SendException("[FACEBOOK-COMPARTILHAR]", ex);

                    // The failure is sorted by text in the exception message: the two
                    // authorization phrases become user-facing BusinessExceptions, and any other
                    // message makes the method return false.
                    if (ex.Message.Contains("The user hasn't authorized"))
                    {
                        throw new BusinessException("Ops, você talvez tenha bloqueado nosso aplicativo no Facebbok por engano. Tente fazer o login novamente e, caso não de certo, vá até as 'Configurações de Aplicativos' do seu perfil, remova a 'SONORA FM' e tente novamente.", "Ok");
                    }
                    else if (ex.Message.Contains("The user has not authorized application"))
                    {
                        throw new BusinessException("O Facebbok está exigindo que valide seu login novamente.");
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
    }
}
