// Stands in for updater.exe, the Windows updater that the app's WindowsUpdateManger runs from the app's folder
// (Release builds only): "/justcheck" exits 0 when a newer version is available and -536870895 when none is,
// "/checknow" installs it. Here the version available is this program's own, given when it is built
// (dotnet publish stubs/Updater -p:Version=1.1.0), and the app's is that of Robotics.ConsumerProgramming.dll
// beside it. "/checknow" has nothing to install and exits 0.
// Outside Windows an exit code keeps only its low byte, so the app reads -536870895 as 17, which it takes as
// no update all the same.
using System.Reflection;

const int NoUpdateAvailable = -536870895;

if (!args.Contains("/justcheck")) return 0;

var available = Assembly.GetEntryAssembly()!.GetName().Version!;
var current = AssemblyName.GetAssemblyName(Path.Combine(AppContext.BaseDirectory, "Robotics.ConsumerProgramming.dll")).Version!;
Console.WriteLine($"Application {current}, available {available}");
return available > current ? 0 : NoUpdateAvailable;
