/*
 * Code-behind for a user control; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlleRel.Views.Common
{
    /// <summary>
    /// CommonImageButton.xaml 的交互逻辑
    /// </summary>
    public partial class CommonImageButton : UserControl
    {
        public CommonImageButton()
        {
            InitializeComponent();
        }
    }
}
