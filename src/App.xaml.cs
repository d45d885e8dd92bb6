using System;
using System.Windows;

namespace Fingerprint
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            //防止重複執行
            bool noDoublePlay;
            // noDoublePlay is true only when this call created the named mutex, and only then does
            // the app run.
            var applicationMutex = new System.Threading.Mutex(false, "FingerprintUniqueName", out noDoublePlay);
            applicationMutex.WaitOne();
            if (noDoublePlay)
            {
                Fingerprint.App app = new Fingerprint.App();
                app.InitializeComponent();
                app.Run();
            }
            applicationMutex.ReleaseMutex();
        }
    }
}
