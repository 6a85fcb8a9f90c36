/*
 * Contract for showing either an error or a plain message, each with a caption.
 */
namespace ValtaLor.T4RDock.Services
{
    public interface IMessageService
    {
        void ShowError(string text, string caption);
        void ShowMessage(string text, string caption);
    }
}
