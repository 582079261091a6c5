// Namespaces that files name in using lines but take no type from; declared here so those
// using lines resolve.
namespace Com.TalmeRex.Launcher.WinX.ViewModels { }
namespace Com.TalmeRex.Launcher.WinX.PC.Entity { }
namespace Com.TalmeRex.Launcher.WinX.Views.Dialogs { }
namespace Com.TalmeRex.Launcher.WinX.Listeners { }
