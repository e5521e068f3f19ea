using System;
using System.ComponentModel;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// Bindable holder for a progress range and value, defaulting to 0 through 100. Each setter
    /// raises PropertyChanged on every assignment, even when the value is unchanged, and Value is
    /// not clamped to the range.
    /// </summary>
    class Progress : INotifyPropertyChanged
    {
        public double Minnum
        {
            get => minnum;
            set
            {
                minnum = value;
                RaisePropertyChanged("Minnum");
            }
        }

        public double Maxnum
        {
            get => maxnum;
            set
            {
                maxnum = value;
                RaisePropertyChanged("Maxnum");
            }
        }

        /// <summary>
        /// 进度值
        /// </summary>
        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                RaisePropertyChanged("Value");
            }
        }

        private double minnum = 0.0;
        private double maxnum = 100.00;
        private double value;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The check skips raising the event when no handler is attached.
            if (this.PropertyChanged != null)
            {
                var eventArgs = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, eventArgs);
            }
        }
    }
}
