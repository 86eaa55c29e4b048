/*
 * Turns an account object into a notification subject, and into a body shaped by
 * NotificationsSettings.
 */
using ALS = ALService;
using DAL = ALService.Entities.ALInfos;

namespace ALService.RemoteControl.Notifications
{
    interface INotificationFormatter
    {
        string GetNotificationSubject(DAL.ALObj alobj);
        string GetNotificationBody(DAL.ALObj alobj, NotificationsSettings settings);
    }
}
