/*
 * Holds two app-wide enums: a data-contract login state numbered from 1 through the sign-in and
 * sync stages, and the menu entries numbered implicitly from 0.
 */
using System.Runtime.Serialization;

namespace Radio.App.Model
{
    [DataContract]
    public enum LoginStatus
    {
        [EnumMember]
        NaoLogado = 1,
        [EnumMember]
        Logando = 2,
        [EnumMember]
        Logado = 3,
        [EnumMember]
        Sincronizando = 4
    }

    public enum MenuItem
    {
        Inicial,
        Avaliar_Aplicativo,
        Fale_Conosco,
        Meu_Perfil,
        Musicas_Favortias,
        Pedidos_Musica,
        Sobre,
        Facebook
    }  
}
