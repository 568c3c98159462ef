/*
 * Delivers user-facing messages to whatever handlers are subscribed to the static Listen event.
 * Each ShowMessage overload passes its arguments on to the four-argument version, which defaults
 * Level to Info and the payload to null. That version packs the values into an Info with a null
 * sender and raises the event once.
 */
using System;
using InstantClientLogic.LocalizationResources;

namespace InstantClientLogic.Helpers
{
    public class NotificationCenter
    {
        
        public static event Broadcast Listen;

        public class Info
        {
            public enum Type
            {
                /// <summary>
                /// Error, Warning, WARNING, INFO and Result share the values of Err, Wrn, Info and
                /// ResultNotification, so they compare as equal.
                /// </summary>
                Err, Wrn, Info, ResultNotification, Load, Close, Dialog, Success, Error = Err, Warning = Wrn, WARNING = Wrn, INFO = Info, Result = ResultNotification
            }

            public object sender;
            public string Title;
            public string Message;
            public object PayLoad;
            public Type Level;
        }

        public delegate void Broadcast(Info info);

        public static void ShowMessage(string Title, string Message)
        {
            ShowMessage(Title, Message, Info.Type.Info);
        }

        public static void ShowMessage(string Title, string Message, Info.Type Level)
        {
            ShowMessage(Title, Message, Level, null);
        }

        public static void ShowMessage(string Title, string Message, Info.Type Level, object obj)
        {
            Info info = new Info()
            {
                sender = null,
                Title = Title,
                Message = Message,
                Level = Level,
                PayLoad = obj, 
            };
            // With no subscribers the message is dropped without error.
            if (Listen != null)
            {
                Listen(info);
            }
        }
    }
}
