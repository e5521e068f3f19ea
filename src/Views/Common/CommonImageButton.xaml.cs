/*
 * Code-behind for a user control whose layout lives in its XAML; the constructor only loads that
 * markup.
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
