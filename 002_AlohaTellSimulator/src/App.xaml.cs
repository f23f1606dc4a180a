/*
 * Configures log4net from TellSimulatorLog.config in the application's base directory before
 * normal WPF startup, so logging is ready when the main window is created.
 */
using System;
using System.IO;
using System.Windows;

using log4net.Config;

namespace AlohaTellSimulator
{
   /// <summary>
   /// App.xaml の相互作用ロジック
   /// </summary>
   public partial class App : Application
   {
      protected override void OnStartup(StartupEventArgs e)
      {
         // log4netの初期化(TellSimulatorLog.config指定)
         XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "TellSimulatorLog.config"));
         base.OnStartup(e);
      }
   }
}
