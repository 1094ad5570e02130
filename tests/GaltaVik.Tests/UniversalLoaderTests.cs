using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Xunit;

namespace GaltaVik.Tests
{
    // Only the jobs that run without WPF: the load and ribbon methods name WPF types.
    public class UniversalLoaderTests
    {
        [Fact]
        public void ClickOnTheLoadersButtonSendsItsCommandToTheActiveDrawing()
        {
            Document doc = Application.DocumentManager.Open();
            UniversalLoader.RibbonCommandHandler handler = new UniversalLoader.RibbonCommandHandler();

            handler.Execute(new RibbonButton { Id = "SBND_BTN_ID2" });
            Assert.Empty(doc.SentStrings);

            // The command ends in a space, which AutoCAD's command line takes as Enter.
            handler.Execute(new RibbonButton { Id = "SBND_BTN_ID1" });
            Assert.Equal(new[] { "_SBND " }, doc.SentStrings);
        }

        [Fact]
        public void ResourcesGiveBothButtonImages()
        {
            Assert.Equal(16, Properties.Resources.Sbnd16X16.Width);
            Assert.Equal(16, Properties.Resources.Sbnd16X16.Height);
            Assert.Equal(32, Properties.Resources.Sbnd32X32.Width);
            Assert.Equal(32, Properties.Resources.Sbnd32X32.Height);
        }
    }
}
