/*
 * A progress window whose bar binds to a Progress object set as its DataContext. Progress holds a
 * minimum, a maximum (100 by default) and a current value, and raises PropertyChanged whenever one
 * is set, so XAML bindings follow values written from code. Text and title bypass the model and go
 * straight to named controls.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace AlleRel.Views.Dialog
{
    class Progress : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double minnum;
        private double maxnum = 100;
        private double value;

        public double Minnum
        {
            get { return minnum; }
            set { minnum = value; RaisePropertyChanged("Minnum"); }
        }

        public double Maxnum
        {
            get { return maxnum; }
            set { maxnum = value; RaisePropertyChanged("Maxnum"); }
        }

        public double Value
        {
            get { return value; }
            // The event is raised even when the new value equals the old one.
            set { this.value = value; RaisePropertyChanged("Value"); }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// ProgressDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressDialog : Window
    {
        private Progress pro;

        public ProgressDialog()
        {
            InitializeComponent();
            this.DataContext = new Progress();
            // pro is read back from DataContext, so it is the same object the bindings watch and
            // writes through it reach the bar.
            pro = this.DataContext as Progress;
        }

        /// <summary>
        /// 设置进度条的值
        /// </summary>
        public double ProgressValue
        {
            get { return pro.Value; }
            // No clamping here; a value outside Minnum..Maxnum is stored as given.
            set { pro.Value = value; }
        }

        /// <summary>
        /// 设置进度条的Text值
        /// </summary>
        public string ProgressText
        {
            get { return progress.Content.ToString(); }
            set { progress.Content = value; }
        }

        /// <summary>
        /// 设置进度条的Title值
        /// </summary>
        public string ProgressTitle
        {
            get { return title.Content.ToString(); }
            set { title.Content = value; }
        }
    }
}
