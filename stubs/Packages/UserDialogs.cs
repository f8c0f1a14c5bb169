// Stand-in for Acr.UserDialogs (not served by NuGet here): a toast goes to the device log.
using System;

namespace Acr.UserDialogs
{
    public enum ToastPosition { Top, Bottom }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; set; }
        public ToastPosition Position { get; set; }
        public TimeSpan Duration { get; set; }
        public ToastConfig SetMessageTextColor(System.Drawing.Color color) => this;
        public ToastConfig SetBackgroundColor(System.Drawing.Color color) => this;
    }

    public interface IUserDialogs
    {
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>
        /// Position, Duration and the colours are ignored, and disposing the returned handle
        /// dismisses nothing.
        /// </summary>
        public IDisposable Toast(ToastConfig config)
        {
            Android.Util.Log.Info("Toast", config.Message);
            return new Closer();
        }

        class Closer : IDisposable { public void Dispose() { } }
    }
}
