using System;
using System.Windows.Forms;

namespace NASUtility
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                frmSettings nasForm = new frmSettings();

                if (args.Length > 0)
                {
                    //Pass the Setup args to recognize that the GUI came into existence with SetUp Mode only.
                    nasForm.IsSetup = Convert.ToBoolean(args[0]);
                }
                
                Application.Run(nasForm);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
