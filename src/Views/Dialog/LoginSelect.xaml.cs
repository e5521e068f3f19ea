/*
 * Dialog for choosing a scan type. Login closes it with DialogResult true only when one of the two
 * radio buttons is checked; otherwise it shows a prompt and stays open.
 */
using System;
using System.Windows;

namespace AlleRel.Views.Dialog
{
    public partial class LoginSelect : Window
    {
        public LoginSelect()
        {
            InitializeComponent();
        }

        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            if (selectRadioArr.IsChecked == false && selectRadioRec.IsChecked == false)
            {
                MessageBox.Show("请选择扫码类型");
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }
    }
}
