/*
 * Code-behind for a status panel that only initializes its XAML-defined components; its load
 * handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using AlleRel.Views;
using AlleRel.Bussiness;
using AlleRel.Transaction.Impl;

namespace AlleRel.Views.Panels
{
    public partial class PanelSystemStatus : UserControl
    {
        public PanelSystemStatus()
        {
            InitializeComponent();
        }

        private void PanelSystemStatus_Load(object sender, RoutedEventArgs e)
        {
        }

    }
}
