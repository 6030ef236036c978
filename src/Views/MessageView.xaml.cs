/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace wellevia.Views
{
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
