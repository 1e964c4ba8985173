/*
 * Tests Module1's pane-manager routines on a zeroed 424-byte host block whose fields are set by
 * offset, together with two 36-byte grid blocks. The handle field at 32 of each grid points back
 * to the grid itself, so Module1.GetWindow can look up its recorded redraw flag and invalidation
 * count. The images table, the active window row and the notification log are reached through
 * Module1 and reset in the constructor, which xUnit runs again for every test. The gridRebuilds
 * and toolbarRefreshes counters are keyed by grid pointer and by the toolbar value stored at 152.
 */
using System;
using Spip;
using Xunit;
using static Tests.Spip.HostMemory;
using DataStore = global::Spip.DataStore;

namespace Tests.Spip
{
    /// <summary>
    /// The measure-result pane manager as the host lays it out: the toolbar at 152, flags at
    /// 156..158, the follow mode at 160, the grids at 164 and 168 (window handles at 32), the
    /// pending refresh at 240 and the frozen decoration ids at 416 and 420.
    /// </summary>
    public unsafe class MeasureResultPaneTests
    {
        /// <summary>
        /// The size reaches the last field read, the int at 420, and Block zeroes everything, so
        /// the toolbar, the flags and the follow mode all start at 0.
        /// </summary>
        private readonly CMeasureResultPaneManager* pane = (CMeasureResultPaneManager*)Block(424);
        private readonly CGridBaseOutputCtrl* imagesGrid = (CGridBaseOutputCtrl*)Block(36);
        private readonly CGridBaseOutputCtrl* resultsGrid = (CGridBaseOutputCtrl*)Block(36);
        private readonly DataStore.MeasureData.ImagesDataTable images = Module1.cdw(Module1.GetCollectionDataSetManager());

        public MeasureResultPaneTests()
        {
            *(int*)((byte*)imagesGrid + 32) = (int)imagesGrid;
            *(int*)((byte*)resultsGrid + 32) = (int)resultsGrid;
            *(int*)((byte*)pane + 164) = (int)imagesGrid;
            *(int*)((byte*)pane + 168) = (int)resultsGrid;
            // These are reached through Module1 rather than created here, so they are emptied
            // before each test to keep rows, the active row and logged notifications from carrying
            // over.
            images.Clear();
            Module1.GetWindowsDataSetManager().ActiveRow = null;
            Module1.notifications.Clear();
        }

        [Fact]
        public void GridRedraw_IsPausedOnBothGrids_ThenResumedAndInvalidated()
        {
            var updater = (CGridUpdater*)Block(4);
            // bcq turns redraw off on both grids, found through offsets 164 and 168; bcr on the
            // same updater turns it back on and invalidates each grid once.
            Module1.bcq(updater, pane);
            Assert.False(Module1.GetWindow((int)imagesGrid).Redraw);
            Assert.False(Module1.GetWindow((int)resultsGrid).Redraw);

            Module1.bcr(updater);
            Assert.True(Module1.GetWindow((int)imagesGrid).Redraw);
            Assert.Equal(1, Module1.GetWindow((int)imagesGrid).Invalidations);
            Assert.Equal(1, Module1.GetWindow((int)resultsGrid).Invalidations);
        }

        [Fact]
        public void FollowMode_IsSet_AndTheToolbarRefreshedOnlyOnRequest()
        {
            *(int*)((byte*)pane + 152) = 4242;
            // Passing false sets the follow mode without a toolbar refresh; passing true also
            // records one refresh for the toolbar value 4242 stored at 152.
            Module1.bde(pane, (CMeasureResultPaneManager.EFollowMode)2, false);
            Assert.Equal((CMeasureResultPaneManager.EFollowMode)2, Module1.bdd(pane));
            Assert.False(Module1.toolbarRefreshes.ContainsKey(4242));

            Module1.bde(pane, (CMeasureResultPaneManager.EFollowMode)1, true);
            Assert.Equal((CMeasureResultPaneManager.EFollowMode)1, Module1.bdd(pane));
            Assert.Equal(1, Module1.toolbarRefreshes[4242]);
        }

        [Fact]
        public void Totals_AddUpEveryImageRow()
        {
            double area = -1, volume = -1;
            // Both outputs start at -1, so the empty case shows that bdu writes 0; the later sums
            // 1.5 + 2 and 0.25 + 0.5 include the disconnected row.
            Module1.bdu(pane, &area, &volume);
            Assert.Equal(0.0, area);
            Assert.Equal(0.0, volume);

            images.AddImagesRow(1.5, 0.25, 1);
            images.AddImagesRow(2, 0.5, DataStore.MeasureData.ImagesRow.UniqueID_Disconnected);
            Module1.bdu(pane, &area, &volume);
            Assert.Equal(3.5, area);
            Assert.Equal(0.75, volume);
        }

