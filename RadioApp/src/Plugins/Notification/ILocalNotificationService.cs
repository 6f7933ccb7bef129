/*
 * Schedules or removes local notifications, each identified by a string key.
 */
using System;

namespace Radio.App.Plugins.Notification
{
    public interface ILocalNotificationService
    {
        void Remover(string chave);

        void Criar(string chave, DateTime dataExecucao, string titulo, string mensagem);
    }
}
