// The stand-in device's start: does the Android launcher's part and no more. It launches
// MainActivity (OnCreate with the launch intent, then OnStart, on the main looper) and prints the
// device log as it comes: the page shown, toasts, alerts and errors. It stops on Enter, at the
// end of input, or when the app ends itself.
using System;
using System.Threading;
using Android.App;
using Android.Util;
using Mirelor.Mobile.Android2;

var ended = new ManualResetEventSlim();
Log.Logged += entry => Console.WriteLine(entry);
Launcher.AppEnded += ended.Set;
Launcher.Launch(typeof(MainActivity));
new Thread(() => { Console.ReadLine(); ended.Set(); }) { IsBackground = true }.Start();
ended.Wait();
