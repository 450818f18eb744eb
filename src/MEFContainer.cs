/*
 * Builds one composition container on the first Inject call, from the assemblies in the current
 * directory plus the application's own, and reuses it so later injections share the same exported
 * instances.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System;

namespace Installer
{
    public static class MEFContainer
    {
        private static CompositionContainer _container;
        public static void Inject(object obj)
        {
            if (_container == null)
            {
                var catalog = new AggregateCatalog();
                catalog.Catalogs.Add(new DirectoryCatalog(Environment.CurrentDirectory));
                catalog.Catalogs.Add(new AssemblyCatalog(typeof(App).Assembly));

                _container = new CompositionContainer(catalog);
            }
            try
            {
                // Composition errors are printed to the console, then rethrown to the caller.
                _container.ComposeParts(obj);
            }
            catch (System.ComponentModel.Composition.CompositionException comE)
            {
                System.Console.WriteLine(comE.ToString());
                // ReadLine waits for a line of console input before the rethrow.
                System.Console.ReadLine();
                throw;
            }
        }
    }
}
