// Stand-in for the configurator host program that loads the DHC2 module: it does the host's
// part and no more. Windows only.

using System;
using System.Windows;
using DHC2;

namespace DHC2Host
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var application = new Application();
            var module = new Module_DHC2();
            module.ActivateModule();
            application.Run(new Window { Title = module.GetName(), Icon = module.GetImage(), Content = module });
        }
    }
}
