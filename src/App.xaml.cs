using System.Windows;

namespace SylaRel
{
    public partial class App : Application
    {
    }
}
