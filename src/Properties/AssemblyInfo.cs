using System.Reflection;
using galtetro.Screen;

[assembly: AssemblyTitle("galtetro.Screen")]
[assembly: AssemblyVersion(BuildInformation.Version)]
[assembly: AssemblyFileVersion(BuildInformation.Version)]
