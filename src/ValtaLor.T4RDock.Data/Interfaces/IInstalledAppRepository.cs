/*
 * A source of the apps installed on this computer, given as AppModel objects.
 */
using System.Collections.Generic;
using ValtaLor.T4RDock.Models;

namespace ValtaLor.T4RDock.Data.Interfaces
{
    public interface IInstalledAppRepository
    {
        List<AppModel> GetInstalledApps();
    }
}
