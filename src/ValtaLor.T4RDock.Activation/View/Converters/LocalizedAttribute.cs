/*
 * Two localized attribute kinds, where Current is the default zero value.
 */
namespace ValtaLor.T4RDock.Activation.View.Converters
{
    public enum LocalizedAttributeType
    {
        Current,
        AcMsiAppInstaller
    }
}
