/*
 * Looks up a parameter value by exact key on a package component or on the package itself,
 * returning the first match. An empty string stands for a missing key. Any exception, such as a
 * null argument or a null parameter list, is also turned into an empty string, which callers treat
 * as unset.
 */
using Ac.Products;

namespace ValtaLor.T4RDock.Services.Utils
{
    public static class DtxPackageUtils
    {
        public static string GetParameterFromComponent(Component currentComponent, string parameterName)
        {
            try
            {
                Parameter currentParam = currentComponent.Parameters.Find(x => x.Key == parameterName);
                if (currentParam != null)
                {
                    return currentParam.Value;
                }
            }
            catch { }
            return "";
        }

        public static string GetParameterFromPackage(Package currentComponent, string parameterName)
        {
            try
            {
                Parameter currentParam = currentComponent.Parameters.Find(x => x.Key == parameterName);
                if (currentParam != null)
                {
                    return currentParam.Value;
                }
            }
            catch { }
            return "";
        }
    }
}
