using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace eFacturaManager.Tests
{
    /// <summary>
    /// The tests run without WPF. MainMenuViewModel's licence check names
    /// System.Windows.Application (to close the program when the licence says Exit), so a method
    /// that names it cannot compile here. This gives the runtime an in-memory PresentationFramework
    /// with that one type; its members are never called, because no licence is granted in a test.
    /// </summary>
    internal static class WpfStandIn
    {
        [ModuleInitializer]
        internal static void Register()
        {
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                if (name.Name != "PresentationFramework")
                {
                    return null;
                }

                var assembly = new PersistedAssemblyBuilder(new AssemblyName("PresentationFramework") { Version = name.Version }, typeof(object).Assembly);
                var application = assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Application", TypeAttributes.Public);
                var current = application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static, application, Type.EmptyTypes);
                current.GetILGenerator().ThrowException(typeof(PlatformNotSupportedException));
                application.DefineMethod("Shutdown", MethodAttributes.Public, typeof(void), Type.EmptyTypes)
                    .GetILGenerator().ThrowException(typeof(PlatformNotSupportedException));
                application.CreateType();
                var image = new MemoryStream();
                assembly.Save(image);
                image.Position = 0;
                return context.LoadFromStream(image);
            };
        }
    }
}
