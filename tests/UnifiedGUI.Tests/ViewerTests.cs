/*
 * Checks that a CADviewerRibbonTabViewModel built with no owner sets its toggles from the view
 * mode and camera type stored in the shared property service.
 */
using UnifiedGUI.CADviewer;
using UnifiedGUI.CADviewer.ViewModel;
using UnifiedGUI.Services;
using Xunit;

namespace UnifiedGUI.Tests
{
    public class ViewerTests
    {
        public ViewerTests() { TestServices.SetUp(); }

        [Fact]
        public void RibbonTogglesReadTheStoredViewModeAndCamera()
        {
            // Stored before the tab is built; since setup runs once per run, these values stay in
            // place for later tests.
            ServiceLocator.Property.Set("CADviewer.ViewMode", ViewMode.Pan);
            ServiceLocator.Property.Set("CADviewer.CameraType", CameraType.Orthographic);

            var tab = new CADviewerRibbonTabViewModel(null);

            Assert.True(tab.IsPanView);
            Assert.False(tab.IsRotateView || tab.IsZoomView);
            Assert.True(tab.IsOrthographicCamera);
            Assert.False(tab.IsPerspectiveCamera);
            Assert.False(tab.FitAllCommand.CanExecute(null));
        }
    }
}
