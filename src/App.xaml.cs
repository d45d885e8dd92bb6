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
            // A second instance quits at once instead of waiting on the first one's mutex.
            var applicationMutex = new System.Threading.Mutex(false, "FingerprintUniqueName", out noDoublePlay);
            if (noDoublePlay)
            {
                applicationMutex.WaitOne();
                Fingerprint.App app = new Fingerprint.App();
                app.InitializeComponent();
                app.Run();
                applicationMutex.ReleaseMutex();
            }
        }
    }
}
