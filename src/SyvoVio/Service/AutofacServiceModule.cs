/*
 * Registers every class in this assembly whose name ends in "Service" under each interface it
 * implements, as one shared instance, so PosService becomes the single IPosService.
 */
using System.Linq;
using System.Reflection;
using Autofac;

namespace SyvoVio.Service
{
    public class AutofacServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var assembly = Assembly.GetExecutingAssembly();
            builder
                .RegisterAssemblyTypes(assembly)
                .Where(t => t.Name.EndsWith("Service"))
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
