/*
 * Sets up logging for any exception the program does not catch. Exceptions on the WPF dispatcher
 * thread are marked handled, so the application keeps running. Exceptions from other threads are
 * only logged. Both handlers build their message in a StringBuilder and pass it to LocalLog's
 * Info.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
namespace OCRClientV3
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base startup runs before the handlers are attached, so exceptions thrown inside
            // it do not reach them.
            base.OnStartup(e);
            //处理UI线程异常  
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            //处理非UI线程异常  
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        //非UI线程未捕获异常处理事件(例如自己创建的一个子线程)  
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            StringBuilder sbEx = new StringBuilder();
            // IsTerminating means the runtime ends the process once this handler returns. Logging
            // cannot prevent that, so the message warns about it first.
            if (e.IsTerminating)
            {
                sbEx.Append("程序发生致命错误，将终止，请联系运营商！\n");
            }
            sbEx.Append("捕获未处理异常：");
            if (e.ExceptionObject is Exception)
                sbEx.Append(((Exception)e.ExceptionObject).ToString());
            else
                sbEx.Append(e.ExceptionObject.ToString());

            LocalLog.GetInstance().Info(sbEx.ToString());
        }

        //UI线程未捕获异常处理事件（UI主线程）  
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            //异常处理后，不让程序关闭或者终止
            e.Handled = true;
            // Handled is set before the message is built, so the dispatcher loop carries on even
            // if logging then fails.
            StringBuilder sbEx = new StringBuilder();
            sbEx.Append("捕获未处理Dispatcher异常：");
            sbEx.Append(e.Exception.ToString());
            LocalLog.GetInstance().Info(sbEx.ToString());
        }
    }

}
