using System.Windows;

namespace ZaldeNix.Example
{
    public partial class App : Application
    {
    }
}
