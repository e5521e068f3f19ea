/*
 * Status panel user control whose constructor only builds its XAML-defined content through
 * InitializeComponent, which must run before any named element can be used.
 */
using AlleRel.Common.Log;
using System;
using System.Windows;
using System.Windows.Controls;

namespace  AlleRel.Views.Panels
{
    /// <summary>
    /// PanelSystemStatus.xaml 的交互逻辑
    /// </summary>
    public partial class PanelSystemStatus : UserControl
    {
        public PanelSystemStatus()
        {
            InitializeComponent();
        }

        private void PanelSystemStatus_Load(Object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception x)
            {
                Logger.LogError("PanelSystemStatus_Load", "【ServerView】： Catch an exception : " + x.Message);
            }
        }
    }
}
