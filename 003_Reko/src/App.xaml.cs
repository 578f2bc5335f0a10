using System.Windows;

namespace Reko
{
    public partial class App : Application
    {
    }
}
