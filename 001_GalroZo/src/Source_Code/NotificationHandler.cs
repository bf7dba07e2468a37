/*
 * COM-visible callbacks for the host. NotificationHandler runs a stored action whenever it
 * receives a notification whose type string equals the one given at construction. AsyncCallback
 * accepts results and does nothing with them.
 */
using System;
using System.Runtime.InteropServices;
using DXP;
using SelsaRix.Importer;

namespace GalroZo.Source_Code
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("472C5D00-D033-4559-B3E8-B9E5757F483B")]
    [ComVisible(true)]
    public class NotificationHandler : INotificationHandler
    {
        private readonly string notificationType;
        private readonly Action callback;

        public NotificationHandler(string notificationType, Action callback)
        {
            this.notificationType = notificationType;
            this.callback = callback;
        }

        public void HandleNotification(object argNotification)
        {
            // Arguments that are not notifications are ignored, and the type match is ordinal and
            // case-sensitive.
            if (!(argNotification is INotification notification))
            {
                return;
            }

            if (string.Equals(notification.GetNotificationType(), notificationType))
            {
                callback();
            }
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("47991B00-A996-4F1E-BACC-1B69DAA4B5BF")]
    [ComVisible(true)]
    public class AsyncCallback : IEDM_AsyncCallback
    {
        public void HandleResult(object argResult)
        {
        }
    }
}
