/*
 * Starts the WPF application from a custom STA entry point, storing the first command-line
 * argument in arg1 before building and running App.
 */
using System;
using System.Windows;

namespace QuavaVia
{
    public partial class App : Application
    {
        public class StartApp
        {
            public static string arg1 { get; private set; }
            [STAThread]
            public static void Main(string[] args)
            {
                try
                {
                    if (args != null)
                        arg1 = args[0];
                }
                catch
                {
                    // With no arguments, args[0] throws, and arg1 falls back to en-US.
                    arg1 = "en-US";
                }
                InitApp();
            }

            public static void InitApp()
            {
                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
        }
    }
}
