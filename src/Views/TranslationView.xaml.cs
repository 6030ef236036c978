using System.Windows.Controls;

namespace wellevia.Views
{
    /// <summary>
    /// Interaction logic for TranslationView.xaml
    /// </summary>
    public partial class TranslationView : UserControl
    {
        public TranslationView()
        {
            InitializeComponent();
        }
    }
}
