/*
 * Creates every concrete IExternalApplication class in an app's assembly, calls OnStartup on each,
 * and remembers the instances by assembly so a later shutdown calls OnShutdown on those same
 * objects. Failures in either phase are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using ValtaLor.T4RDock.Services.Logger;

namespace ValtaLor.T4RDock.UI.AppExternalBehaviour
{
    /// <summary>
    /// Starts and shuts down an installed app's IExternalApplication classes as Revit would; shutdown reaches the
    /// instances that start-up created
    /// </summary>
    public class AppStartupShutdownBehaviour
    {
        /// <summary>
        /// Static so that any instance built for the same assembly finds the list that start-up
        /// stored.
        /// </summary>
        private static readonly Dictionary<Assembly, List<IExternalApplication>> Started = new Dictionary<Assembly, List<IExternalApplication>>();
        private readonly Assembly _assembly;

        public AppStartupShutdownBehaviour(Assembly assembly)
        {
            _assembly = assembly;
        }

        public void TryCallOnStartup(UIControlledApplication application)
        {
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor; if any class
                // lacks one, nothing is stored and no OnStartup runs.
                var applications = _assembly.GetTypes()
                    .Where(t => typeof(IExternalApplication).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                    .Select(t => (IExternalApplication)Activator.CreateInstance(t))
                    .ToList();
                // The list is stored before the OnStartup calls, so if one throws, the later ones
                // are skipped but shutdown still reaches every instance.
                lock (Started) Started[_assembly] = applications;
                applications.ForEach(a => a.OnStartup(application));
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("OnStartup of " + _assembly?.FullName + " failed", ex);
            }
        }

        public void TryCallOnShutdown(UIControlledApplication application)
        {
            try
            {
                List<IExternalApplication> applications;
                lock (Started)
                {
                    if (_assembly == null || !Started.TryGetValue(_assembly, out applications))
                        return;
                    // Removing the entry before the calls makes a repeated shutdown return early.
                    Started.Remove(_assembly);
                }
                applications.ForEach(a => a.OnShutdown(application));
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("OnShutdown of " + _assembly?.FullName + " failed", ex);
            }
        }
    }
}
