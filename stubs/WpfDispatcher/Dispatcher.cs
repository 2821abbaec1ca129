// Stand-in for the WPF application dispatcher, which does not run on Linux, for the tests only:
// the parsers hand their results to Application.Current.Dispatcher. With no UI thread here, the
// dispatcher runs each delegate at once on the caller's thread, as an idle dispatcher would.
using System;

namespace System.Windows.Threading
{
    public enum DispatcherPriority { Send = 10 }

    public class Dispatcher
    {
        public void BeginInvoke(DispatcherPriority priority, Delegate method)
        {
            method.DynamicInvoke();
        }

        public void Invoke(DispatcherPriority priority, Delegate method)
        {
            method.DynamicInvoke();
        }
    }
}

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }
}
