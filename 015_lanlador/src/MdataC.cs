/*
 * Declares the managed side of a native object held in lanlador.dll, where every operation is a
 * protected static cdecl P/Invoke and MdataC itself only owns the native pointer. A subclass gets
 * that pointer either by building one from a Dtype through MdataC_new or by adopting a pointer it
 * already has, then passes m_hndl to these imports. Arguments cross over either as another
 * wrapper's HandleRef or as a raw void* address, and several exports are declared in both forms.
 * The finalizer hands the pointer to MdataC_delete, so a wrapper's lifetime decides when its
 * native object is freed.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {
    /// <summary>
    /// MdataC has no public members and only protected constructors, so code outside the class
    /// reaches these imports only by deriving from it.
    /// </summary>
    public class MdataC {
        /// <summary>
        /// Pairs the native pointer with this wrapper; passing a HandleRef to a P/Invoke keeps the
        /// wrapper from being collected, and so finalized, until that call returns. Being internal,
        /// it can also be handed to imports declared in other classes of the assembly.
        /// </summary>
        internal HandleRef m_hndl;

        /// <summary>
        /// lanlador.dll is loaded on the first call to any import, so a missing library or export
        /// shows up then as DllNotFoundException or EntryPointNotFoundException, not when the class
        /// is loaded. This one takes a Dtype's handle and returns the address the MdataC(Dtype)
        /// constructor stores.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_new(HandleRef t);

        /// <summary>
        /// Called only from the finalizer.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_delete(HandleRef self);

        /// <summary>
        /// Size, emptiness, equality, iselm, find and the check imports come back as uint rather
        /// than a marshalled bool, so any conversion is up to the derived class.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_size(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_empty(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_clear(HandleRef self);

        /// <summary>
        /// Three overloads share one export name: a HandleRef and a void* both travel as a
        /// pointer-sized argument, and C# picks the overload from the argument types, so the native
        /// side receives the same slot either way. The third overload puts the raw pointer in the
        /// first slot instead of the second.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_copy(HandleRef self, HandleRef m);

        /// <summary>
        /// A void* is passed as a bare address; if it points into managed memory the caller has to
        /// pin it, for instance with fixed, for the length of the call, since nothing in this class
        /// pins it.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void MdataC_copy(HandleRef self, void* m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void MdataC_copy(void* self, HandleRef m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_swap(HandleRef self, HandleRef m);

        /// <summary>
        /// Both positions are uint, so a C# int must be cast first and a negative one wraps, for
        /// example -1 becomes 4294967295; the int result is returned unchanged.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int MdataC_swap_elm(HandleRef self, uint pos1, uint pos2);

        /// <summary>
        /// Takes the other object only by handle, with no void* overload, unlike find and iselm.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_equal(HandleRef self, HandleRef m);

        /// <summary>
        /// Takes a Dtype handle like MdataC_new, but applies it to the existing object in self
        /// instead of returning a new pointer.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_redef(HandleRef self, HandleRef t);

        /// <summary>
        /// The size is a uint like every position and count here; the int result is passed through
        /// without interpretation.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int MdataC_resize(HandleRef self, uint size);

        /// <summary>
        /// Starts from the position given in start; the two overloads differ only in whether the
        /// element is given by handle or by raw address, following the same rules as copy.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_find(HandleRef self, HandleRef elm, uint start);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe uint MdataC_find(HandleRef self, void* elm, uint start);

        /// <summary>
        /// Same pair of argument forms as find, but with no start position.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_iselm(HandleRef self, HandleRef elm);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe uint MdataC_iselm(HandleRef self, void* elm);

        /// <summary>
        /// Unlike append, extend accepts only another object's handle.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_extend(HandleRef self, HandleRef m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void MdataC_append(HandleRef self, HandleRef elm);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void MdataC_append(HandleRef self, void* elm);

        /// <summary>
        /// This import and concat_elm, intersect, union and diff return an IntPtr instead of void;
        /// wrapping the result with the MdataC(IntPtr) constructor makes that new wrapper's
        /// finalizer call MdataC_delete on it.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_concat(HandleRef self, HandleRef m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_concat_elm(HandleRef self, HandleRef elm);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe IntPtr MdataC_concat_elm(HandleRef self, void* elm);

        /// <summary>
        /// intersect, union and diff, like concat, take only another object's handle, never a raw
        /// element address.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_intersect(HandleRef self, HandleRef m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_union(HandleRef self, HandleRef m);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_diff(HandleRef self, HandleRef m);

        /// <summary>
        /// get and set take the index as uint and the value either as a handle or as a raw buffer
        /// address; a void* buffer must stay pinned for the call, and the int result is returned
        /// unchanged.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int MdataC_get(HandleRef self, uint ind, HandleRef buf);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe int MdataC_get(HandleRef self, uint ind, void* buf);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int MdataC_set(HandleRef self, uint ind, HandleRef val);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe int MdataC_set(HandleRef self, uint ind, void* val);

        /// <summary>
        /// The d-prefixed imports take no arguments and each returns an IntPtr, one per name from
        /// Void to Image; a result can be wrapped with the internal Dtype(IntPtr) constructor and
        /// passed on through its m_hndl to MdataC_new or MdataC_redef.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dVoid();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dInt8();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dUint8();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dInt16();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dUint16();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dInt32();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dUint32();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dInt64();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dUint64();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dDouble();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dBool();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dString();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dStrpair();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dPtr();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dLpnt();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dLrect();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dDpnt();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dDrect();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dSpair();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dLpair();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dDpair();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dRgb24();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dYmddate();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dHmstime();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dMstr();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dMstrpair();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dRcrddscr();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dMrcrd();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dMdata();

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr MdataC_dImage();

        /// <summary>
        /// The check-prefixed imports take only self and return a uint; they cover the same names
        /// as the d-prefixed list except Void.
        /// </summary>
        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkInt8(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkUint8(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkInt16(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkUint16(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkInt32(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkUint32(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkInt64(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkUint64(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkDouble(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkBool(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkString(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkStrpair(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkPtr(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkLpnt(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkLrect(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkDpnt(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkDrect(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkSpair(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkLpair(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkDpair(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkRgb24(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkYmddate(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkHmstime(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkMstr(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkMstrpair(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkRcrddscr(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkMrcrd(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkMdata(HandleRef self);

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint MdataC_checkImage(HandleRef self);

        /// <summary>
        /// Adopts the given pointer as is, with no null check; because the finalizer deletes
        /// whatever m_hndl holds, the same pointer must not be adopted by two wrappers, or
        /// MdataC_delete would run on it twice.
        /// </summary>
        protected MdataC(IntPtr p) {
            m_hndl = new HandleRef(this, p);
        }

        /// <summary>
        /// t is dereferenced before the native call, so a null t throws NullReferenceException and
        /// no native object is made; MdataC keeps no reference to the Dtype afterwards.
        /// </summary>
        protected MdataC(Dtype t) {
            m_hndl = new HandleRef(this, MdataC_new(t.m_hndl));
        }

        /// <summary>
        /// Runs on the finalizer thread at a time chosen by the garbage collector, and the class
        /// offers no Dispose path, so the native object lives until the wrapper is collected.
        /// </summary>
        ~MdataC() {
            MdataC_delete(m_hndl);
        }
    }
}
