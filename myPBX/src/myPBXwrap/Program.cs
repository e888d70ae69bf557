using System;
using System.Windows.Forms;

namespace myPBXwrap
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var app = new myPBXWrapperApplication();
            app.Start();
            Application.Run();
        }
    }
}
