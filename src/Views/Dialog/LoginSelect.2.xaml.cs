/*
 * Asks the user to choose a scan type with two radio buttons, and returns a true dialog result
 * only when one of them is checked.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// LoginSelect.xaml 的交互逻辑
    /// </summary>
    public partial class LoginSelect : Window
    {
        

        public LoginSelect()
        {
            InitializeComponent();
        }
        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            if (selectRadioArr.IsChecked==false && selectRadioRec.IsChecked==false)
            {
                MessageBox.Show("请选择扫码类型");
                return;
            }
            DialogResult = true;
            this.Close();
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
