/*
 * Names the two kinds of setup action: install and uninstall.
 */
namespace Alrinor.Setup.Captivate.Preprocess.Configuration
{
    internal enum ActionType
    {
        Install,
        Uninstall,
    }
}
