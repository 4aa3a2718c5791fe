using System.Windows.Controls;

namespace SylaRel.Views
{
    public partial class PlayPage : UserControl
    {
        public PlayPage()
        {
            // Only builds the XAML content; the data context is assigned from outside.
            InitializeComponent();
        }
    }
}
