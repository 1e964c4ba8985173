/*
 * Connects native roughness-pane handlers to a managed RoughnessPane view and manages a GCHandle
 * that holds a BuyNow object. Most handlers find the view through bzl on the value at offset 916
 * plus 4, and do nothing when the result is not a RoughnessPane. The file also holds low-level
 * helpers that work on raw offsets. These cover wide string objects that keep short text inline
 * and longer text on the heap, recursive tree teardown, VARIANT and reference-counted BSTR
 * wrappers, in-place rotation of 68-byte config entries, and chunked archive transfer of
 * row-pointer arrays.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using WpfControls;

namespace Spip;

// The roughness pane and Buy Now bridges, with the COM, wide string, tree, rotation and archive
// helpers.
internal partial class Module1
{
	/// <summary>
	/// Builds a one-word iterator by storing the node pointer in it; the list argument is never
	/// read. bml, bmm, bmq, bmr, bms, bmx, bnq and bnr use the same pattern.
	/// </summary>
	internal static unsafe std.gv* bmg(std.gv* p, std.go* _Pnode, std.gp* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	/// <summary>
	/// Zeroes both words first so the object is in a defined state, then stores the node that bnv
	/// returns in the first word.
	/// </summary>
	internal static unsafe std.fy* bmj(std.fy* p, std.gw* tag, std.gx* _Al)
	{
		*(int*)p = 0;
		*(int*)((byte*)p + 4) = 0;
		*(int*)p = (int)bnv((std.ha*)p);
		return p;
	}

	internal static unsafe void bmk(std.ha* p, std.gz* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe std.hd* bml(std.hd* p, std.gz* _Pnode, std.hc* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	internal static unsafe std.ff* bmm(std.ff* p, CGridBaseResultRow** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)p = (int)_Parg;
		return p;
	}

	internal static unsafe void bmp(std.hf* p, std.he* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe std.hh* bmq(std.hh* p, std.he* _Pnode, std.hg* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	internal static unsafe std.bd* bmr(std.bd* p, COperation.SConfigTextEntry* _Parg, std._Container_base0* _Pvector)
	{
		*(int*)p = (int)_Parg;
		return p;
	}

	internal static unsafe std.bm* bms(std.bm* p, CParameter* _Parg, std._Container_base0* _Pvector)
	{
		*(int*)p = (int)_Parg;
		return p;
	}

	/// <summary>
	/// Tears down a subtree. It recurses into the child at offset 8, steps to the child at offset
	/// 0, and frees the current node, repeating until it reaches a node whose byte at offset 13 is
	/// nonzero. That byte marks the end of a branch, so the loop stops there without freeing it.
	/// </summary>
	internal static unsafe void bmw(std.dv* p, std.gi* _Rootnode)
	{
		std.gi* _Node = _Rootnode;
		if (*((sbyte*)_Rootnode + 13) == 0)
		{
			do
			{
				bmw(p, *(std.gi**)((byte*)_Node + 8));
				_Node = *(std.gi**)_Node;
				// The string inside the node value, at node offset 20, is released through bvg
				// before the node memory is deleted; otherwise its heap buffer would leak.
				std.gi* _Reinstate = (std.gi*)((byte*)_Rootnode + 16);
				std.gi* _Val = (std.gi*)((byte*)_Reinstate + 4);
				bvg((std.dq*)_Val, true, 0U);
				delete((void*)_Rootnode);
				_Rootnode = _Node;
			} while (*((sbyte*)_Node + 13) == 0);
		}
	}

	internal static unsafe std.ck* bmx(std.ck* p, std.gi* _Pnode, std.gj* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	/// <summary>
	/// Ignores the container and returns cmb's comparison of the two GUIDs.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bmz(std.gw* p, _GUID* _Left, _GUID* _Right)
	{
		return cmb(_Left, _Right);
	}

	internal static unsafe void bna(std.fc* p, std.gz* _Rootnode)
	{
		std.gz* _Node = _Rootnode;
		if (*((sbyte*)_Rootnode + 13) == 0)
		{
			do
			{
				bna(p, *(std.gz**)((byte*)_Node + 8));
				_Node = *(std.gz**)_Node;
				delete((void*)_Rootnode);
				_Rootnode = _Node;
			} while (*((sbyte*)_Node + 13) == 0);
		}
	}

	internal static unsafe void bnf(std.hx* p, std.hk* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe void bnl(std.fk* p, std.he* _Rootnode)
	{
		std.he* _Node = _Rootnode;
		if (*((sbyte*)_Rootnode + 13) == 0)
		{
			do
			{
				bnl(p, *(std.he**)((byte*)_Node + 8));
				_Node = *(std.he**)_Node;
				delete((void*)_Rootnode);
				_Rootnode = _Node;
			} while (*((sbyte*)_Node + 13) == 0);
		}
	}

	internal static unsafe std.hs* bnp(std.hs* p, std.hw* _Al)
	{
		*(int*)p = 0;
		*(int*)((byte*)p + 4) = 0;
		*(int*)p = (int)bob((std.hx*)p);
		return p;
	}

	internal static unsafe std.hn* bnq(std.hn* p, std.gt* _Pnode, std.ht* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	internal static unsafe std.hp* bnr(std.hp* p, std.hk* _Pnode, std.hy* _Plist)
	{
		*(int*)p = (int)_Pnode;
		return p;
	}

	/// <summary>
	/// Passes the vector to cvb, then sets the second word equal to the first, so the vector reads
	/// as empty.
	/// </summary>
	internal static unsafe void bnt(std.gn* p)
	{
		cvb((std._Container_base0*)p);
		*(int*)((byte*)p + 4) = *(int*)p;
	}

	internal static unsafe void bnx(std.hi* p, std.hk* _Rootnode)
	{
		std.hk* _Node = _Rootnode;
		if (*((sbyte*)_Rootnode + 13) == 0)
		{
			do
			{
				bnx(p, *(std.hk**)((byte*)_Node + 8));
				_Node = *(std.hk**)_Node;
				delete((void*)_Rootnode);
				_Rootnode = _Node;
			} while (*((sbyte*)_Node + 13) == 0);
		}
	}

	/// <summary>
	/// A zero first word means nothing is held. Otherwise the value and the field at offset 4 go to
	/// brb; bof, bog, boj, bok, bpq, bpr and bps do the same with their own release helpers.
	/// </summary>
	internal static unsafe void boe(dd* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brb(_Ptr, (std.el*)((byte*)p + 4));
		}
	}

	internal static unsafe void bof(de* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brc(_Ptr, (std.et*)((byte*)p + 4));
		}
	}

	internal static unsafe void bog(dc* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brd(_Ptr, (std.eu*)((byte*)p + 4));
		}
	}

	internal static unsafe void boj(da* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			bre(_Ptr, (std.ew*)((byte*)p + 4));
		}
	}

	internal static unsafe void bok(db* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brf(_Ptr, (std.ex*)((byte*)p + 4));
		}
	}

	internal static unsafe void bos(std.oe* value)
	{
	}

	/// <summary>
	/// Treats the range as 8-byte elements and reads a handle from offset 4 of each, calling bbx
	/// only for nonzero handles. The loop ends when the handle slot, minus 4, reaches _Last.
	/// </summary>
	internal static unsafe void bov(std.cz* _First, std.cz* _Last, std.hv* _Al)
	{
		if (_First != _Last)
		{
			std.cz* ptr = (std.cz*)((byte*)_First + 4);
			do
			{
				uint handle = (uint)*(int*)ptr;
				if (handle != 0U)
				{
					bbx(handle);
				}
				ptr = (std.cz*)((byte*)ptr + 8);
			} while ((byte*)ptr - 4 != (byte*)_Last);
		}
	}

	internal static unsafe std.gz* bow(uint _Count, std.gz* hint)
	{
		void* result = null;
		if (_Count != 0U)
		{
			if (_Count <= 134217727U)
			{
				result = @new(_Count * 32U);
			}
			if (result == null)
			{
				cvk();
				return null;
			}
		}
		return (std.gz*)result;
	}

	internal static unsafe std.hk* box(uint _Count, std.hk* hint)
	{
		void* result = null;
		if (_Count != 0U)
		{
			if (_Count <= 134217727U)
			{
				result = @new(_Count * 32U);
			}
			if (result == null)
			{
				cvk();
				return null;
			}
		}
		return (std.hk*)result;
	}

	/// <summary>
	/// Changes capacity only when the new capacity can still hold the current length and differs
	/// from the present one. After bvb succeeds, the saved length is restored and a terminating
	/// zero is written after it.
	/// </summary>
	internal static unsafe void boy(std.dq* p, uint _Newcap)
	{
		uint length = (uint)*(int*)((byte*)p + 16);
		if (length <= _Newcap && *(int*)((byte*)p + 20) != (int)_Newcap)
		{
			if (bvb(p, _Newcap, true))
			{
				*(int*)((byte*)p + 16) = (int)length;
				char* ptr;
				// A capacity of 8 or more at offset 20 means the first word points to a heap
				// buffer; below that, the characters sit inline starting at p.
				if (8U <= (uint)*(int*)((byte*)p + 20))
				{
					ptr = (char*)*(uint*)p;
				}
				else
				{
					ptr = (char*)p;
				}
				*(short*)((byte*)ptr + length * 2U) = 0;
			}
		}
	}

	internal static unsafe void bpb(std.jd* p)
	{
		delete(*(void**)p);
	}

	internal static unsafe void bpc(std.je* p)
	{
		delete(*(void**)p);
	}

	/// <summary>
	/// Swaps the first two words of the two containers after cmd has handled their bases; the order
	/// of the two swaps does not matter.
	/// </summary>
	internal static unsafe void bpn(std.hi* p, std.hi* _Right)
	{
		cmd((std._Container_base0*)p, (std._Container_base0*)_Right);
		std.hk* tmp = *(std.hk**)p;
		*(std.hk**)p = *(std.hk**)_Right;
		*(std.hk**)_Right = tmp;
		uint temp = (uint)*(int*)((byte*)p + 4);
		*(int*)((byte*)p + 4) = *(int*)((byte*)_Right + 4);
		*(int*)((byte*)_Right + 4) = (int)temp;
	}

	internal static unsafe void bpo(std.gk* p, std.gk* _Other)
	{
		bpo(p, *(int*)_Other, *(int*)((byte*)_Other + 4));
	}

	internal static unsafe void bpq(dc* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brd(_Ptr, (std.eu*)((byte*)p + 4));
		}
	}

	internal static unsafe void bpr(da* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			bre(_Ptr, (std.ew*)((byte*)p + 4));
		}
	}

	internal static unsafe void bps(db* p)
	{
		uint _Ptr = (uint)*(int*)p;
		if (_Ptr != 0U)
		{
			brf(_Ptr, (std.ex*)((byte*)p + 4));
		}
	}

	/// <summary>
	/// Frees a single node the same way bmw does: first the string at node offset 20, then the
	/// node.
	/// </summary>
	internal static unsafe void bqr(std.dv* p, std.gi* _Newnode)
	{
		std.gi* _Val = (std.gi*)((byte*)_Newnode + 16);
		std.gi* _Val2 = (std.gi*)((byte*)_Val + 4);
		bvg((std.dq*)_Val2, true, 0U);
		delete((void*)_Newnode);
	}

	internal static unsafe void bqw(std.hi* p, std.hk* _Newnode)
	{
		delete((void*)_Newnode);
	}

	/// <summary>
	/// Rotates [_First, _Last) so that _Mid comes first, and returns where the old first entry now
	/// sits. Example: with 6 entries and _Mid at index 2, the result is _First plus 4 entries.
	/// </summary>
	internal static unsafe COperation.SConfigTextEntry* brg(COperation.SConfigTextEntry* _First, COperation.SConfigTextEntry* _Mid, COperation.SConfigTextEntry* _Last)
	{
		if (_First != _Mid && _Mid != _Last)
		{
			btd(_First, _Mid, _Last, null, null);
		}
		return (COperation.SConfigTextEntry*)(((byte*)_Last - (byte*)_Mid) / 68 * 68 + (byte*)_First);
	}

	internal static unsafe COperation.SConfigTextEntry* bse(std.bc _First, std.bc _Last, COperation.SConfigTextEntry* _Dest, std.gq* _Al)
	{
		std._Nonscalar_ptr_iterator_tag _Ptr = default(std._Nonscalar_ptr_iterator_tag);
		return btc(_First, _Last, _Dest, _Al, _Ptr);
	}

	/// <summary>
	/// Rotates in place by following cycles. The gcd of the entry count and the shift gives the
	/// number of cycles, and each slot in a cycle is handed to bte together with the slot shift
	/// entries ahead. Example: with count 6 and shift 2, the gcd is 2, and the cycles start at
	/// index 2 (visiting 2, 4, 0) and at index 1 (visiting 1, 3, 5).
	/// </summary>
	internal static unsafe void btd(COperation.SConfigTextEntry* _First, COperation.SConfigTextEntry* _Mid, COperation.SConfigTextEntry* _Last, int* distanceTag, COperation.SConfigTextEntry* valueTag)
	{
		int shift = (int)(((byte*)_Mid - (byte*)_First) / 68);
		int count = (int)(((byte*)_Last - (byte*)_First) / 68);
		int gcd = count;
		int divisor = shift;
		if (shift != 0)
		{
			int remainder;
			do
			{
				remainder = gcd % divisor;
				gcd = divisor;
				divisor = remainder;
			} while (remainder != 0);
		}
		// A shift of zero leaves the gcd equal to count, so nothing is moved.
		if (gcd < count && 0 < gcd)
		{
			uint shiftBytes = (uint)(shift * 68);
			COperation.SConfigTextEntry* ptr = (COperation.SConfigTextEntry*)((byte*)_First + gcd * 68);
			do
			{
				COperation.SConfigTextEntry* left = ptr;
				COperation.SConfigTextEntry* right;
				if ((byte*)ptr + shiftBytes != (byte*)_Last)
				{
					right = (COperation.SConfigTextEntry*)((byte*)ptr + shiftBytes);
				}
				else
				{
					right = _First;
				}
				COperation.SConfigTextEntry* ptr2 = right;
				do
				{
					bte(left, ptr2);
					left = ptr2;
					int remaining = (int)(((byte*)_Last - (byte*)ptr2) / 68);
					COperation.SConfigTextEntry* right2;
					// The next slot is shift entries ahead, wrapping to the front when fewer than
					// shift entries remain before _Last.
					if (shift < remaining)
					{
						right2 = (COperation.SConfigTextEntry*)((byte*)ptr2 + shiftBytes);
					}
					else
					{
						right2 = (COperation.SConfigTextEntry*)((byte*)_First + (shift - remaining) * 68);
					}
					ptr2 = right2;
				} while (ptr2 != ptr);
				// The next cycle starts one entry earlier. The cycles starting at indices gcd down
				// to 1 together cover every residue class.
				gcd = gcd - 1;
				ptr = (COperation.SConfigTextEntry*)((byte*)ptr - 68);
			} while (gcd > 0);
		}
	}

	/// <summary>
	/// Copies an entry field by field: strings at offsets 0 and 24, a byte at 48, an int at 52, and
	/// the object at 56 through btg. These fields make up the 68-byte stride used by the rotation
	/// helpers.
	/// </summary>
	internal static unsafe COperation.SConfigTextEntry* btf(COperation.SConfigTextEntry* p, COperation.SConfigTextEntry* source)
	{
		bvc((std.dq*)p, (std.dq*)source);
		bvc((std.dq*)((byte*)p + 24), (std.dq*)((byte*)source + 24));
		*((byte*)p + 48) = *((byte*)source + 48);
		*(int*)((byte*)p + 52) = *(int*)((byte*)source + 52);
		btg((std.dl*)((byte*)p + 56), (std.dl*)((byte*)source + 56));
		return p;
	}

	internal static unsafe COperation.SConfigTextEntry* bth(COperation.SConfigTextEntry* _First, COperation.SConfigTextEntry* _Last, COperation.SConfigTextEntry* _Dest, std.gq* _Al)
	{
		std._Nonscalar_ptr_iterator_tag _Ptr = default(std._Nonscalar_ptr_iterator_tag);
		return bti(_First, _Last, _Dest, _Al, _Ptr);
	}

	/// <summary>
	/// Moves one string into another. An inline source is copied byte for byte; a heap source hands
	/// over its pointer and has its first word zeroed. Size and capacity are then copied and the
	/// source is reset through bvg.
	/// </summary>
	internal static unsafe void btj(std.dq* p, std.dq* _Right)
	{
		if ((uint)*(int*)((byte*)_Right + 20) < 8U)
		{
			// Copies size plus 1 characters so the terminator comes along; a size of 3 moves 8
			// bytes.
			uint num = (uint)(*(int*)((byte*)_Right + 16) + 1);
			if (num != 0U)
			{
				memmove((void*)p, (void*)_Right, num << 1);
			}
		}
		else
		{
			char** ptr = (char**)p;
			bool flag = false;
			try
			{
				if (p != null)
				{
					*(int*)p = *(int*)_Right;
				}
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					delete((void*)ptr, (void*)p);
				}
			}
			*(int*)_Right = 0;
		}
		*(int*)((byte*)p + 16) = *(int*)((byte*)_Right + 16);
		*(int*)((byte*)p + 20) = *(int*)((byte*)_Right + 20);
		bvg(_Right, false, 0U);
	}

	internal static unsafe void btq(std.of* value)
	{
	}

	internal static unsafe void btw(std.nl* p)
	{
		btv(p, true, 0U);
	}

	internal static unsafe void bub(std.runtime_error* p)
	{
		cvh((std.exception*)p);
	}

	internal static unsafe CWinApp* AfxGetApp()
	{
		return *(CWinApp**)((byte*)AfxGetModuleState() + 4);
	}

	/// <summary>
	/// Transfers nCount 4-byte row pointers in chunks. When bit 0 of the word at offset 24 is
	/// clear, each chunk goes to cpf; when it is set, cpg fills each chunk. A null array with a
	/// nonzero count raises an invalid-argument exception.
	/// </summary>
	internal static unsafe void bui(CArchive* ar, CBCGPGridRow** pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		uint remaining = (uint)nCount;
		if ((*(int*)((byte*)ar + 24) & 1) == 0)
		{
			CBCGPGridRow** ptr = pElements;
			while (remaining > 0U)
			{
				uint chunk;
				// A chunk is capped at 536870911 elements so that chunk times 4 (2147483644) fits
				// in 32 bits. For example, 5 elements form one 20-byte chunk.
				if (536870911U <= remaining)
				{
					chunk = 536870911U;
				}
				else
				{
					chunk = remaining;
				}
				cpf(ar, (void*)ptr, chunk << 2);
				remaining -= chunk;
				ptr = (CBCGPGridRow**)((byte*)ptr + (chunk << 2));
			}
		}
		else
		{
			CBCGPGridRow** ptr2 = pElements;
			while (remaining > 0U)
			{
				uint chunk;
				if (536870911U <= remaining)
				{
					chunk = 536870911U;
				}
				else
				{
					chunk = remaining;
				}
				uint byteCount = chunk << 2;
				// If cpg returns fewer bytes than asked for, the loop raises an archive exception
				// and stops.
				if (cpg(ar, (void*)ptr2, byteCount) != byteCount)
				{
					AfxThrowArchiveException(3, 0);
					break;
				}
				remaining -= chunk;
				ptr2 = (CBCGPGridRow**)((byte*)ptr2 + byteCount);
			}
		}
	}

	internal static unsafe void bum(ib* p)
	{
		ib.CNode* _Pnode = *(ib.CNode**)((byte*)p + 4);
		if (_Pnode != null)
		{
			do
			{
				_Pnode = *(ib.CNode**)_Pnode;
			} while (_Pnode != null);
		}
		*(int*)((byte*)p + 12) = 0;
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 8) = 0;
		*(int*)((byte*)p + 4) = 0;
		// Zeroes the counts and pointers at offsets 4 to 16, then passes the value at offset 20 to
		// cpi before zeroing it.
		cpi(*(int*)((byte*)p + 20));
		*(int*)((byte*)p + 20) = 0;
	}

	/// <summary>
	/// Only types 3, 10 and 11 pass the check; any other type goes to _com_issue_error.
	/// </summary>
	internal static unsafe _variant_t* buo(_variant_t* p, int lSrc, ushort vtSrc)
	{
		switch (vtSrc)
		{
		case 3:
		case 10:
		case 11:
			break;
		default:
			_com_issue_error(-2147024809);
			break;
		}
		if (vtSrc == 10)
		{
			*(short*)p = 10;
			*(int*)((byte*)p + 8) = lSrc;
		}
		else if (vtSrc == 11)
		{
			*(short*)p = 11;
			// Type 11 stores -1 for any nonzero input. For zero, ~(-1) gives 0.
			int variantBool = -1;
			if (lSrc == 0)
			{
				variantBool = ~variantBool;
			}
			*(short*)((byte*)p + 8) = (short)variantBool;
		}
		else
		{
			*(short*)p = 3;
			*(int*)((byte*)p + 8) = lSrc;
		}
		return p;
	}

	/// <summary>
	/// Compares the GUIDs byte by byte over all 16 bytes and returns 1 only when every byte
	/// matches; the first unequal byte leads to 0. The counter num goes down from 16, and reaching
	/// 1 means all 16 bytes have matched.
	/// </summary>
	internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		byte b = *(byte*)rguid1;
		if (b >= *(byte*)rguid2)
		{
			uint num = 16U;
			_GUID* ptr = rguid2;
			byte b2 = *(byte*)rguid2;
			int num2 = (int)((byte*)rguid1 - (byte*)rguid2);
			while (b <= b2)
			{
				if (num == 1U)
				{
					return 1;
				}
				num -= 1U;
				ptr = (_GUID*)((byte*)ptr + 1);
				b = *((byte*)ptr + num2);
				b2 = *(byte*)ptr;
				if (b < b2)
				{
					return 0;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Types 5 and 7 keep their type tag and only the double is overwritten. Any other type is
	/// cleared with VariantClear and retagged as 5 first.
	/// </summary>
	internal static unsafe _variant_t* bup(_variant_t* p, double dblSrc)
	{
		ushort vt = *(ushort*)p;
		if (vt != 5)
		{
			if (vt != 7)
			{
				int hr = VariantClear((tagVARIANT*)p);
				if (0 > hr)
				{
					_com_issue_error(hr);
				}
				*(short*)p = 5;
			}
		}
		*(double*)((byte*)p + 8) = dblSrc;
		return p;
	}

	/// <summary>
	/// Always clears the variant and tags it 8. A null pSrc stores a zero pointer; if
	/// SysAllocString fails for non-null text, the failure goes to _com_issue_error.
	/// </summary>
	internal static unsafe _variant_t* bup(_variant_t* p, char* pSrc)
	{
		int hr = VariantClear((tagVARIANT*)p);
		if (0 > hr)
		{
			_com_issue_error(hr);
		}
		*(short*)p = 8;
		if (pSrc != null)
		{
			char* ptr = SysAllocString(pSrc);
			*(char**)((byte*)p + 8) = ptr;
			if (ptr == null)
			{
				_com_issue_error(-2147024882);
			}
		}
		else
		{
			*(int*)((byte*)p + 8) = 0;
		}
		return p;
	}

	/// <summary>
	/// Releases both buffers, the wide one through SysFreeString and the one at offset 4 through
	/// cvl. It zeroes each pointer, so a second call does nothing.
	/// </summary>
	internal static unsafe void buq(_bstr_t.Data_t* p)
	{
		uint bstr = (uint)*(int*)p;
		if (bstr != 0U)
		{
			SysFreeString(bstr);
			*(int*)p = 0;
		}
		uint narrow = (uint)*(int*)((byte*)p + 4);
		if (narrow != 0U)
		{
			cvl(narrow);
			*(int*)((byte*)p + 4) = 0;
		}
	}

	/// <summary>
	/// Decrements the shared reference count at offset 8 with an interlocked operation. The object
	/// that reaches zero frees its buffers and itself, and the new count is returned.
	/// </summary>
	internal static unsafe uint bur(_bstr_t.Data_t* p)
	{
		uint count = (uint)InterlockedDecrement((int*)((byte*)p + 8));
		if (count == 0U && p != null)
		{
			buq(p);
			delete((void*)p);
		}
		return count;
	}

	internal static unsafe void bus(_bstr_t* p)
	{
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)p;
		if (data != null)
		{
			bur(data);
			*(int*)p = 0;
		}
	}

	internal static unsafe void but(_bstr_t* p)
	{
		_bstr_t.Data_t* data = *(_bstr_t.Data_t**)p;
		if (data != null)
		{
			bur(data);
			*(int*)p = 0;
		}
	}

	/// <summary>
	/// Creates shared data with a reference count of 1 and an empty slot at offset 4. A null s is
	/// allowed and leaves a null BSTR; an allocation failure is reported through _com_issue_error.
	/// </summary>
	internal static unsafe _bstr_t* buu(_bstr_t* p, char* s)
	{
		_bstr_t.Data_t* ptr = (_bstr_t.Data_t*)@new(12U);
		bool flag = false;
		_bstr_t.Data_t* result;
		try
		{
			if (ptr != null)
			{
				*(int*)((byte*)ptr + 4) = 0;
				*(int*)((byte*)ptr + 8) = 1;
				char* ptr2 = SysAllocString(s);
				*(char**)ptr = ptr2;
				if (ptr2 == null && s != null)
				{
					_com_issue_error(-2147024882);
				}
				result = ptr;
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				delete((void*)ptr);
			}
		}
		*(_bstr_t.Data_t**)p = result;
		if (result == null)
		{
			_com_issue_error(-2147024882);
		}
		return p;
	}

	/// <summary>
	/// Types 3 and 10 take the int in place, and type 11 converts it to -1 or 0. Any other type is
	/// cleared and becomes type 3.
	/// </summary>
	internal static unsafe _variant_t* bup(_variant_t* p, int lSrc)
	{
		ushort vt = *(ushort*)p;
		if (vt == 3)
		{
			*(int*)((byte*)p + 8) = lSrc;
		}
		else if (vt == 10)
		{
			*(int*)((byte*)p + 8) = lSrc;
		}
		else
		{
			if (vt == 11)
			{
				int variantBool = -1;
				if (lSrc == 0)
				{
					variantBool = ~variantBool;
				}
				*(short*)((byte*)p + 8) = (short)variantBool;
			}
			else
			{
				int hr = VariantClear((tagVARIANT*)p);
				if (0 > hr)
				{
					_com_issue_error(hr);
				}
				*(short*)p = 3;
				*(int*)((byte*)p + 8) = lSrc;
			}
		}
		return p;
	}

	internal static unsafe void buv(_variant_t* p)
	{
		VariantClear((tagVARIANT*)p);
	}

	/// <summary>
	/// VariantInit runs first so that VariantCopy sees an empty destination rather than leftover
	/// memory.
	/// </summary>
	[SpecialName]
	internal static unsafe _variant_t* buo(_variant_t* p, _variant_t* varSrc)
	{
		VariantInit((tagVARIANT*)p);
		int hr = VariantCopy((tagVARIANT*)p, (tagVARIANT*)varSrc);
		if (0 > hr)
		{
			_com_issue_error(hr);
		}
		return p;
	}

	/// <summary>
	/// Starts the string as empty and inline by zeroing size and capacity and calling bvg, then
	/// copies all of _Right through bux.
	/// </summary>
	[SpecialName]
	internal static unsafe std.dq* buw(std.dq* p, std.dq* _Right)
	{
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 20) = 0;
		bvg(p, false, 0U);
		bux(p, _Right, 0U, uint.MaxValue);
		return p;
	}

	internal static unsafe std.dq* buw(std.dq* p, char* _Ptr)
	{
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 20) = 0;
		bvg(p, false, 0U);
		uint _Count;
		// Counts characters up to the terminator; for "ab", _End stops two past _Ptr and _Count is
		// 2.
		if (*_Ptr == '\0')
		{
			_Count = 0U;
		}
		else
		{
			char* _End = _Ptr;
			do
			{
				_End++;
			} while (*_End != '\0');
			_Count = (uint)(_End - _Ptr);
		}
		bux(p, _Ptr, _Count);
		return p;
	}

	internal static unsafe CStr* buy(CStr* p, char* _Ptr)
	{
		buw((std.dq*)p, _Ptr);
		return p;
	}

	internal static unsafe void delete(void* pointer, void* place)
	{
	}

	/// <summary>
	/// The self-check stops a string from being assigned onto itself.
	/// </summary>
	internal static unsafe std.dq* bvc(std.dq* p, std.dq* _Right)
	{
		if (p != _Right)
		{
			bux(p, _Right, 0U, uint.MaxValue);
		}
		return p;
	}

	internal static unsafe void bvd(CStr* p)
	{
		bvg((std.dq*)p, true, 0U);
	}

	internal static unsafe std.dq* buw(std.dq* p)
	{
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 20) = 0;
		bvg(p, false, 0U);
		return p;
	}

	internal static unsafe void bve(std.oc* p, char** _Ptr)
	{
	}

	/// <summary>
	/// Sets the size without checking capacity, so the caller must keep _Newsize within the buffer;
	/// a terminating zero is written at that index.
	/// </summary>
	internal static unsafe void bvf(std.dq* p, uint _Newsize)
	{
		*(int*)((byte*)p + 16) = (int)_Newsize;
		char* ptr;
		if (8U <= (uint)*(int*)((byte*)p + 20))
		{
			ptr = (char*)*(uint*)p;
		}
		else
		{
			ptr = (char*)p;
		}
		*(short*)((byte*)ptr + _Newsize * 2U) = 0;
	}

	internal static unsafe void bvh(std.dq* p)
	{
		bvg(p, true, 0U);
	}

	internal static unsafe void bvi(void* p)
	{
		delete(p);
	}

	internal static unsafe void bvj(CObject* p)
	{
	}

	/// <summary>
	/// The HRESULT -2147024882 becomes an MFC memory exception; any other value becomes an OLE
	/// exception.
	/// </summary>
	internal static void bvk(int hr)
	{
		if (hr == -2147024882)
		{
			AfxThrowMemoryException();
		}
		AfxThrowOleException(hr);
	}

	internal static void OnBuy()
	{
		ShowLicenseDialog();
	}

	/// <summary>
	/// Allocates a GCHandle with no target and stores it in the first word. bvu must set the target
	/// before bvv or bvw can return a BuyNow, and bvt frees the handle and zeroes the word.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static unsafe oh* bvs(oh* p)
	{
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)p = (int)handle.ToPointer();
		return p;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void bvt(oh* p)
	{
		((GCHandle)new IntPtr(*(int*)p)).Free();
		*(int*)p = 0;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe oh* bvu(oh* p, BuyNow t)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)p);
		handle.Target = t;
		return p;
	}

	[SecuritySafeCritical]
	internal static unsafe BuyNow bvv(oh* p)
	{
		return (BuyNow)((GCHandle)new IntPtr(*(int*)p)).Target;
	}

	[SecuritySafeCritical]
	internal static unsafe BuyNow bvw(oh* p)
	{
		return (BuyNow)((GCHandle)new IntPtr(*(int*)p)).Target;
	}

	/// <summary>
	/// Marks message 135 as handled and returns 135; for any other message it returns 0 and leaves
	/// handled unchanged.
	/// </summary>
	internal static IntPtr bvx(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
	{
		if (msg == 135)
		{
			handled = true;
			return new IntPtr(135);
		}
		return new IntPtr(0);
	}

	/// <summary>
	/// Registers bvz with _atexit_m so it runs when the module shuts down.
	/// </summary>
	internal static unsafe void bvy()
	{
		_atexit_m(&bvz);
	}

	internal static unsafe void bwc(CPaneToolBar* p)
	{
		czd((CBCGPToolBar*)p);
	}

	internal static unsafe AFX_MSGMAP* bwe(CRoughnessPane* p)
	{
		return bwf();
	}

	internal static unsafe void bwg(CRoughnessPane* p)
	{
		czc(GetRoughnessManager(), 0);
	}

	internal static unsafe void bwh(CRoughnessPane* p)
	{
		czb(GetRoughnessManager());
	}

	/// <summary>
	/// Converts czc's bool result to 1 or 0 for the native caller.
	/// </summary>
	internal static unsafe int bwi(CRoughnessPane* p, uint id)
	{
		return czc(GetRoughnessManager(), (int)id) ? 1 : 0;
	}

	internal static unsafe void bwl(CRoughnessPane* p)
	{
	}

	/// <summary>
	/// Returns false when no managed pane is attached; otherwise it returns whatever PreviewF1
	/// reports.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool bwn(CRoughnessPane* p)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null == pane)
		{
			return false;
		}
		return pane.PreviewF1();
	}

	internal static unsafe void bwo(CRoughnessPane* p, uint nType, int cx, int cy)
	{
		cyq((CDockingPane*)p, nType, cx, cy);
	}

	/// <summary>
	/// Always returns 1, whether or not a managed pane handled the help request.
	/// </summary>
	internal static unsafe int bww(CRoughnessPane* p, tagHELPINFO* pHelpInfo)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.HandleHelp();
		}
		return 1;
	}

	internal static unsafe void bxh(CRoughnessOperation.SSPIPLegacyConfiguration* p)
	{
		cva((COperation.SConfiguration*)p);
	}

	internal static unsafe void bxj(CRoughnessOperation.SPlugInsConfiguration* p)
	{
		cva((COperation.SConfiguration*)p);
	}

	internal static unsafe void bxm(CRoughnessOperation.SCommonConfiguration* p)
	{
		cva((COperation.SConfiguration*)p);
	}

	/// <summary>
	/// Passes the text, x range and unit to the view as profile data.
	/// </summary>
	internal static unsafe void bxy(CRoughnessPane* p, ATL.dk* text, float xRange, ATL.dk* xUnit)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.SetInputData(new string(cvn((ATL.ny*)text)), xRange, new string(cvn((ATL.ny*)xUnit)), RoughnessPane.DataCtx.EDataType.EProfileData);
		}
	}

	/// <summary>
	/// Passes image data with a zero range and an empty unit, since images have no x axis.
	/// </summary>
	internal static unsafe void bxz(CRoughnessPane* p, ATL.dk* text)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.SetInputData(new string(cvn((ATL.ny*)text)), 0.0, "", RoughnessPane.DataCtx.EDataType.EImageData);
		}
	}

	/// <summary>
	/// Copies the operation result into the view's local properties.
	/// </summary>
	internal static unsafe void bya(CRoughnessPane* p, [MarshalAs(UnmanagedType.U1)] bool success)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.TheDataContext.LocalProperties.OperationSuccess = success;
		}
	}

	internal static unsafe void byb(CRoughnessPane* p)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			// Clears the view's input by sending empty text with the ENoData data type.
			pane.SetInputData("", 0.0, "", RoughnessPane.DataCtx.EDataType.ENoData);
		}
	}

	internal static unsafe void byd(CRoughnessPane* p, [MarshalAs(UnmanagedType.U1)] bool IsValid)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.TheDataContext.LocalProperties.ConfigurationIsValid = IsValid;
		}
	}

	/// <summary>
	/// The active-window flag comes from cvu, which checks pWnd against the roughness manager.
	/// </summary>
	internal static unsafe void byi(CRoughnessPane* p, CCompatMDIChildWnd* pWnd)
	{
		RoughnessPane pane = bzl(*(int*)((byte*)p + 916) + 4) as RoughnessPane;
		if (null != pane)
		{
			pane.TheDataContext.LocalProperties.IsActiveWindowValid = cvu(GetRoughnessManager(), pWnd);
		}
	}

	/// <summary>
	/// Skips self-assignment; otherwise it clears the target with bjn and then copies from _Right
	/// with byq.
	/// </summary>
	internal static unsafe std.dt* byj(std.dt* p, std.dt* _Right)
	{
		if (p != _Right)
		{
			bjn(p);
			byq(p, _Right);
		}
		return p;
	}

	internal static unsafe void byl(std.pd* p)
	{
		byt(p);
	}

	internal static unsafe void byo(std.pl* p)
	{
		delete(*(void**)p);
	}
}
