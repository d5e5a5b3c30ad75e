/*
 * Debug window that fills dataGrid1 with whatever SQLiteWrapper.Query returns, as soon as the
 * window is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace OCRClientV3
{
    /// <summary>
    /// Test.xaml 的交互逻辑
    /// </summary>
    public partial class Test : Window
    {
        public Test()
        {
            InitializeComponent();
            Inite();
        }

        private void Inite()
        {
          dataGrid1.ItemsSource = SQLiteWrapper.GetInstance().Query();
        }
    }
}
