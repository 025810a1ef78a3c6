using System.Windows;

namespace VeldaTro
{
    public partial class App : Application
    {
    }
}
