/*
 * Helpers for the measure-result pane manager and for the containers it uses, mostly reading and
 * writing fields by raw byte offset through 32-bit pointers. The pane part reads flags and ids
 * from the manager, totals image area and volume from the collection dataset, and routes broker
 * notifications to bea or bdz. It also pairs bcq and bcr around grid work. The container part
 * follows one layout: begin, end and capacity-end pointers at offsets 0, 4 and 8. Destroyers free
 * the elements and then null all three pointers, movers take the three pointers and zero the
 * source, and appenders grow the buffer before copying into the end slot.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spip;

// The measure-result pane, with the vector, shared pointer and stream buffer helpers.
internal unsafe partial class Module1
{
    /// <summary>
    /// Destroys the object through its exception base with cvh.
    /// </summary>
    internal static void bbv(std.bad_weak_ptr* p)
    {
        cvh((std.exception*)p);
    }

    /// <summary>
    /// Registers bci with _atexit_m, so bci runs when the module exits rather than here.
    /// </summary>
    internal static void bch()
    {
        _atexit_m((delegate*<void>)(&bci));
    }

    /// <summary>
    /// Stores the pane pointer in the first word of p, and bcr reads it back from there, so bcq
    /// must run before bcr on the same object. It then sends message 11 with wParam 0 to both grid
    /// windows, using the handle at offset 32 of the bdp grid and the bdq grid.
    /// </summary>
    internal static CGridUpdater* bcq(CGridUpdater* p, CMeasureResultPaneManager* Pane)
    {
        *(int*)p = (int)Pane;
        SendMessageW(*(int*)((nint)bdp(Pane) + 32), 11u, 0u, 0);
        SendMessageW(*(int*)((nint)bdq((CMeasureResultPaneManager*)(*(int*)p)) + 32), 11u, 0u, 0);
        return p;
    }

    /// <summary>
    /// Counterpart of bcq: sends message 11 with wParam 1 to the same two grid windows. It then
    /// invalidates each whole client area with erase set, so both grids repaint.
    /// </summary>
    internal static void bcr(CGridUpdater* p)
    {
        SendMessageW(*(int*)((nint)bdp((CMeasureResultPaneManager*)(*(int*)p)) + 32), 11u, 1u, 0);
        SendMessageW(*(int*)((nint)bdq((CMeasureResultPaneManager*)(*(int*)p)) + 32), 11u, 1u, 0);
        InvalidateRect(*(int*)((nint)bdp((CMeasureResultPaneManager*)(*(int*)p)) + 32), null, 1);
        InvalidateRect(*(int*)((nint)bdq((CMeasureResultPaneManager*)(*(int*)p)) + 32), null, 1);
    }

    internal static CDockingPane* bdb(CMeasureResultPaneManager* p)
    {
        return (CDockingPane*)(*(int*)((nint)p + 236));
    }

    /// <summary>
    /// The mode lives at offset 160, which bde also writes, so the two always agree.
    /// </summary>
    internal static CMeasureResultPaneManager.EFollowMode bdd(CMeasureResultPaneManager* p)
    {
        return *(CMeasureResultPaneManager.EFollowMode*)((nint)p + 160);
    }

    /// <summary>
    /// Stores the mode first, so ctj already sees the new value. ctj is called on the value at 152
    /// only when updateToolBar is true, so callers that pass false leave that object untouched.
    /// </summary>
    internal static void bde(CMeasureResultPaneManager* p, CMeasureResultPaneManager.EFollowMode mode, [MarshalAs(UnmanagedType.U1)] bool updateToolBar)
    {
        *(CMeasureResultPaneManager.EFollowMode*)((nint)p + 160) = mode;
        if (updateToolBar)
        {
            ctj(*(int*)((nint)p + 152));
        }
    }

    /// <summary>
    /// Returns the flag at offset 157, the same flag that makes bgi and bgj return stored ids and
    /// makes bey ignore notifications.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bdf(CMeasureResultPaneManager* p)
    {
        return *(bool*)((nint)p + 157);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bdh(CMeasureResultPaneManager* p)
    {
        return *(bool*)((nint)p + 158);
    }

    /// <summary>
    /// Resets both outputs to 0 and then adds each non-null image row's area and volume, so an
    /// empty table yields 0 and 0. For example, rows with areas 2.5 and 1.5 give *ImageArea = 4.0.
    /// </summary>
    internal static void bdu(CMeasureResultPaneManager* p, double* ImageArea, double* ImageVolume)
    {
        DataStore.MeasureData.ImagesDataTable imagesDataTable = cdw(GetCollectionDataSetManager());
        *ImageArea = 0.0;
        *ImageVolume = 0.0;
        IEnumerator<DataStore.MeasureData.ImagesRow> enumerator = imagesDataTable.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                DataStore.MeasureData.ImagesRow current = enumerator.Current;
                if (current != null)
                {
                    *ImageArea = current.ImageArea + *ImageArea;
                    *ImageVolume = current.ImageVolume + *ImageVolume;
                }
            }
        }
        finally
        {
            // Disposes the enumerator even if a row access throws partway through the sum.
            enumerator?.Dispose();
        }
    }

    /// <summary>
    /// Destroys the string at the start of the image info with bvg(true, 0), the same call blz
    /// makes for each element.
    /// </summary>
    internal static void bdw(SImageInfo* p)
    {
        bvg((std.dq*)p, true, 0u);
    }

    /// <summary>
    /// Returns 0 without touching the grid when the value at offset 152 is zero. Otherwise it
    /// returns cre on the bdp grid with argument 0.
    /// </summary>
    internal static int bef(CMeasureResultPaneManager* p)
    {
        if (*(int*)((nint)p + 152) == 0)
        {
            return 0;
        }
        return cre((CBCGPGridCtrl*)bdp(p), 0);
    }

    /// <summary>
    /// Copies the three CUnit members at offsets 0, 80 and 160 one by one with crd, and returns p
    /// so the assignment can be chained.
    /// </summary>
    internal static cw* beh(cw* p, cw* source)
    {
        crd((CUnit*)p, (CUnit*)source);
        crd((CUnit*)((nint)p + 80), (CUnit*)((nint)source + 80));
        crd((CUnit*)((nint)p + 160), (CUnit*)((nint)source + 160));
        return p;
    }

    /// <summary>
    /// Both configuration kinds are cleaned up only through their COperation base with cva.
    /// </summary>
    internal static void bep(CThresholdOperation.SConfiguration* p)
    {
        cva((COperation.SConfiguration*)p);
    }

    internal static void beq(CWatershedOperation.SConfiguration* p)
    {
        cva((COperation.SConfiguration*)p);
    }

    /// <summary>
    /// Acts only when the flag at 157 is clear and DecorationId equals the current bgg id. bgg
    /// returns -1 when no image is found, so a DecorationId of -1 would also pass. A
    /// manager-changed message goes to bea, a shape-changed message goes to bdz, and any other
    /// message is ignored.
    /// </summary>
    internal static void bey(CMeasureResultPaneManager* p, int DecorationId, CGUINotifyBroker.ENotifyBrokerMessage Message, std.dh* ManagerIds)
    {
        if (!*(bool*)((nint)p + 157) && bgg(p) == DecorationId)
        {
            if (Message == CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_MANAGER_CHANGED)
            {
                bea(p, ManagerIds);
            }
            else if (Message == CGUINotifyBroker.ENotifyBrokerMessage.ID_GUI_BORKER_MSG_SHAPE_CHANGED)
            {
                bdz(p, ManagerIds);
            }
        }
    }

    /// <summary>
    /// Returns the address of the operation embedded at offset 248 inside the manager, not a
    /// separate object, so it is valid only while the manager is alive.
    /// </summary>
    internal static CMeasureStatOperation* bfc(CMeasureResultPaneManager* p)
    {
        return (CMeasureStatOperation*)((nint)p + 248);
    }

    /// <summary>
    /// The flag at 240 marks a pending refresh. bfj runs only when it is set, and the flag is
    /// cleared either way, so a second call does nothing until something sets the flag again.
    /// </summary>
    internal static void bff(CMeasureResultPaneManager* p, CGridBaseOutputCtrl* Grid)
    {
        if (*(bool*)((nint)p + 240))
        {
            bfj(p, Grid);
        }
        *(bool*)((nint)p + 240) = false;
    }

    internal static void bfn(CStrArray* p)
    {
        bjn((std.dt*)p);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bfs(CMeasureResultPaneManager* p)
    {
        return *(bool*)((nint)p + 156);
    }

    /// <summary>
    /// When the sender has a row in the collection dataset, the row is marked disconnected and the
    /// bdp grid is rebuilt with bfj. When it has no row, nothing changes.
    /// </summary>
    internal static void bfx(CMeasureResultPaneManager* p, CDecorationManager* Sender)
    {
        DataStore.MeasureData.ImagesRow imagesRow = cdh(GetCollectionDataSetManager(), Sender);
        if (imagesRow != null)
        {
            imagesRow.ImgUniqueID = DataStore.MeasureData.ImagesRow.UniqueID_Disconnected;
            bfj(p, bdp(p));
        }
    }

    /// <summary>
    /// bge and bgf read the stored ids at 416 and 420 whatever the flag at 157 holds, unlike bgi
    /// and bgj.
    /// </summary>
    internal static int bge(CMeasureResultPaneManager* p)
    {
        return *(int*)((nint)p + 416);
    }

    internal static int bgf(CMeasureResultPaneManager* p)
    {
        return *(int*)((nint)p + 420);
    }

    /// <summary>
    /// Looks up the current row in the windows dataset, then looks up the image manager by that
    /// row's unique id, and returns the int at offset 84 of that manager. It returns -1 when either
    /// the row or the manager is missing.
    /// </summary>
    internal static int bgg(CMeasureResultPaneManager* p)
    {
        DataStore.MeasureData.ImagesRow imagesRow = ceb(GetWindowsDataSetManager());
        if (imagesRow != null)
        {
            CImageManager* ptr = (CImageManager*)cuq((uint)imagesRow.ImgUniqueID);
            if (ptr != null)
            {
                return *(int*)((nint)ptr + 84);
            }
        }
        return -1;
    }

    /// <summary>
    /// While the flag at 157 is set, bgi returns the stored value at 416 instead of the live bgg
    /// lookup. bgj does the same with 420 and bgh.
    /// </summary>
    internal static int bgi(CMeasureResultPaneManager* p)
    {
        if (*(bool*)((nint)p + 157))
        {
            return *(int*)((nint)p + 416);
        }
        return bgg(p);
    }

    internal static int bgj(CMeasureResultPaneManager* p)
    {
        if (*(bool*)((nint)p + 157))
        {
            return *(int*)((nint)p + 420);
        }
        return bgh(p);
    }

    /// <summary>
    /// Clears the member at offset 152 with bgp and then runs cvc on it, in that order.
    /// </summary>
    internal static void bgo(std.dm* p)
    {
        std.dm* p2 = (std.dm*)((nint)p + 152);
        bgp(p2);
        cvc((std.gd*)p2);
    }

    internal static void bgr(std.dp* p)
    {
        cmt((std.gg*)p);
    }

    /// <summary>
    /// Returns true at the first row that is not marked disconnected. An empty table, or one in
    /// which every row is disconnected, gives false. Unlike bdu, this loop does not skip null rows.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bgu(CMeasureResultPaneManager* p)
    {
        IEnumerator<DataStore.MeasureData.ImagesRow> enumerator = cdw(GetCollectionDataSetManager()).GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.ImgUniqueID != DataStore.MeasureData.ImagesRow.UniqueID_Disconnected)
                {
                    return true;
                }
            }
            return false;
        }
        finally
        {
            enumerator?.Dispose();
        }
    }

    /// <summary>
    /// Counts the UTF-16 units before the terminating zero and passes the pointer and that count to
    /// bln. For "abc" the scan steps 3 times, so 6 bytes &gt;&gt; 1 gives 3. An empty string gives
    /// 0 without scanning.
    /// </summary>
    internal static std.dq* bgv(std.dq* p, char* _Ptr)
    {
        uint _Count;
        if (*(ushort*)_Ptr == 0)
        {
            _Count = 0u;
        }
        else
        {
            char* ptr = _Ptr;
            do
            {
                ptr = (char*)((nint)ptr + 2);
            }
            while (*(short*)ptr != 0);
            _Count = (uint)(int)((nint)ptr - (nint)_Ptr >> 1);
        }
        return bln(p, _Ptr, _Count);
    }

    internal static void bgy(std.dt* p)
    {
        bjn(p);
    }

    /// <summary>
    /// Builds an iterator that holds the container's begin pointer.
    /// </summary>
    internal static std.dw* bha(std.dv* p, std.dw* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    internal static void bhb(std.dx* p)
    {
        bjp(p);
    }

    internal static void bhc(std.ea* p)
    {
        bjs(p);
    }

    internal static void bhd(std.eb* p)
    {
        bjt(p);
    }

    internal static void bhe(std.ec* p)
    {
        bjv(p);
    }

    internal static void bhf(std.ed* p)
    {
        bjw(p);
    }

    /// <summary>
    /// Zeroes both words first so that bor starts from an empty pointer and control pair.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static std.cz* bhg(std.cz* p, std.cz* _Other)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        bor((std.gk*)p, (std.gk*)_Other);
        return p;
    }

    /// <summary>
    /// Hands the control word at offset 4 to bbx only when it is non-zero, so an empty object
    /// releases nothing.
    /// </summary>
    internal static void bhi(std.cz* p)
    {
        if (*(int*)((nint)p + 4) != 0)
        {
            bbx((uint)(*(int*)((nint)p + 4)));
        }
    }

    internal static void bhk(std.eg* p)
    {
        bjz((std.gk*)p);
    }

    /// <summary>
    /// Appends a copy of *_Val, where each element is 68 bytes. If _Val points inside this vector,
    /// its index is taken before bke may grow the buffer, and the source is re-found from the new
    /// begin. For example, with begin 1000 and _Val at 1136, the index is 2, and the source becomes
    /// newBegin + 136. The end pointer advances only after bfq succeeds. If bfq throws, the
    /// placement delete runs, the exception is rethrown, and the size stays the same.
    /// </summary>
    internal static void bhn(std.dl* p, COperation.SConfigTextEntry* _Val)
    {
        uint end = (uint)(*(int*)((nint)p + 4));
        if ((uint)(int)_Val < end && (uint)(*(int*)p) <= (uint)(int)_Val)
        {
            nint index = ((nint)_Val - *(int*)p) / 68;
            if ((int)end == *(int*)((nint)p + 8))
            {
                bke(p, 1u);
            }
            COperation.SConfigTextEntry* ptr = (COperation.SConfigTextEntry*)(index * 68 + *(int*)p);
            COperation.SConfigTextEntry* ptr2;
            COperation.SConfigTextEntry* intPtr = (ptr2 = (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
            try
            {
                if (ptr2 != null)
                {
                    bfq(ptr2, ptr);
                    intPtr = null;
                }
            }
            catch
            {
                delete(intPtr, ptr2);
                throw;
            }
            *(int*)((nint)p + 4) += 68;
            return;
        }
        // When _Val is outside the buffer, the vector is grown first if it is full (end equals
        // capacity-end), and then *_Val is copied into the old end slot.
        if ((int)end == *(int*)((nint)p + 8))
        {
            bke(p, 1u);
        }
        COperation.SConfigTextEntry* ptr3;
        COperation.SConfigTextEntry* intPtr2 = (ptr3 = (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
        try
        {
            if (ptr3 != null)
            {
                bfq(ptr3, _Val);
                intPtr2 = null;
            }
        }
        catch
        {
            delete(intPtr2, ptr3);
            throw;
        }
        *(int*)((nint)p + 4) += 68;
    }

    internal static void bho(std.dl* p)
    {
        bkf(p);
    }

    /// <summary>
    /// bhp wraps the begin pointer at offset 0 and bhq wraps the end pointer at offset 4.
    /// </summary>
    internal static std.bc* bhp(std.dl* p, std.bc* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    internal static std.bc* bhq(std.dl* p, std.bc* s)
    {
        *(int*)s = *(int*)((nint)p + 4);
        return s;
    }

    /// <summary>
    /// Same append logic as bhn: the element index is saved before growing, and the end pointer is
    /// advanced by 68 only after the copy succeeds.
    /// </summary>
    internal static void dby(std.dl* p, COperation.SConfigTextEntry* _Val)
    {
        uint end = (uint)(*(int*)((nint)p + 4));
        if ((uint)(int)_Val < end && (uint)(*(int*)p) <= (uint)(int)_Val)
        {
            nint index = ((nint)_Val - *(int*)p) / 68;
            if ((int)end == *(int*)((nint)p + 8))
            {
                bke(p, 1u);
            }
            COperation.SConfigTextEntry* ptr = (COperation.SConfigTextEntry*)(index * 68 + *(int*)p);
            COperation.SConfigTextEntry* ptr2;
            COperation.SConfigTextEntry* intPtr = (ptr2 = (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
            try
            {
                if (ptr2 != null)
                {
                    bfq(ptr2, ptr);
                    intPtr = null;
                }
            }
            catch
            {
                delete(intPtr, ptr2);
                throw;
            }
            *(int*)((nint)p + 4) += 68;
            return;
        }
        if ((int)end == *(int*)((nint)p + 8))
        {
            bke(p, 1u);
        }
        COperation.SConfigTextEntry* ptr3;
        COperation.SConfigTextEntry* intPtr2 = (ptr3 = (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
        try
        {
            if (ptr3 != null)
            {
                bfq(ptr3, _Val);
                intPtr2 = null;
            }
        }
        catch
        {
            delete(intPtr2, ptr3);
            throw;
        }
        *(int*)((nint)p + 4) += 68;
    }

    /// <summary>
    /// Destroys every element but keeps the buffer, because only end is reset to begin, so the
    /// capacity stays the same for later appends.
    /// </summary>
    internal static void bhr(std.dl* p)
    {
        cvb((std._Container_base0*)p);
        bkd(p, (COperation.SConfigTextEntry*)(*(int*)p), (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
        *(int*)((nint)p + 4) = *(int*)p;
    }

    internal static void bhs(std.dg* p)
    {
        bkh(p);
    }

    /// <summary>
    /// Appends a copy of a 4-byte pointer element. When _Val lies in the vector's own storage, its
    /// index, (address - begin) &gt;&gt; 2, is computed before bkg may reallocate, so the value is
    /// read from the new buffer.
    /// </summary>
    internal static void bht(std.dg* p, CDecorationManager** _Val)
    {
        uint end = (uint)(*(int*)((nint)p + 4));
        if ((uint)(int)_Val < end && (uint)(*(int*)p) <= (uint)(int)_Val)
        {
            nint index = ((nint)_Val - *(int*)p) >> 2;
            if ((int)end == *(int*)((nint)p + 8))
            {
                bkg(p, 1u);
            }
            CDecorationManager** ptr = (CDecorationManager**)(index * 4 + *(int*)p);
            CDecorationManager** ptr2;
            CDecorationManager** intPtr = (ptr2 = (CDecorationManager**)(*(int*)((nint)p + 4)));
            try
            {
                if (ptr2 != null)
                {
                    *(int*)ptr2 = *(int*)ptr;
                    intPtr = null;
                }
            }
            catch
            {
                delete(intPtr, ptr2);
                throw;
            }
            *(int*)((nint)p + 4) += 4;
            return;
        }
        if ((int)end == *(int*)((nint)p + 8))
        {
            bkg(p, 1u);
        }
        // The copy here is a plain 4-byte store, so no try block is needed before the end pointer
        // advances.
        CDecorationManager** ptr3;
        if ((ptr3 = (CDecorationManager**)(*(int*)((nint)p + 4))) != null)
        {
            *(int*)ptr3 = *(int*)_Val;
        }
        *(int*)((nint)p + 4) += 4;
    }

    internal static void bhu(std.em* p)
    {
        bkk(p);
    }

    internal static void bhx(std.er* p)
    {
        bkn(p);
    }

    /// <summary>
    /// Does nothing on self-assignment. Otherwise bks frees p's own buffer before bko takes
    /// _Right's pointers, since bko overwrites them without freeing.
    /// </summary>
    internal static std.ev* bhy(std.ev* p, std.ev* _Right)
    {
        if (p != _Right)
        {
            bks(p);
            bko(p, _Right);
        }
        return p;
    }

    /// <summary>
    /// Same pattern as bht for int elements: index = (address - begin) &gt;&gt; 2 is saved before
    /// bkr may grow the buffer.
    /// </summary>
    internal static void bhz(std.ev* p, int* _Val)
    {
        uint end = (uint)(*(int*)((nint)p + 4));
        if ((uint)(int)_Val < end && (uint)(*(int*)p) <= (uint)(int)_Val)
        {
            nint index = ((nint)_Val - *(int*)p) >> 2;
            if ((int)end == *(int*)((nint)p + 8))
            {
                bkr(p, 1u);
            }
            int* ptr = (int*)(index * 4 + *(int*)p);
            int* ptr2;
            int* intPtr = (ptr2 = (int*)(*(int*)((nint)p + 4)));
            try
            {
                if (ptr2 != null)
                {
                    *ptr2 = *ptr;
                    intPtr = null;
                }
            }
            catch
            {
                delete(intPtr, ptr2);
                throw;
            }
            *(int*)((nint)p + 4) += 4;
            return;
        }
        if ((int)end == *(int*)((nint)p + 8))
        {
            bkr(p, 1u);
        }
        int* ptr3;
        int* intPtr2 = (ptr3 = (int*)(*(int*)((nint)p + 4)));
        try
        {
            if (ptr3 != null)
            {
                *ptr3 = *_Val;
                intPtr2 = null;
            }
        }
        catch
        {
            delete(intPtr2, ptr3);
            throw;
        }
        *(int*)((nint)p + 4) += 4;
    }

    internal static void bia(std.ev* p)
    {
        bks(p);
    }

    internal static void bid(std.df* p)
    {
        bku(p);
    }

    internal static std.br* bii(std.fc* p, std.br* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    internal static void bik(std.fd* p)
    {
        blc(p);
    }

    internal static std.fe* bil(std.fd* p, std.fe* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    internal static std.fe* bim(std.fd* p, std.fe* s)
    {
        *(int*)s = *(int*)((nint)p + 4);
        return s;
    }

    internal static void bin(std.fg* p)
    {
        bld(p);
    }

    internal static void bip(std.fl* p)
    {
        blg(p);
    }

    /// <summary>
    /// Destroys only the string member that starts at offset 4.
    /// </summary>
    internal static void bja(std.fu* p)
    {
        bvg((std.dq*)((nint)p + 4), true, 0u);
    }

    /// <summary>
    /// bjb through bjg free the block whose address is in the first word and do not clear it, so a
    /// second call would free the same block again.
    /// </summary>
    internal static void bjb(std.fv* p)
    {
        delete((void*)(*(int*)p));
    }

    internal static void bje(std.fx* p)
    {
        delete((void*)(*(int*)p));
    }

    internal static void bjf(std.fy* p)
    {
        delete((void*)(*(int*)p));
    }

    internal static void bjg(std.fz* p)
    {
        delete((void*)(*(int*)p));
    }

    /// <summary>
    /// Records in offset 76 whether the buffer was set up for an opened file (_Which equals
    /// _Openfl) and clears the flag at 70. It then resets the base with cls before storing the
    /// file, the value of ahr, and a zero at 80, 72 and 64.
    /// </summary>
    internal static void bjk(std.dr* p, _iobuf* _File, std.dr._Initfl _Which)
    {
        *(bool*)((nint)p + 76) = _Which == std.dr._Initfl._Openfl;
        *(bool*)((nint)p + 70) = false;
        cls((std.ds*)p);
        *(int*)((nint)p + 80) = (int)_File;
        *(int*)((nint)p + 72) = ahr;
        *(int*)((nint)p + 64) = 0;
    }

    /// <summary>
    /// Acts only when the pointer from cln equals the one-unit slot at offset 68 inside this
    /// object. In that case clo is given the saved pointer at 56 and the count at 60, with that
    /// count passed twice.
    /// </summary>
    internal static void bjm(std.dr* p)
    {
        if ((nint)cln((std.ds*)p) == (nint)p + 68)
        {
            int num = *(int*)((nint)p + 60);
            clo((std.ds*)p, (ushort*)(*(int*)((nint)p + 56)), num, num);
        }
    }

    /// <summary>
    /// Runs only when a buffer exists: it destroys each CStr with blo, frees the block, and nulls
    /// begin, end and capacity-end. This makes a second call a no-op. bjp, bjs, bjt, bjv, bkf, bkk
    /// and bkn follow the same steps for their own element types.
    /// </summary>
    internal static void bjn(std.dt* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            blo(p, (CStr*)(*(int*)p), (CStr*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bjp(std.dx* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            bls(p, (CParameter*)(*(int*)p), (CParameter*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// Iterators are equal exactly when they hold the same raw pointer. bla, blf, bli and blj
    /// compare the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bjq(std.bl* p, std.bl* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    /// <summary>
    /// Takes _Right's three pointers and then zeroes them, so destroying _Right afterwards frees
    /// nothing. Any buffer p held before is not freed here.
    /// </summary>
    internal static void bjr(std.ea* p, std.ea* _Right)
    {
        cmd((std._Container_base0*)p, (std._Container_base0*)_Right);
        *(int*)p = *(int*)_Right;
        *(int*)((nint)p + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)p + 8) = *(int*)((nint)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    internal static void bjs(std.ea* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            blt(p, (SParameterGroup*)(*(int*)p), (SParameterGroup*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bjt(std.eb* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            blu(p, (CParameterOutput*)(*(int*)p), (CParameterOutput*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bju(std.ec* p, std.ec* _Right)
    {
        cmd((std._Container_base0*)p, (std._Container_base0*)_Right);
        *(int*)p = *(int*)_Right;
        *(int*)((nint)p + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)p + 8) = *(int*)((nint)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    internal static void bjv(std.ec* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            blv(p, (SParameterOutputGroup*)(*(int*)p), (SParameterOutputGroup*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// p starts empty and then swaps pointers with _Right and takes its control word. _Right ends
    /// holding p's zeroed pointer and a null control word. When p and _Right are the same object,
    /// the result is simply empty.
    /// </summary>
    internal static std.gk* bjx(std.gk* p, std.gk* _Right)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        if (p != _Right)
        {
            *(int*)((nint)p + 4) = *(int*)((nint)_Right + 4);
            *(int*)((nint)_Right + 4) = 0;
            CRootAdmin* ptr = (CRootAdmin*)(*(int*)p);
            *(int*)p = *(int*)_Right;
            *(int*)_Right = (int)ptr;
        }
        return p;
    }

    /// <summary>
    /// Releases the control word at offset 4 through bbx only when it is non-zero.
    /// </summary>
    internal static void bjy(std.gk* p)
    {
        if (*(int*)((nint)p + 4) != 0)
        {
            bbx((uint)(*(int*)((nint)p + 4)));
        }
    }

    /// <summary>
    /// Destroys the 68-byte entries from _First up to but not including _Last with bfp. It needs
    /// _Last to be _First plus a whole number of elements, because the loop only stops when the
    /// pointers are equal. An empty range is skipped by the first test.
    /// </summary>
    internal static void bkd(std.dl* p, COperation.SConfigTextEntry* _First, COperation.SConfigTextEntry* _Last)
    {
        COperation.SConfigTextEntry* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                bfp(ptr);
                ptr = (COperation.SConfigTextEntry*)((nint)ptr + 68);
            }
            while (ptr != _Last);
        }
    }

    internal static void bkf(std.dl* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            bkd(p, (COperation.SConfigTextEntry*)(*(int*)p), (COperation.SConfigTextEntry*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// The elements are raw pointers, so the buffer is freed without destroying any element.
    /// </summary>
    internal static void bkh(std.dg* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// Builds an iterator from the raw element pointer. The container argument is ignored, as it is
    /// in bme and bmf.
    /// </summary>
    internal static std.ai* bki(std.ai* p, CDecorationManager** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)p = (int)_Parg;
        return p;
    }

    internal static void bkk(std.em* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            blz(p, (SImageInfo*)(*(int*)p), (SImageInfo*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static std.gs* bkl(std.eo* p, std.gs* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    internal static void bkm(std.er* p, std.er* _Right)
    {
        cmd((std._Container_base0*)p, (std._Container_base0*)_Right);
        *(int*)p = *(int*)_Right;
        *(int*)((nint)p + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)p + 8) = *(int*)((nint)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    internal static void bkn(std.er* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            bmc(p, (SClassificationGroup*)(*(int*)p), (SClassificationGroup*)(*(int*)((nint)p + 4)));
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bko(std.ev* p, std.ev* _Right)
    {
        cmd((std._Container_base0*)p, (std._Container_base0*)_Right);
        *(int*)p = *(int*)_Right;
        *(int*)((nint)p + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)p + 8) = *(int*)((nint)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    /// <summary>
    /// Returns the capacity in 4-byte elements from capacity-end minus begin. For example, 40 bytes
    /// &gt;&gt; 2 gives 10. An unallocated vector gives 0.
    /// </summary>
    internal static uint bkp(std.ev* p)
    {
        return (uint)((*(int*)((nint)p + 8) - *(int*)p) >> 2);
    }

    /// <summary>
    /// Frees the int buffer without a per-element step and nulls all three pointers, so bhy can
    /// safely call bko right after it.
    /// </summary>
    internal static void bks(std.ev* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bku(std.df* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// Clears both words and then sets the first one to the result of bnv. The _Parg and _Al
    /// arguments are not used.
    /// </summary>
    internal static std.fc* bkw(std.fc* p, std.gw* _Parg, std.gx* _Al)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)p = bnv((std.ha*)p);
        return p;
    }

    /// <summary>
    /// Returns s without writing anything into it.
    /// </summary>
    internal static std.hb* bkz(std.hb* p, std.hb* s)
    {
        return s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bla(std.br* p, std.br* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    internal static void blc(std.fd* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    internal static void bld(std.fg* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool blf(std.bu* p, std.bu* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    internal static std.hj* blh(std.hi* p, std.hj* s)
    {
        *(int*)s = *(int*)p;
        return s;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool bli(std.bo* p, std.bo* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool blj(std.bs* p, std.bs* _Right)
    {
        return *(int*)p == *(int*)_Right;
    }

    internal static void bll(std.hq* p)
    {
        delete((void*)(*(int*)p));
    }

    internal static void blm(std.hl* p)
    {
        delete((void*)(*(int*)p));
    }

    /// <summary>
    /// Steps through the range in 24-byte CStr elements and destroys each string with bvg(true, 0).
    /// </summary>
    internal static void blo(std.dt* p, CStr* _First, CStr* _Last)
    {
        CStr* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                bvg((std.dq*)ptr, true, 0u);
                ptr = (CStr*)((nint)ptr + 24);
            }
            while (ptr != _Last);
        }
    }

    /// <summary>
    /// The element strides in these range destroyers are 144 bytes for CParameter, 56 for
    /// SParameterGroup, 248 for CParameterOutput, 56 for SParameterOutputGroup, 32 for SImageInfo
    /// and 40 for SClassificationGroup. Each stride must match the element size used by the
    /// matching vector.
    /// </summary>
    internal static void bls(std.dx* p, CParameter* _First, CParameter* _Last)
    {
        CParameter* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                cll(ptr);
                ptr = (CParameter*)((nint)ptr + 144);
            }
            while (ptr != _Last);
        }
    }

    internal static void blt(std.ea* p, SParameterGroup* _First, SParameterGroup* _Last)
    {
        SParameterGroup* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                clv(ptr);
                ptr = (SParameterGroup*)((nint)ptr + 56);
            }
            while (ptr != _Last);
        }
    }

    internal static void blu(std.eb* p, CParameterOutput* _First, CParameterOutput* _Last)
    {
        CParameterOutput* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                clw(ptr);
                ptr = (CParameterOutput*)((nint)ptr + 248);
            }
            while (ptr != _Last);
        }
    }

    internal static void blv(std.ec* p, SParameterOutputGroup* _First, SParameterOutputGroup* _Last)
    {
        SParameterOutputGroup* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                clx(ptr);
                ptr = (SParameterOutputGroup*)((nint)ptr + 56);
            }
            while (ptr != _Last);
        }
    }

    /// <summary>
    /// Frees the buffer of a vector whose elements need no destruction and nulls its three
    /// pointers.
    /// </summary>
    internal static void blw(std.gn* p)
    {
        if (*(int*)p != 0)
        {
            cvb((std._Container_base0*)p);
            delete((void*)(*(int*)p));
            *(int*)p = 0;
            *(int*)((nint)p + 4) = 0;
            *(int*)((nint)p + 8) = 0;
        }
    }

    /// <summary>
    /// Each 32-byte SImageInfo is destroyed by running bvg on the string at its start.
    /// </summary>
    internal static void blz(std.em* p, SImageInfo* _First, SImageInfo* _Last)
    {
        SImageInfo* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                bvg((std.dq*)ptr, true, 0u);
                ptr = (SImageInfo*)((nint)ptr + 32);
            }
            while (ptr != _Last);
        }
    }

    /// <summary>
    /// Calls cly on each 40-byte classification group until the pointer reaches _Last.
    /// </summary>
    internal static void bmc(std.er* p, SClassificationGroup* _First, SClassificationGroup* _Last)
    {
        SClassificationGroup* ptr = _First;
        if (_First != _Last)
        {
            do
            {
                cly(ptr);
                ptr = (SClassificationGroup*)((nint)ptr + 40);
            }
            while (ptr != _Last);
        }
    }

    internal static std.ca* bme(std.ca* p, int* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)p = (int)_Parg;
        return p;
    }

    internal static std.bq* bmf(std.bq* p, SMeasureResultColumnInfo* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)p = (int)_Parg;
        return p;
    }
}
