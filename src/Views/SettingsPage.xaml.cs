using System.Windows.Controls;

namespace SylaRel.Views
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            // Only builds the XAML content; the data context is assigned from outside.
            InitializeComponent();
        }
    }
}
