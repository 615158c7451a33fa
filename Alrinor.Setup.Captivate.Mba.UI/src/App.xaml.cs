/*
 * WPF application class whose empty constructor adds no startup behavior.
 */
using System.Windows;

namespace Alrinor.Setup.Captivate.Mba.UI;

public class App : Application
{
    public App()
    {
    }
}
