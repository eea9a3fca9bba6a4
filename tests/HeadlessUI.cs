using System;
using System.IO;
using Cal.CalIO;
using CalMAN.Stubs;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CalAppPlatform;
using CalMAN_Workflow;

namespace CalMAN.Tests
{
    // The shell's UI services answered headless, set up by each test class that reaches them: a system image is one byte standing
    // for itself, images pass through unconverted, no dialogs (anything else answers its return type's default), work runs on the
    // calling thread. Disposed, it puts back the services there were before and leaves no UI thread captured. A class that
    // starts the shell (Program.CreateShell, which puts itself in) makes one first, for the putting back.
    internal sealed class HeadlessUI : RealProxy, IDisposable
    {
        private readonly IUI_Provider before = UI_Provider.Provider;

        public HeadlessUI() : base(typeof(IUI_Provider))
        {
            UI_Provider.Provider = (IUI_Provider)GetTransparentProxy();
            CalUISync.Instance.Capture(null);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            object result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            switch (call.MethodName)
            {
                case nameof(IUI_Provider.GetDefaultImage):
                    args[1] = new[] { (byte)(int)args[0] };
                    args[2] = args[0].ToString();
                    result = true;
                    break;
                case nameof(IUI_Provider.ConvertToUI_Image):
                case nameof(IUI_Provider.ConvertUI_ImageToBytes):
                    result = args[0];
                    break;
            }
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        public void Dispose()
        {
            UI_Provider.Provider = before;
            CalUISync.Instance.Capture(null);
        }
    }
    // As at the program's start: the simulated source and display are found before the app context (on a data folder of
    // the test's own) follows the context manager.
    internal static class TestApp
    {
        internal static CalAppContext Start(string folder, ContextManager manager)
        {
            Directory.CreateDirectory(folder);
            manager.FindSource(0, ConnectionMethod.HDMI, "");
            manager.FindDisplay(0, ConnectionMethod.USB, "");
            return new CalAppContext(new Bootstrapper(new ConfigurationManager(folder, AppDomain.CurrentDomain.BaseDirectory)), manager, new LicenseServerStandIn());
        }
    }
}
