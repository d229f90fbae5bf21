using System;
using System.Windows;

namespace SSSEDemo
{
    public class App : Application
    {

        #region 【格式转换】
        public static Boolean HexStringToBin(string Data, Byte[] DataHex)
        {
            Int32 i = 0;
            while (Data.Length > 0)
            {
                try
                {
                    DataHex[i] = Convert.ToByte(Data.Substring(0, 2), 16);
                }
                catch
                {
                    return false;
                }
                DataHex[i] = Convert.ToByte(Data.Substring(0, 2), 16); Data = Data.Substring(2, Data.Length - 2); i++;
            }
            return true;
        }

        public static String BinToHexString(Byte[] DataHex, Int32 len)
        {
            String HexString = "";
            for (Int32 i = 0; i < len; i++)
            {
                HexString += DataHex[i].ToString("X2");
            }
            return HexString;
        }
        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("SSCardDriver.xaml", System.UriKind.Relative);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            SSSEDemo.App app = new SSSEDemo.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
