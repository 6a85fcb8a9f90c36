/*
 * Checks the dock's start-up and shut-down behaviour: the about box's text, what OnShutdown stores
 * about the dock, and how the visibility toggle command fails when there is no toggle button.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using ValtaLor.T4RDock.Classes;
using ValtaLor.T4RDock.Commands;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.UI.Views;
using Xunit;

namespace ValtaLor.T4RDock.Tests
{
    [Collection("Dock")]
    public class StartupTests
    {
        public StartupTests(DockFixture fixture)
        {
            fixture.Reset();
        }

        [Fact]
        public void TheAboutBoxShowsTheProductsNameAndVersion()
        {
            using (var box = new FormAboutBox())
            {
                // Joining the text of every top-level control lets the checks find the name and
                // version wherever the form shows them.
                var text = string.Join("\n", box.Controls.Cast<Control>().Select(c => c.Text));

                Assert.Contains("TOOLS 4 BIM", text);
                Assert.Contains("Version 2020", text);
            }
        }

        [Fact]
        public void ShutdownKeepsWhetherTheDockWasShownAndThatItWasOpenedBefore()
        {
            var paneId = new DockablePaneId(Guid.NewGuid());
            // The button starts as Open, and OnShutdown is expected to store that as
            // ShowDockOnStartup being true.
            cDockVisibilityToggle.DockToggleButton = new DockablePaneToggleButton(paneId, new PushButton(), new Bitmap(32, 32), "Hide Dock", new Bitmap(32, 32), "Show Dock", ToggleStatus.Open);

            new Start().OnShutdown(new UIControlledApplication(new UIApplication()));

            Assert.True(DockStartupSettings.ConstructRepository().Load().ShowDockOnStartup);
            Assert.False(DockLoadingSettings.ConstructRepository().Load().DockOpenFirstTime);
        }

        [Fact]
        public void HideShowDockFailsWhenTheDockDidNotStart()
        {
            // With the static button cleared, Execute must fail and put a reason into message.
            cDockVisibilityToggle.DockToggleButton = null;
            var message = "";

            Assert.Equal(Result.Failed, new cDockVisibilityToggle().Execute(null, ref message, null));
            Assert.NotEmpty(message);
        }
    }
}