        [Fact]
        public void AnyImageConnected_IsFalseWhenEmptyOrAllDisconnected()
        {
            // bgu turns true only once a row holds an id other than the disconnected marker -1.
            Assert.False(Module1.bgu(pane));
            images.AddImagesRow(1, 1, DataStore.MeasureData.ImagesRow.UniqueID_Disconnected);
            Assert.False(Module1.bgu(pane));
            images.AddImagesRow(1, 1, 7);
            Assert.True(Module1.bgu(pane));
        }

        [Fact]
        public void Disconnect_KeepsAndMarksTheRow_AndRebuildsTheImagesGrid()
        {
            // OpenImage registers unique id 11 with decoration ids 5 and 6 and returns its sender;
            // bfx keeps both rows, sets the row with id 11 to -1 and rebuilds the images grid
            // once.
            CDecorationManager* sender = Module1.OpenImage(11, 5, 6);
            var row = images.AddImagesRow(1, 1, 11);
            images.AddImagesRow(1, 1, 12);

            Module1.bfx(pane, sender);
            Assert.Equal(2, images.Rows.Count);
            Assert.Equal(DataStore.MeasureData.ImagesRow.UniqueID_Disconnected, row.ImgUniqueID);
            Assert.Equal(1, Module1.gridRebuilds[(IntPtr)imagesGrid]);

            // The row count is read from the grid only while there is a toolbar.
            Assert.Equal(0, Module1.bef(pane));
            *(int*)((byte*)pane + 152) = 1;
            Assert.Equal(2, Module1.bef(pane));
        }

        [Fact]
        public void PendingRefresh_RunsOnce()
        {
            *((byte*)pane + 240) = 1;
            // The pending flag at 240 is set, so the first bff rebuilds resultsGrid and clears the
            // flag; the second call finds it clear, and the count stays at 1.
            Module1.bff(pane, resultsGrid);
            Module1.bff(pane, resultsGrid);
            Assert.Equal(1, Module1.gridRebuilds[(IntPtr)resultsGrid]);
            Assert.Equal(0, *((byte*)pane + 240));
        }

        /// <summary>
        /// Opens the image and makes a windows-table row with its unique id the active row, which
        /// is what bgi, bgj and bey are then seen to follow.
        /// </summary>
        private void ActivateImage(uint uniqueId, int decorationId, int secondDecorationId)
        {
            Module1.OpenImage(uniqueId, decorationId, secondDecorationId);
            var windows = Module1.cdw(Module1.GetWindowsDataSetManager());
            Module1.GetWindowsDataSetManager().ActiveRow = windows.AddImagesRow(0, 0, (int)uniqueId);
        }

        [Fact]
        public void DecorationIds_AreLive_OrTheStoredOnesWhileFrozen()
        {
            // With no active row bgi gives -1; once image 21 is active, the live ids 5 and 6 win
            // over the stored 50 and 60 until the freeze flag at 157 is set.
            Assert.Equal(-1, Module1.bgi(pane));
            ActivateImage(21, 5, 6);
            *(int*)((byte*)pane + 416) = 50;
            *(int*)((byte*)pane + 420) = 60;
            Assert.Equal(5, Module1.bgi(pane));
            Assert.Equal(6, Module1.bgj(pane));

            *((byte*)pane + 157) = 1;
            Assert.Equal(50, Module1.bgi(pane));
            Assert.Equal(60, Module1.bgj(pane));
        }

        [Fact]
        public void Notifications_ReachTheirHandler_UnlessFrozenOrForAnotherDecoration()
        {
            // Only two of the four calls are logged: 9 is the image's second decoration id rather
            // than 8, and the last call comes after the freeze flag at 157 is set.
            ActivateImage(31, 8, 9);
            Module1.bey(pane, 8, CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_MANAGER_CHANGED, null);
            Module1.bey(pane, 8, CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_SHAPE_CHANGED, null);
            Module1.bey(pane, 9, CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_SHAPE_CHANGED, null);
            *((byte*)pane + 157) = 1;
            Module1.bey(pane, 8, CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_SHAPE_CHANGED, null);

            Assert.Equal(new[] { "manager changed", "shape changed" }, Module1.notifications);
        }
    }
}
