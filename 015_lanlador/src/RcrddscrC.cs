/*
 * Wraps a descriptor object that lives in lanlador.dll. The base class declares the cdecl ANSI
 * entry points and owns the native pointer, and the derived class exposes them as methods with
 * .NET equality. Each call passes the HandleRef, which keeps the wrapper reachable until the
 * native call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {
	public class RcrddscrC {
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr RcrddscrC_new(HandleRef s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void RcrddscrC_delete(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern uint RcrddscrC_size(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern uint RcrddscrC_empty(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern uint RcrddscrC_equal(HandleRef self,HandleRef d);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void RcrddscrC_clear(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void RcrddscrC_swap(HandleRef self,HandleRef d);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void RcrddscrC_copy(HandleRef self,HandleRef d);
		/// <summary>
		/// The raw-pointer overloads copy between a wrapped object and plain native memory. The
		/// first argument is always the destination.
		/// </summary>
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static unsafe extern void RcrddscrC_copy(HandleRef self,void* d);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static unsafe extern void RcrddscrC_copy(void* self,HandleRef m);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr RcrddscrC_name(HandleRef self,uint ind);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr RcrddscrC_type(HandleRef self,uint ind);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr RcrddscrC_tostr(HandleRef self);
		internal HandleRef m_hndl;
		/// <summary>
		/// Adopts an existing native pointer, and the finalizer later deletes it, so the wrapper
		/// becomes its owner.
		/// </summary>
		protected RcrddscrC(IntPtr p) { m_hndl = new HandleRef(this,p); }
		protected RcrddscrC(Str s) { m_hndl = new HandleRef(this,RcrddscrC_new(s.m_hndl)); }
		/// <summary>
		/// Frees the native object when the wrapper is collected; no other method here releases it.
		/// </summary>
		~RcrddscrC() { RcrddscrC_delete(m_hndl); }
	}
	public class Rcrddscr : RcrddscrC {
		/// <summary>
		/// A fresh native descriptor is allocated first, then the contents at p are copied into it,
		/// so p itself is not adopted.
		/// </summary>
		internal unsafe Rcrddscr(void* p) : this() { RcrddscrC_copy(m_hndl,p); }
		internal Rcrddscr(IntPtr p) : base(p) { }
		internal unsafe void save(void* p) { RcrddscrC_copy(p,m_hndl); }

		public Rcrddscr(Str s) : base(s) { }
		public Rcrddscr() : this(new Str()) { }
		public Rcrddscr(string s) : this(new Str(s)) { }
		/// <summary>
		/// Builds an independent copy: a new native object, then o copied into it.
		/// </summary>
		public Rcrddscr(Rcrddscr o) : this() { copy(o); }
		public Rcrddscr(Mstrpair ms) : this(new Str(ms.ToString())) { }
		public uint size() { return RcrddscrC_size(m_hndl); }
		public bool empty() { return RcrddscrC_empty(m_hndl)!=0; }
		public bool equal(Rcrddscr d) { return RcrddscrC_equal(m_hndl,d.m_hndl)!=0; }
		public void clear() { RcrddscrC_clear(m_hndl); }
		public void swap(Rcrddscr d) { RcrddscrC_swap(m_hndl,d.m_hndl); }
		public void copy(Rcrddscr d) { RcrddscrC_copy(m_hndl,d.m_hndl); }
		/// <summary>
		/// Reads the field at position ind; the returned pointer is wrapped in Str only to turn it
		/// into a string.
		/// </summary>
		public string name(uint ind) { Str b = new Str(RcrddscrC_name(m_hndl,ind)); return b.ToString(); }
		public string type(uint ind) { Str b = new Str(RcrddscrC_type(m_hndl,ind)); return b.ToString(); }

		public override bool Equals(object obj) { return (obj is Rcrddscr) ? equal((Rcrddscr)obj) : false; }
		/// <summary>
		/// The field count is the hash, so descriptors of equal size share a bucket.
		/// </summary>
		public override int GetHashCode() { return (int)size(); }
		public static bool operator==(Rcrddscr m1,Rcrddscr m2) {
			if(object.ReferenceEquals(m1,m2)) return true;
			// Casting to object makes these null checks compare references instead of calling this
			// operator again. Two nulls already returned true above.
			if((object)m1==null || (object)m2==null) return false;
			return m1.Equals(m2);
		}
		public static bool operator!=(Rcrddscr m1,Rcrddscr m2) { return !(m1==m2); }
		public override string ToString() { Str b = new Str(RcrddscrC_tostr(m_hndl)); return b.ToString(); }
	}
}
