using System.Windows.Controls;

namespace wellevia.Views
{
    /// <summary>
    /// Interaction logic for ColorSelectorView.xaml
    /// </summary>
    public partial class ColorSelectorView : UserControl
    {
        /// <summary>
        /// Sliders cover 0 to 255, one byte per channel.
        /// </summary>
        public ColorSelectorView()
        {
            InitializeComponent();
        }
    }
}
