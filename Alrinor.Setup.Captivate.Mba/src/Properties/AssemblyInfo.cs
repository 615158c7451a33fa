using Alrinor.Setup.Captivate.Mba;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The Burn engine's managed host creates this class.
[assembly: BootstrapperApplication(typeof(CaptivateBa))]
