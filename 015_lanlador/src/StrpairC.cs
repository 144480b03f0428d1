/*
 * Wraps a native pair of two strings held by lanlador.dll. The base class holds the native pointer
 * and entry points, and the derived class turns them into chainable methods plus .NET equality,
 * hashing and formatting. Strings go in as ANSI text and come back as native pointers converted
 * through Str.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {
	public class StrpairC {
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr StrpairC_new(string f,string s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void StrpairC_delete(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void StrpairC_clear(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void StrpairC_swap(HandleRef self,HandleRef s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern void StrpairC_copy(HandleRef self,HandleRef s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static unsafe extern void StrpairC_copy(HandleRef self,void* s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static unsafe extern void StrpairC_copy(void* self,HandleRef s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern uint StrpairC_equal(HandleRef self,HandleRef s);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr StrpairC_first(HandleRef self);
		[DllImport("lanlador.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr StrpairC_second(HandleRef self);
		/// <summary>
		/// The finalizer deletes this pointer, including one adopted through the IntPtr
		/// constructor.
		/// </summary>
		internal HandleRef m_hndl;
		protected StrpairC(IntPtr p) { m_hndl = new HandleRef(this,p); }
		protected StrpairC(string f,string s) { m_hndl = new HandleRef(this,StrpairC_new(f,s)); }
		~StrpairC() { StrpairC_delete(m_hndl); }
	}
	public class Strpair : StrpairC {
		/// <summary>
		/// A default pair is allocated first, so there is a native object to copy the memory at p
		/// into.
		/// </summary>
		internal unsafe Strpair(void* p) : this() { StrpairC_copy(m_hndl,p); }
		internal Strpair(IntPtr p) : base(p) { }
		/// <summary>
		/// Copies this pair out to native memory at p; the first argument of the copy entry points
		/// is the destination.
		/// </summary>
		internal unsafe void save(void* p) { StrpairC_copy(p,m_hndl); }

		public Strpair(string f,string s) : base(f,s) { }
		public Strpair() : this("","") { }
		public Strpair(Strpair s) : this() { copy(s); }
		/// <summary>
		/// Mutators return this so calls can be chained, for example new Strpair().copy(a).swap(b).
		/// </summary>
		public Strpair clear() { StrpairC_clear(m_hndl); return this; }
		public Strpair copy(Strpair s) { StrpairC_copy(m_hndl,s.m_hndl); return this; }
		public Strpair swap(Strpair s) { StrpairC_swap(m_hndl,s.m_hndl); return this; }
		public bool equal(Strpair s) { return StrpairC_equal(m_hndl,s.m_hndl)!=0; }
		public string first() { Str b = new Str(StrpairC_first(m_hndl)); return b.ToString(); }
		public string second() { Str b = new Str(StrpairC_second(m_hndl)); return b.ToString(); }

		public override bool Equals(object obj) { return (obj is Strpair) ? equal((Strpair)obj) : false; }
		/// <summary>
		/// Sums the two string lengths, so a pair of "ab" and "c" hashes to 3. Each call crosses
		/// into native code twice.
		/// </summary>
		public override int GetHashCode() { return first().Length+second().Length; }
		public static bool operator==(Strpair s1,Strpair s2) {
			// The reference check first makes two nulls equal. A single null gives false;
			// otherwise the native comparison decides.
			if(object.ReferenceEquals(s1,s2)) return true;
			if((object)s1==null || (object)s2==null) return false;
			return s1.Equals(s2);
		}
		public static bool operator!=(Strpair s1,Strpair s2) { return !(s1==s2); }
		/// <summary>
		/// Joins the parts with a colon, so first "ab" and second "c" give "ab:c".
		/// </summary>
		public override string ToString() { return string.Format("{0}:{1}",first(),second()); }
	}
}
