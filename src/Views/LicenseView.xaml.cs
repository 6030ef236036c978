/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace wellevia.Views
{
    public partial class LicenseView : UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
