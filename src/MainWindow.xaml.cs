using System.Windows;
using System.Windows.Controls;

namespace SylaRel
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Where InstallationStager shows its stage-failure dialog.
        /// </summary>
        public static ContentPresenter? ContentPresenter { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            ContentPresenter = DialogHost;
        }
    }
}
