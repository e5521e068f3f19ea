/*
 * Entry point of the program: it builds the WPF application, hooks its Startup event to
 * RenbeviaBootStrap.Instance.Init and its Exit event to RenbeviaBootStrap.Instance.ShutDown, then
 * runs the message loop.
 */
using System;
using System.Windows;
using AlleRel.Common.Log;

namespace AlleRel
{
    /// <summary>
    /// AlleRel
    /// </summary>
    public partial class AlleRelApp : Application
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {  
                AlleRelApp app = new AlleRelApp(); 
                app.InitializeComponent();
                

                // Both handlers are attached before Run, because Run is what raises Startup and,
                // later, Exit.
                app.Startup += delegate(object s, StartupEventArgs e)
                {
                    RenbeviaBootStrap.Instance.Init();                   
                };

                app.Exit += delegate(object s, ExitEventArgs e)
                {
                    RenbeviaBootStrap.Instance.ShutDown();
                };

                app.Run();
            }
            catch (Exception ex)
            {
                // Any exception that reaches here, for example from InitializeComponent or Run, is
                // only shown as text, and then Main returns.
                MessageBox.Show(ex.ToString());
            }            
        } 
    }
}
