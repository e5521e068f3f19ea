/*
 * Entry point of the WPF application: Main builds the app, ties the bootstrap singleton to the
 * app's lifetime and runs the message loop. Startup calls RenbeviaBootStrap Init and Exit calls
 * its ShutDown, so the services start before the window loop and stop when the application exits.
 */
using System;
using System.Windows;
using AlleRel.Bussiness;
using AlleRel.Common.Log;
using AlleRel.FileInterface;
using AlleRel.MessageClient;

namespace AlleRel
{
    /// <summary>
    /// Interaction logic for AlleRelApp.xaml
    /// </summary>
    public partial class AlleRelApp : System.Windows.Application
    {
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        private static void Main(string[] args)
        {
            try
            {
                AlleRelApp app = new AlleRelApp();
                app.InitializeComponent();
              
                // The handlers are attached before Run, because Run is what raises Startup.
                app.Startup += (s, e) =>
                {
                    RenbeviaBootStrap.Instance.Init();
                };
                app.Exit+= (s, e) =>
                {
                    RenbeviaBootStrap.Instance.ShutDown();
                    
                };
                app.Run();
            }
            catch (Exception e)
            {
                // An exception that escapes construction or Run is shown as text in a message box,
                // and then Main returns.
                MessageBox.Show(e.ToString());
            }
        }
    }
}
