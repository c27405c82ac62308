/*
 * Tests CadViewerAdapter through the ICADviewer interface. xUnit builds a new instance for each
 * test, so each test gets its own created viewer and a temporary model file holding text. The one
 * registered callback puts every event the viewer raises into a blocking queue. Expect takes
 * events from that queue in the order they were raised, so a test must consume each event before
 * it checks the next one. Dispose releases the viewer and deletes the temporary file.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using CADViewerContract;
using clrSOLVOFENViewClass;
using Coin.OpenInventor;
using Xunit;

namespace CADViewer.Tests
{
    /// <summary>
    /// The plug-in as the host joins it: found through MEF, driven through ICADviewer, its events
    /// taken from the one registered callback. The renderer is the stand-in under stubs/.
    /// </summary>
    public unsafe class CadViewerAdapterTests : IDisposable
    {
        private readonly CadViewerAdapter _viewer = new CadViewerAdapter();
        /// <summary>
        /// The callback registered in the constructor fills this queue. Expect waits up to ten
        /// seconds for each event, so an event raised after a call returns is still caught.
        /// </summary>
        private readonly BlockingCollection<CADviewerEventArgs> _events = new BlockingCollection<CADviewerEventArgs>();
        private readonly string _model = Path.GetTempFileName();

        public CadViewerAdapterTests()
        {
            File.WriteAllText(_model, "part geometry");
            _viewer.RegisterEvent((s, e) => _events.Add(e));
            Assert.True(_viewer.CreateViewer(new IntPtr(1)));
        }

        public void Dispose()
        {
            _viewer.Dispose();
            File.Delete(_model);
        }

        /// <summary>
        /// The first nine values form an identity 3x3 and the last three are the position. At(10,
        /// 20, 30) reads back as bounding_box[0..2] = 10, 20, 30 after Centre.
        /// </summary>
        private static double[] At(double x, double y, double z)
        {
            return new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, x, y, z };
        }

        private void Expect(CADviewerEventType type, params int[] ids)
        {
            CADviewerEventArgs e;
            // If no event arrives within the timeout, the test fails with the expected type in the
            // message.
            Assert.True(_events.TryTake(out e, 10000), "no " + type + " event");
            Assert.Equal(type, e.Type);
            // Compares the id sequence in order. Expect(Cleared) with no ids therefore expects an
            // empty array.
            Assert.Equal(ids, e.IDs);
        }

        private void Load(params int[] ids)
        {
            foreach (int id in ids)
            {
                // Load returns true even for a missing file, as the next test shows. Only the
                // Loaded or NotLoaded event tells whether the load worked.
                Assert.True(_viewer.Load(id, _model, At(0, 0, 0), true, null));
                Expect(CADviewerEventType.Loaded, id);
            }
        }

        private class Host
        {
            [Import]
            public ICADviewer Renderer { get; set; }
        }

        [Fact]
        public void PluginIsFoundInViewCatalogueAndGivesVersion()
        {
            Host host = new Host();
            string folder = Path.GetDirectoryName(typeof(CadViewerAdapter).Assembly.Location);
            // The catalogue searches only files matching *View*.dll in the adapter's folder. The
            // Import needs exactly one ICADviewer export among them, or ComposeParts throws.
            using (DirectoryCatalog catalogue = new DirectoryCatalog(folder, "*View*.dll"))
            using (CompositionContainer container = new CompositionContainer(catalogue))
            {
                container.ComposeParts(host);
                Assert.IsType<CadViewerAdapter>(host.Renderer);
                Assert.False(host.Renderer.GetVersion().StartsWith("Error"));
            }
        }

        [Fact]
        public void LoadReportsLoadedAndMissingFileNotLoaded()
        {
            Load(1);
            Assert.True(_viewer.Load(2, _model + ".missing", At(0, 0, 0), true, null));
            Expect(CADviewerEventType.NotLoaded, 2);
        }

        [Fact]
        public void LoadWithEmptyFileNameOnlyMovesTheModel()
        {
            Load(1);
            Assert.True(_viewer.Load(1, string.Empty, At(10, 20, 30), true, null));
            // Queued after the move, so its NotLoaded also tells that the move is done.
            Assert.True(_viewer.Load(2, _model + ".missing", At(0, 0, 0), true, null));
            Expect(CADviewerEventType.NotLoaded, 2);

            Assert.True(_viewer.Centre(new[] { 1 }));
            Assert.Equal(new float[] { 10, 20, 30 }, new[] { _viewer.bounding_box[0], _viewer.bounding_box[1], _viewer.bounding_box[2] });
        }

        [Fact]
        public void HighlightReportsOnlyTheIdsItChanges()
        {
            Load(1, 2);
            Assert.True(_viewer.Highlight(new[] { 1 }));
            Expect(CADviewerEventType.Highlight, 1);
            // Returns false because id 3 is not loaded, yet id 2 is still highlighted. The event
            // lists only 2 because 1 was already highlighted.
            Assert.False(_viewer.Highlight(new[] { 1, 2, 3 }));
            Expect(CADviewerEventType.Highlight, 2);
            Assert.True(_viewer.Unhighlight(new[] { 2 }));
            Expect(CADviewerEventType.Unhighlight, 2);
        }

        [Fact]
        public void HiddenModelsComeBackWithShowAll()
        {
            Load(1, 2, 3);
            Assert.True(_viewer.Hide(new[] { 1, 3 }));
            Expect(CADviewerEventType.Hide, 1, 3);
            Assert.True(_viewer.ShowAll());
            // Show lists exactly the ids that were hidden, so id 2 is not included.
            Expect(CADviewerEventType.Show, 1, 3);
        }

        [Fact]
        public void TransparencyFollowsTheHighlight()
        {
            Load(1, 2);
            _viewer.Highlight(new[] { 2 });
            Expect(CADviewerEventType.Highlight, 2);
            Assert.True(_viewer.MakeUnHighlightedPartsTransparent());
            // With 2 highlighted, only 1 turns transparent. HideTransparent and RemoveTransparency
            // then act on that same id.
            Expect(CADviewerEventType.Transparent, 1);
            Assert.True(_viewer.HideTransparent());
            Expect(CADviewerEventType.Hide, 1);
            Assert.True(_viewer.RemoveTransparency());
            Expect(CADviewerEventType.Opaque, 1);
        }

        [Fact]
        public void ClearEmptiesTheViewerAndReportsCleared()
        {
            Load(1);
            _viewer.Clear();
            Expect(CADviewerEventType.Cleared);
            // After Clear, id 1 is no longer known, so Highlight fails.
            Assert.False(_viewer.Highlight(new[] { 1 }));
        }

        [Fact]
        public void EnvironmentSettingsAreReadFromTheHostString()
        {
            Assert.True(_viewer.SetEnvironment("VIEWER_LIGHTS_INTENSITY = 0.5;VIEWER_HIGHLIGHT_COLOUR = GREEN;VIEWER_BACKGROUND_COLOURS = 207,231,255,135,206,255;"));
            Assert.Equal(0.5f, _viewer.viewerEnvironment->lightIntensity);
            // Colour components are stored divided by 255, so a green channel of 128 becomes
            // 128/255 and a value of 255 becomes 1.
            Assert.Equal(128 / 255f, _viewer.viewerEnvironment->highlightColour[1]);
            Assert.Equal(1f, _viewer.viewerEnvironment->backgroundColours[5]);
            // An unknown colour name makes SetEnvironment return false.
            Assert.False(_viewer.SetEnvironment("VIEWER_HIGHLIGHT_COLOUR = NOCOLOUR;"));
        }

        [Fact]
        public void RendererPickReachesTheHostAsSelect()
        {
            // Calls the static renderer callback directly with the scene root. The host receives
            // it as Select carrying id 7.
            CadViewerAdapter.callbackWrapper((SoNode*)_viewer._pScene, 66262, 7);
            Expect(CADviewerEventType.Select, 7);
        }
    }
}
