/*
 * Progress window whose bar is bound to a Progress object used as its DataContext. ProgressValue
 * writes through that object so bound controls update, while ProgressText and ProgressTitle read
 * and write label contents directly.
 */
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlleRel.Bussiness;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// ProgressDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public double ProgressValue
        {
            set
            {
                pro.Value = value;
            }
            get
            {
                return pro.Value;
            }
        }
        public string ProgressText
        {
            set
            {
                this.progress.Content = value;
            }
            get
            {
                return this.progress.Content.ToString();
            }
        }
        public string ProgressTitle
        {
            set
            {
                this.title.Content = value;
            }
            get
            {
                return this.title.Content.ToString();
            }
        }

        private Progress pro;

        public ProgressDialog()
        {
            InitializeComponent();
            this.DataContext = new Progress();
            // The typed reference lets ProgressValue reach the bound object without casting
            // DataContext each time.
            this.pro = this.DataContext as Progress;
        }
    }
}
