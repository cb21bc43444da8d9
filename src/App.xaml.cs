using System.Windows;

namespace JalbeNex
{
    public partial class App : Application
    {
    }
}
