/*
 * Shows a startup window that first records whether a default web proxy is set, picks a network
 * interface (falling back to "本地连接" when neither "Ethernet" nor "Wireless" yields one), and exits
 * if another OCRClientV3 process is running. A one-shot timer then moves the rest of startup onto
 * the dispatcher: it loads settings and checks for updates. If an update is found, a worker thread
 * polls download progress and marshals it back to the UI. Otherwise this window hides and
 * MainWindow opens modally. Grid_Loaded stores this window's handle and hosts the AxFiScn control
 * in static fields.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using AxFiScnLib;
using Newtonsoft.Json;
using System.Net;

namespace OCRClientV3
{
    /// <summary>
    /// Startup.xaml 的交互逻辑
    /// </summary>
    public partial class Startup : Window
    {
        /// <summary>
        /// One-shot timer: its handler stops it on the first tick, so the startup work in
        /// timerEventHandler runs once, after the constructor has returned.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Stays null until Grid_Loaded runs, and also if hosting fails there.
        /// </summary>
        public static AxFiScn fiscan;
        public static int hwnd;

        public Startup()
        {

            WebProxy myProxy;
            try
            {
                myProxy = WebProxy.GetDefaultProxy();
                // A null Address sets the flag to false. If GetDefaultProxy throws, the exception
                // is only logged and blProxyValue keeps its previous value.
                if (myProxy.Address == null)
                {
                    OCRClientV3_Global.blProxyValue = false;
                }
                else
                {
                    OCRClientV3_Global.blProxyValue = true;
                }
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
            }

           

            OCRClientV3_Global.iNetCard1 = OCRClientV3_Global.InitNetworkInterface("Ethernet");
            OCRClientV3_Global.iNetCard2 = OCRClientV3_Global.InitNetworkInterface("Wireless");
            if (OCRClientV3_Global.iNetCard1 == 0 && OCRClientV3_Global.iNetCard2 == 0)
            {
                OCRClientV3_Global.iNetCard1 = OCRClientV3_Global.InitNetworkInterface("本地连接");
                OCRClientV3_Global.iVirtualCard = true;
            }
            

            Process[] processes = Process.GetProcessesByName("OCRClientV3");
            // GetProcessesByName includes this process too, so a count above 1 means another
            // instance is already running.
            if (processes.Length > 1)
            {
                System.Windows.MessageBox.Show("应用程序已经在运行中", "提示");
                System.Environment.Exit(0);
            }

            InitializeComponent();

            label_percent.Visibility = Visibility.Collapsed;
            progressBar_percent.Visibility = Visibility.Collapsed;

        
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += new EventHandler(timerEventHandler);
            timer.Start(); 
            

        }

        private void Thread_Update(object threadParameter)
        {
            string super_url = threadParameter.ToString();
            Startup_Update.GetInstance().Init(super_url);
            // The loop ends only when GetPercent returns a negative value, which is logged as a
            // failed download.
            while (true)
            {
                string downloadInfo="";
                double nPercent=Startup_Update.GetInstance().GetPercent(ref downloadInfo);
                if (nPercent < 0)
                {
                    LocalLog.GetInstance().Info("下载升级文件失败");
                    return;
                }

                UpdateUI(nPercent, downloadInfo);
                // Polls every 100 ms. UpdateUI only queues work on the dispatcher, so this thread
                // never waits for the UI.
                Thread.Sleep(100);
            }

        }

        
        private void UpdateUI(double percent,string downloadInfo)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                label_percent.Content=downloadInfo;
                // The percent is scaled by 100, so 0.42 shows as 42 on the progress bar.
                progressBar_percent.Value = percent * 100;
            }));


        }

        public void timerEventHandler(object sender, EventArgs e)
        {
            try
            {
                // Stopped first because ShowDialog below runs a nested message loop; a
                // still-running timer would tick again and repeat startup.
                timer.Stop();

                
                bool gRet = OCRClientV3_Setting.GetInstance().Init();
                if (!gRet)
                {
                    System.Environment.Exit(0);
                }

               

                string super_url = "";
                // A true result takes the update path, and the super_url filled in by ref is
                // handed to the worker thread.
                gRet = Startup_CheckUpdate.GetInstance().Init(ref super_url);
                if (gRet)
                {
                    label_startup_info.Content = "正在更新中";
                    progressBar_percent.Visibility = Visibility.Visible;
                    label_percent.Visibility = Visibility.Visible;
                    // The thread is not marked IsBackground, so it can keep the process alive
                    // until its loop returns or Environment.Exit runs.
                    Thread t = new Thread(new ParameterizedThreadStart(Thread_Update));
                    t.Start(super_url);
                }
                else
                {
                    MainWindow MainWindow = new MainWindow();
                    this.Hide();
                    // ShowDialog blocks this handler until MainWindow closes.
                    MainWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Exit ends the whole process, including a running update thread.
            System.Environment.Exit(0);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                hwnd = new WindowInteropHelper(this).Handle.ToInt32();
                WindowsFormsHost host = new WindowsFormsHost();
                // The ActiveX scanner control is a Windows Forms control, so it must be wrapped in
                // a WindowsFormsHost before it can be placed in the WPF grid.
                fiscan = new AxFiScn();
                host.Child = fiscan;
                maingrid.Children.Add(host);
            }
            catch (Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }
    }
}

public delegate void ThreadCallBackDelegate(string guid, string status, double percent, double speed);
