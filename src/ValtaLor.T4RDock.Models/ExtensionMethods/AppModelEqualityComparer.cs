/*
 * Treats two AppModel instances as equal when both are null or both share a Guid, which lets
 * Distinct collapse duplicate apps; a null app hashes to -1.
 */
using System;
using System.Collections.Generic;

namespace ValtaLor.T4RDock.Models.ExtensionMethods
{
    public class AppModelEqualityComparer : IEqualityComparer<AppModel>
    {
        public bool Equals(AppModel a1, AppModel a2)
        {
            if (a1 == null && a2 == null)
                return true;
            else if (a1 != null && a2 != null)
                return a1?.Guid == a2?.Guid;
            else
                return false;
        }

        public int GetHashCode(AppModel a)
        {
            return a?.Guid.GetHashCode() ?? -1;
        }
    }
}
