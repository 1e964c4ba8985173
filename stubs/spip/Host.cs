// Stand-in for the host's functions that Module1 calls and neither half holds: the C runtime and
// STL, MFC and the grid toolkit, Win32 and OLE, and the application's own native classes. Each is
// written from its call sites. Where a job's result passes through one, it does that work: windows
// remember their redraw state and invalidations, BSTRs and VARIANTs are real, MFC throws raise
// exceptions, archives read and write a byte stream. Pointers are 32-bit ints, as Module1 keeps
// them, and all memory comes from LowHeap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Spip
{
    /// <summary>MFC's CArchiveException, raised by AfxThrowArchiveException.</summary>
    internal class CArchiveException : Exception
    {
        public CArchiveException(int cause) : base("Archive exception " + cause) { Cause = cause; }
        public int Cause { get; }
    }

    /// <summary>MFC's CInvalidArgException.</summary>
    internal class CInvalidArgException : ArgumentException { }

    /// <summary>MFC's CMemoryException.</summary>
    internal class CMemoryException : OutOfMemoryException { }

    /// <summary>MFC's COleException, carrying the HRESULT.</summary>
    internal class COleException : Exception
    {
        public COleException(int scode) : base("OLE exception " + scode) { HResult = scode; }
    }

    /// <summary>The _com_error that _com_issue_error raises.</summary>
    internal class _com_error : Exception
    {
        public _com_error(int hr) : base("COM error " + hr) { HResult = hr; }
    }

    /// <summary>The application's data-set managers: each hands out a MeasureData.</summary>
    internal class DataSetManager
    {
        public DataStore.MeasureData Data { get; } = new DataStore.MeasureData();

        /// <summary>The row of the active window (windows manager only).</summary>
        public DataStore.MeasureData.ImagesRow ActiveRow { get; set; }
    }

    /// <summary>The application's roughness manager, a plain stand-in: the roughness engine is not here.</summary>
    internal class RoughnessManager { }

    internal unsafe partial class Module1
    {
        // ---- Runtime library and heap ----

        internal static void* @new(uint size)
        {
            return LowHeap.Allocate(size);
        }

        internal static void delete(void* pointer)
        {
            LowHeap.Free(pointer);
        }

        internal static void memmove(void* destination, void* source, uint count)
        {
            Buffer.MemoryCopy(source, destination, count, count);
        }

        /// <summary>Registers a function the host runs when it exits; nothing exits here.</summary>
        internal static int _atexit_m(delegate*<void> function)
        {
            return 0;
        }

        /// <summary>Static destructors the host registers at exit.</summary>
        internal static void bvz() { }
        internal static void bci() { }

        /// <summary>The C runtime's std::_Stinit value used by file buffers.</summary>
        internal static int ahr;

        internal static int InterlockedDecrement(int* value)
        {
            return Interlocked.Decrement(ref *value);
        }

        /// <summary>std::_Xbad_alloc.</summary>
        internal static void cvk()
        {
            throw new OutOfMemoryException();
        }

        // ---- MFC ----

        private static void* moduleState;

        internal static void* AfxGetModuleState()
        {
            if (moduleState == null)
            {
                moduleState = @new(8);
                *(int*)moduleState = 0;
                *(int*)((byte*)moduleState + 4) = 0;
            }
            return moduleState;
        }

        internal static void AfxThrowArchiveException(int cause, int archiveName)
        {
            throw new CArchiveException(cause);
        }

        internal static void AfxThrowInvalidArgException()
        {
            throw new CInvalidArgException();
        }

        internal static void AfxThrowMemoryException()
        {
            throw new CMemoryException();
        }

        internal static void AfxThrowOleException(int scode)
        {
            throw new COleException(scode);
        }

        private static AFX_MSGMAP* dockingPaneMessageMap;

        /// <summary>The base class's message map (CDockingPane::GetThisMessageMap).</summary>
        internal static AFX_MSGMAP* bwf()
        {
            if (dockingPaneMessageMap == null)
                dockingPaneMessageMap = (AFX_MSGMAP*)@new(8);
            return dockingPaneMessageMap;
        }

        internal static void cyq(CDockingPane* p, uint nType, int cx, int cy) { }
        internal static void czd(CBCGPToolBar* p) { }

        /// <summary>Archives: the loading flag is bit 0 at offset 24; the bytes live in a stream.</summary>
        private static readonly Dictionary<IntPtr, MemoryStream> archives = new Dictionary<IntPtr, MemoryStream>();

        internal static CArchive* NewArchive(bool loading, byte[] data)
        {
            var archive = (CArchive*)@new(28);
            *(int*)((byte*)archive + 24) = loading ? 1 : 0;
            archives[(IntPtr)archive] = data == null ? new MemoryStream() : new MemoryStream(data);
            return archive;
        }

        internal static byte[] ArchiveBytes(CArchive* archive)
        {
            return archives[(IntPtr)archive].ToArray();
        }

        /// <summary>CArchive::Write.</summary>
        internal static void cpf(CArchive* ar, void* buffer, uint count)
        {
            var bytes = new byte[count];
            Marshal.Copy((IntPtr)buffer, bytes, 0, (int)count);
            archives[(IntPtr)ar].Write(bytes, 0, (int)count);
        }

        /// <summary>CArchive::Read: the bytes read, fewer at the end of the stream.</summary>
        internal static uint cpg(CArchive* ar, void* buffer, uint count)
        {
            var bytes = new byte[count];
            int read = archives[(IntPtr)ar].Read(bytes, 0, (int)count);
            Marshal.Copy(bytes, 0, (IntPtr)buffer, read);
            return (uint)read;
        }

        /// <summary>CPlex::FreeDataChain: each block starts with the next one.</summary>
        internal static void cpi(int blocks)
        {
            while (blocks != 0)
            {
                int next = *(int*)blocks;
                delete((void*)blocks);
                blocks = next;
            }
        }

        // ---- Win32 windows ----

        internal class Window
        {
            public bool Redraw = true;
            public int Invalidations;
        }

        internal static readonly Dictionary<int, Window> windows = new Dictionary<int, Window>();

        internal static Window GetWindow(int hwnd)
        {
            Window window;
            if (!windows.TryGetValue(hwnd, out window))
                windows[hwnd] = window = new Window();
            return window;
        }

        /// <summary>Only WM_SETREDRAW (11) changes anything: it switches redraw on or off.</summary>
        internal static int SendMessageW(int hwnd, uint message, uint wParam, int lParam)
        {
            if (message == 11)
                GetWindow(hwnd).Redraw = wParam != 0;
            return 0;
        }

        /// <summary>An invalidation counts only while the window draws.</summary>
        internal static int InvalidateRect(int hwnd, void* rect, int erase)
        {
            Window window = GetWindow(hwnd);
            if (window.Redraw)
                window.Invalidations++;
            return 1;
        }

        // ---- OLE: BSTR and VARIANT ----

        /// <summary>A BSTR: the byte length in front of the characters, then a terminator.</summary>
        internal static char* SysAllocString(char* source)
        {
            if (source == null)
                return null;
            int length = 0;
            while (source[length] != '\0')
                length++;
            byte* block = (byte*)@new((uint)(4 + length * 2 + 2));
            if (block == null)
                return null;
            *(int*)block = length * 2;
            char* text = (char*)(block + 4);
            Buffer.MemoryCopy(source, text, length * 2, length * 2);
            text[length] = '\0';
            return text;
        }

        internal static void SysFreeString(uint bstr)
        {
            if (bstr != 0)
                delete((byte*)bstr - 4);
        }

        internal static void VariantInit(tagVARIANT* variant)
        {
            *(ushort*)variant = 0;
        }

        /// <summary>Frees a BSTR value and leaves VT_EMPTY.</summary>
        internal static int VariantClear(tagVARIANT* variant)
        {
            if (*(ushort*)variant == 8)
                SysFreeString(*(uint*)((byte*)variant + 8));
            *(ushort*)variant = 0;
            *(long*)((byte*)variant + 8) = 0;
            return 0;
        }

        /// <summary>Copies the 16 bytes, with a copy of its own for a BSTR value.</summary>
        internal static int VariantCopy(tagVARIANT* destination, tagVARIANT* source)
        {
            if (destination == source)
                return 0;
            VariantClear(destination);
            Buffer.MemoryCopy(source, destination, 16, 16);
            if (*(ushort*)source == 8 && *(uint*)((byte*)source + 8) != 0)
            {
                char* copy = SysAllocString((char*)*(uint*)((byte*)source + 8));
                if (copy == null)
                    return -2147024882;
                *(long*)((byte*)destination + 8) = (long)copy;
            }
            return 0;
        }

        internal static void _com_issue_error(int hr)
        {
            throw new _com_error(hr);
        }

        /// <summary>_bstr_t's narrow copy is freed with delete[].</summary>
        internal static void cvl(uint chars)
        {
            delete((void*)chars);
        }

        // ---- ATL CStringW ----

        /// <summary>CSimpleStringT::GetString: the first word points at the characters.</summary>
        internal static char* cvn(ATL.ny* text)
        {
            return (char*)*(uint*)text;
        }

        // ---- STL: std::wstring (text or buffer at 0, length at 16, capacity at 20) ----

        private static char* Chars(std.dq* p)
        {
            return 8u <= *(uint*)((byte*)p + 20) ? (char*)*(uint*)p : (char*)p;
        }

        /// <summary>_Tidy: frees a heap buffer (keeping newSize characters inline) and sets the length.</summary>
        internal static void bvg(std.dq* p, bool built, uint newSize)
        {
            if (built && 8u <= *(uint*)((byte*)p + 20))
            {
                char* heap = (char*)*(uint*)p;
                if (newSize > 0)
                    Buffer.MemoryCopy(heap, p, 16, newSize * 2);
                delete(heap);
            }
            *(int*)((byte*)p + 20) = 7;
            bvf(p, newSize);
        }

        /// <summary>_Grow: makes room for newSize characters, keeping the text; false for zero.</summary>
        internal static bool bvb(std.dq* p, uint newSize, bool trim)
        {
            uint capacity = *(uint*)((byte*)p + 20);
            uint length = *(uint*)((byte*)p + 16);
            if (capacity < newSize)
            {
                uint newCapacity = newSize | 7;
                if (capacity / 2 > newCapacity / 3)
                    newCapacity = capacity + capacity / 2;
                char* buffer = (char*)@new((newCapacity + 1) * 2);
                if (buffer == null)
                    cvk();
                Buffer.MemoryCopy(Chars(p), buffer, length * 2, length * 2);
                bvg(p, true, 0);
                *(uint*)p = (uint)buffer;
                *(int*)((byte*)p + 20) = (int)newCapacity;
                bvf(p, length);
            }
            else if (trim && newSize < 8)
            {
                bvg(p, true, Math.Min(newSize, length));
            }
            else if (newSize == 0)
            {
                bvf(p, 0);
            }
            return newSize > 0;
        }

        /// <summary>assign(const wchar_t*, count).</summary>
        internal static std.dq* bux(std.dq* p, char* text, uint count)
        {
            char* chars = Chars(p);
            uint length = *(uint*)((byte*)p + 16);
            if (text >= chars && text < chars + length)
                return bux(p, p, (uint)(text - chars), count);
            if (bvb(p, count, false))
            {
                Buffer.MemoryCopy(text, Chars(p), count * 2, count * 2);
                bvf(p, count);
            }
            return p;
        }

        /// <summary>assign(const wstring&amp;, offset, count).</summary>
        internal static std.dq* bux(std.dq* p, std.dq* right, uint offset, uint count)
        {
            uint rightLength = *(uint*)((byte*)right + 16);
            if (rightLength < offset)
                throw new ArgumentOutOfRangeException(nameof(offset), "invalid string position");
            uint taken = Math.Min(count, rightLength - offset);
            if (p == right)
            {
                char* chars = Chars(p);
                memmove(chars, chars + offset, taken * 2);
                bvf(p, taken);
            }
            else if (bvb(p, taken, false))
            {
                Buffer.MemoryCopy(Chars(right) + offset, Chars(p), taken * 2, taken * 2);
                bvf(p, taken);
            }
            return p;
        }

        /// <summary>operator=(const wchar_t*), given the length.</summary>
        internal static std.dq* bln(std.dq* p, char* text, uint count)
        {
            return bux(p, text, count);
        }

        /// <summary>std::string's _Tidy (text or buffer at 0, length at 16, capacity at 20).</summary>
        internal static void btv(std.nl* p, bool built, uint newSize)
        {
            if (built && 16u <= *(uint*)((byte*)p + 20))
            {
                byte* heap = (byte*)*(uint*)p;
                if (newSize > 0)
                    Buffer.MemoryCopy(heap, p, 16, newSize);
                delete(heap);
            }
            *(int*)((byte*)p + 20) = 15;
            *(int*)((byte*)p + 16) = (int)newSize;
            *((byte*)p + newSize) = 0;
        }

        // ---- STL: containers (first, last, end of storage as ints) ----

        /// <summary>_Orphan_all and _Swap_all: nothing to do without iterator debugging.</summary>
        internal static void cvb(std._Container_base0* p) { }
        internal static void cmd(std._Container_base0* p, std._Container_base0* right) { }

        /// <summary>_Reserve(count) of a vector whose elements are elementSize bytes.</summary>
        private static void Reserve(void* vector, uint count, uint elementSize)
        {
            uint first = *(uint*)vector, last = *(uint*)((byte*)vector + 4), end = *(uint*)((byte*)vector + 8);
            uint size = (last - first) / elementSize, capacity = (end - first) / elementSize;
            if (capacity - size >= count)
                return;
            uint newCapacity = Math.Max(capacity + capacity / 2, size + count);
            byte* block = (byte*)@new(newCapacity * elementSize);
            if (block == null)
                cvk();
            memmove(block, (void*)first, last - first);
            delete((void*)first);
            *(int*)vector = (int)block;
            *(int*)((byte*)vector + 4) = (int)(block + size * elementSize);
            *(int*)((byte*)vector + 8) = (int)(block + newCapacity * elementSize);
        }

        internal static void bke(std.dl* p, uint count) { Reserve(p, count, 68); }
        internal static void bkg(std.dg* p, uint count) { Reserve(p, count, 4); }
        internal static void bkr(std.ev* p, uint count) { Reserve(p, count, 4); }

        /// <summary>Allocator deallocate.</summary>
        internal static void brb(uint block, std.el* allocator) { delete((void*)block); }
        internal static void brc(uint block, std.et* allocator) { delete((void*)block); }
        internal static void brd(uint block, std.eu* allocator) { delete((void*)block); }
        internal static void bre(uint block, std.ew* allocator) { delete((void*)block); }
        internal static void brf(uint block, std.ex* allocator) { delete((void*)block); }

        /// <summary>_Buynode for a tree's head: linked to itself, black, marked as the sentinel.</summary>
        private static int HeadNode()
        {
            byte* node = (byte*)@new(32);
            if (node == null)
                cvk();
            *(int*)node = *(int*)(node + 4) = *(int*)(node + 8) = (int)node;
            *(node + 12) = 1;
            *(node + 13) = 1;
            return (int)node;
        }

        internal static int bnv(std.ha* p) { return HeadNode(); }
        internal static int bob(std.hx* p) { return HeadNode(); }

        /// <summary>std::less&lt;GUID&gt;: the bytes compared in order.</summary>
        internal static bool cmb(_GUID* left, _GUID* right)
        {
            for (int i = 0; i < 16; i++)
                if (((byte*)left)[i] != ((byte*)right)[i])
                    return ((byte*)left)[i] < ((byte*)right)[i];
            return false;
        }

        /// <summary>Configuration text entries (68 bytes): swapped and copied whole.</summary>
        internal static void bte(COperation.SConfigTextEntry* left, COperation.SConfigTextEntry* right)
        {
            byte* swap = stackalloc byte[68];
            memmove(swap, left, 68);
            memmove(left, right, 68);
            memmove(right, swap, 68);
        }

        internal static void bfq(COperation.SConfigTextEntry* destination, COperation.SConfigTextEntry* source)
        {
            memmove(destination, source, 68);
        }

        internal static void bfp(COperation.SConfigTextEntry* entry) { }

        internal static COperation.SConfigTextEntry* bti(COperation.SConfigTextEntry* first, COperation.SConfigTextEntry* last, COperation.SConfigTextEntry* destination, std.gq* allocator, std._Nonscalar_ptr_iterator_tag tag)
        {
            for (; first != last; first = (COperation.SConfigTextEntry*)((byte*)first + 68))
            {
                bfq(destination, first);
                destination = (COperation.SConfigTextEntry*)((byte*)destination + 68);
            }
            return destination;
        }

        internal static COperation.SConfigTextEntry* btc(std.bc first, std.bc last, COperation.SConfigTextEntry* destination, std.gq* allocator, std._Nonscalar_ptr_iterator_tag tag)
        {
            return bti((COperation.SConfigTextEntry*)*(uint*)&first, (COperation.SConfigTextEntry*)*(uint*)&last, destination, allocator, tag);
        }

        /// <summary>vector&lt;SConfigTextEntry&gt; assignment.</summary>
        internal static void btg(std.dl* p, std.dl* source)
        {
            if (p == source)
                return;
            bhr(p);
            for (uint entry = *(uint*)source; entry != *(uint*)((byte*)source + 4); entry += 68)
                dby(p, (COperation.SConfigTextEntry*)entry);
        }

        /// <summary>vector&lt;CStr&gt; assignment into an emptied vector.</summary>
        internal static void byq(std.dt* p, std.dt* right)
        {
            uint first = *(uint*)right, count = (*(uint*)((byte*)right + 4) - first) / 24;
            if (count == 0)
                return;
            byte* block = (byte*)@new(count * 24);
            if (block == null)
                cvk();
            for (uint i = 0; i < count; i++)
                bvc(buw((std.dq*)(block + i * 24)), (std.dq*)(first + i * 24));
            *(int*)p = (int)block;
            *(int*)((byte*)p + 4) = *(int*)((byte*)p + 8) = (int)(block + count * 24);
        }

        /// <summary>shared_ptr: the control block counts its uses at offset 4.</summary>
        internal static void bbx(uint controlBlock)
        {
            if (InterlockedDecrement((int*)(controlBlock + 4)) == 0)
                delete((void*)controlBlock);
        }

        internal static void bpo(std.gk* p, int pointer, int controlBlock)
        {
            if (controlBlock != 0)
                Interlocked.Increment(ref *(int*)(controlBlock + 4));
            bjy(p);
            *(int*)p = pointer;
            *(int*)((byte*)p + 4) = controlBlock;
        }

        internal static void bor(std.gk* p, std.gk* other)
        {
            bpo(p, *(int*)other, *(int*)((byte*)other + 4));
        }

        internal static void bjz(std.gk* p)
        {
            bjy(p);
        }

        /// <summary>basic_streambuf get area (first, next, end at 4, 8, 12).</summary>
        internal static void cls(std.ds* p)
        {
            clo(p, null, 0, 0);
        }

        internal static void* cln(std.ds* p)
        {
            return (void*)*(uint*)((byte*)p + 4);
        }

        internal static void clo(std.ds* p, ushort* first, int next, int end)
        {
            *(int*)((byte*)p + 4) = (int)first;
            *(int*)((byte*)p + 8) = next;
            *(int*)((byte*)p + 12) = end;
        }

        /// <summary>Destructors of members that own nothing here.</summary>
        internal static void bgp(std.dm* p) { }
        internal static void cvc(std.gd* p) { }
        internal static void cmt(std.gg* p) { }
        internal static void bjw(std.ed* p) { }
        internal static void blg(std.fl* p) { }
        internal static void byt(std.pd* p) { }
        internal static void cvh(std.exception* p) { }
        internal static void cva(COperation.SConfiguration* p) { }
        internal static void cll(CParameter* p) { }
        internal static void clv(SParameterGroup* p) { }
        internal static void clw(CParameterOutput* p) { }
        internal static void clx(SParameterOutputGroup* p) { }
        internal static void cly(SClassificationGroup* p) { }

        /// <summary>CUnit assignment (80 bytes).</summary>
        internal static void crd(CUnit* p, CUnit* source)
        {
            memmove(p, source, 80);
        }

        // ---- WPF hosting ----

        /// <summary>gcroot: the int at this address is a GCHandle.</summary>
        internal static object bzl(int handleSlot)
        {
            int handle = *(int*)handleSlot;
            return handle == 0 ? null : GCHandle.FromIntPtr(new IntPtr(handle)).Target;
        }

        // ---- The application's own classes ----

        private static readonly DataSetManager collectionDataSetManager = new DataSetManager();
        private static readonly DataSetManager windowsDataSetManager = new DataSetManager();
        private static readonly RoughnessManager roughnessManager = new RoughnessManager();

        internal static DataSetManager GetCollectionDataSetManager() { return collectionDataSetManager; }
        internal static DataSetManager GetWindowsDataSetManager() { return windowsDataSetManager; }
        internal static RoughnessManager GetRoughnessManager() { return roughnessManager; }

        internal static DataStore.MeasureData.ImagesDataTable cdw(DataSetManager manager)
        {
            return manager.Data.Images;
        }

        internal static DataStore.MeasureData.ImagesRow ceb(DataSetManager manager)
        {
            return manager.ActiveRow;
        }

        /// <summary>Open images: unique id to image manager, decoration manager to unique id.</summary>
        private static readonly Dictionary<uint, IntPtr> imageManagers = new Dictionary<uint, IntPtr>();
        private static readonly Dictionary<IntPtr, uint> decorationManagers = new Dictionary<IntPtr, uint>();

        /// <summary>
        /// Opens an image: its image manager (the decoration id at offset 84, a second one at 88)
        /// and its decoration manager, which notifications name as the sender.
        /// </summary>
        internal static CDecorationManager* OpenImage(uint uniqueId, int decorationId, int secondDecorationId)
        {
            byte* imageManager = (byte*)@new(92);
            *(int*)(imageManager + 84) = decorationId;
            *(int*)(imageManager + 88) = secondDecorationId;
            imageManagers[uniqueId] = (IntPtr)imageManager;
            var decorationManager = (CDecorationManager*)@new(4);
            decorationManagers[(IntPtr)decorationManager] = uniqueId;
            return decorationManager;
        }

        /// <summary>The image manager of a unique id, or null when no such image is open.</summary>
        internal static void* cuq(uint uniqueId)
        {
            IntPtr manager;
            return imageManagers.TryGetValue(uniqueId, out manager) ? (void*)manager : null;
        }

        /// <summary>The images row of the image whose decoration manager is the sender.</summary>
        internal static DataStore.MeasureData.ImagesRow cdh(DataSetManager manager, CDecorationManager* sender)
        {
            uint uniqueId;
            if (!decorationManagers.TryGetValue((IntPtr)sender, out uniqueId))
                return null;
            return manager.Data.Images.FirstOrDefault(row => (uint)row.ImgUniqueID == uniqueId);
        }

        /// <summary>The live second decoration id of the active window's image, or -1.</summary>
        internal static int bgh(CMeasureResultPaneManager* p)
        {
            DataStore.MeasureData.ImagesRow row = ceb(GetWindowsDataSetManager());
            void* imageManager = row == null ? null : cuq((uint)row.ImgUniqueID);
            return imageManager == null ? -1 : *(int*)((byte*)imageManager + 88);
        }

        /// <summary>
        /// The measure-result pane manager's grids (images grid at offset 164, results grid at
        /// 168); a grid control keeps its window handle at offset 32.
        /// </summary>
        internal static CGridBaseOutputCtrl* bdp(CMeasureResultPaneManager* p)
        {
            return (CGridBaseOutputCtrl*)*(uint*)((byte*)p + 164);
        }

        internal static CGridBaseOutputCtrl* bdq(CMeasureResultPaneManager* p)
        {
            return (CGridBaseOutputCtrl*)*(uint*)((byte*)p + 168);
        }

        /// <summary>Rows of each grid, and how often each was rebuilt.</summary>
        internal static readonly Dictionary<IntPtr, int> gridRows = new Dictionary<IntPtr, int>();
        internal static readonly Dictionary<IntPtr, int> gridRebuilds = new Dictionary<IntPtr, int>();

        /// <summary>Rebuilds a grid: one row for each image row.</summary>
        internal static void bfj(CMeasureResultPaneManager* p, CGridBaseOutputCtrl* grid)
        {
            gridRows[(IntPtr)grid] = cdw(GetCollectionDataSetManager()).Rows.Count;
            gridRebuilds.TryGetValue((IntPtr)grid, out int rebuilds);
            gridRebuilds[(IntPtr)grid] = rebuilds + 1;
        }

        /// <summary>CBCGPGridCtrl::GetRowCount.</summary>
        internal static int cre(CBCGPGridCtrl* grid, int includeHidden)
        {
            gridRows.TryGetValue((IntPtr)grid, out int rows);
            return rows;
        }

        /// <summary>Toolbar refreshes, by toolbar.</summary>
        internal static readonly Dictionary<int, int> toolbarRefreshes = new Dictionary<int, int>();

        internal static void ctj(int toolbar)
        {
            toolbarRefreshes.TryGetValue(toolbar, out int refreshes);
            toolbarRefreshes[toolbar] = refreshes + 1;
        }

        /// <summary>The pane manager's handlers of the two notifications it follows.</summary>
        internal static readonly List<string> notifications = new List<string>();

        internal static void bea(CMeasureResultPaneManager* p, std.dh* managerIds)
        {
            notifications.Add("manager changed");
        }

        internal static void bdz(CMeasureResultPaneManager* p, std.dh* managerIds)
        {
            notifications.Add("shape changed");
        }

        /// <summary>Roughness commands (0 is calculate) are taken as run; nothing computes them here.</summary>
        internal static bool czc(RoughnessManager manager, int command)
        {
            return true;
        }

        internal static void czb(RoughnessManager manager) { }

        internal static bool cvu(RoughnessManager manager, CCompatMDIChildWnd* window)
        {
            return window != null;
        }
    }
}
