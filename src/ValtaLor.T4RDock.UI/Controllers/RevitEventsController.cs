/*
 * Captures Revit's UIApplication as the sender of the Idling event, and queues actions that one
 * ExternalEvent runs inside Revit's API context. UiApp stays null until the first Idling after
 * RegisterEvents, so callers that need it do nothing before then.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ValtaLor.T4RDock.Services.Logger;

namespace ValtaLor.T4RDock.UI.Controllers
{
    /// <summary>
    /// Keeps Revit's application from its Idling event and runs the dock's actions in Revit's API context
    /// </summary>
    public class RevitEventsController
    {
        private readonly ActionsHandler _handler = new ActionsHandler();
        private readonly ExternalEvent _externalEvent;

        public RevitEventsController(UIControlledApplication application)
        {
            _externalEvent = ExternalEvent.Create(_handler);
        }

        public UIApplication UiApp { get; private set; }

        public void RegisterEvents(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // A sender of another type keeps the application already captured.
            UiApp = sender as UIApplication ?? UiApp;
        }

        /// <summary>
        /// Runs the action the next time Revit raises the external event
        /// </summary>
        public void ExecuteWithExternalEvent(Action action)
        {
            // Enqueuing before Raise lets the handler find the action; several raises before Revit
            // responds may all be drained by one Execute.
            _handler.Actions.Enqueue(action);
            _externalEvent.Raise();
        }

        public void GiveFocusToRevitWindow()
        {
            if (UiApp != null)
                SetForegroundWindow(UiApp.MainWindowHandle);
        }

        /// <summary>
        /// Win32 call that brings Revit's main window to the front.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private class ActionsHandler : IExternalEventHandler
        {
            public readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();

            public void Execute(UIApplication app)
            {
                // Drains the whole queue, logging a failing action and still running the rest.
                while (Actions.TryDequeue(out var action))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine("External event action failed", ex);
                    }
                }
            }

            public string GetName()
            {
                return "TOOLS 4 BIM Dock";
            }
        }
    }
}
