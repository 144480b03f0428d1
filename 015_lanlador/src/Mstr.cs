/*
 * Wraps a native mutable list of strings behind a managed class with set-like operators. MstrC
 * owns the native handle: it either creates a fresh native object from a Str or adopts a pointer
 * returned by the library, and its finalizer deletes it in both cases. Mstr maps each operation
 * onto a native call and turns negative status codes into IndexError or MemoryError. The in-place
 * mutators return this for chaining. concat, union, intersect and diff each wrap a newly returned
 * native pointer in a new Mstr. Equality, hashing and the +, -, & and | operators are built on
 * those same calls.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
   //
   // mutable String (raw)
   //
   public class MstrC
   {
      /// <summary>
      /// Native list handle, owned by this object and released in the finalizer.
      /// </summary>
      internal HandleRef m_hndl;

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_new(HandleRef s);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_delete(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint MstrC_size(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint MstrC_empty(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_clear(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_copy(HandleRef self, HandleRef m);

      /// <summary>
      /// Three copy overloads: handle to handle, from a raw native pointer into a handle, and from
      /// a handle into a raw native pointer.
      /// </summary>
      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      unsafe protected static extern void MstrC_copy(HandleRef self, void* m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      unsafe protected static extern void MstrC_copy(void* self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_swap(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern int MstrC_swap_elm(HandleRef self, uint pos1, uint pos2);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint MstrC_equal(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern int MstrC_resize(HandleRef self, uint size);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint MstrC_find(HandleRef self, HandleRef elm, uint start);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint MstrC_iselm(HandleRef self, HandleRef elm);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_extend(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void MstrC_append(HandleRef self, HandleRef s);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_concat(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_concat_elm(HandleRef self, HandleRef s);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_intersect(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_union(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_diff(HandleRef self, HandleRef m);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern int MstrC_get(HandleRef self, uint ind, HandleRef buf);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern int MstrC_set(HandleRef self, uint ind, HandleRef val);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr MstrC_tostr(HandleRef self);

      protected MstrC(IntPtr p)
      {
	 // Adopts p without copying, so the finalizer later deletes whatever p points to.
	 m_hndl = new HandleRef(this, p);
      }
      protected MstrC(Str s)
      {
	 m_hndl = new HandleRef(this, MstrC_new(s.m_hndl));
      }
      ~MstrC()
      {
	 MstrC_delete(m_hndl);
      }
   }

   //
   // mutable String
   //
   public class Mstr : MstrC
   {
      /// <summary>
      /// Creates an empty list, then copies the contents at the raw pointer into it; the caller
      /// keeps ownership of p.
      /// </summary>
      unsafe internal Mstr(void* p) : this()
      {
         MstrC_copy(m_hndl,p);
      }
      internal Mstr(IntPtr p) : base(p) { }
      unsafe internal void save(void* p)
      {
	 // Copies this list out into the native object at p.
	 MstrC_copy(p,m_hndl);
      }

      public Mstr() : this(new Str()) { }
      public Mstr(Str s) : base(s) { }
      public Mstr(string s) : this(new Str(s)) { }
      public Mstr(Mstr o) : this()
      {
	 copy(o);
      }
      /// <summary>
      /// Starts empty, so resize sets the length, and it throws MemoryError if the native resize
      /// fails.
      /// </summary>
      public Mstr(uint size) : this()
      {
	 resize(size);
      }
      public uint size()
      {
	 return MstrC_size(m_hndl);
      }
      public bool empty()
      {
	 return (MstrC_empty(m_hndl)!=0);
      }
      public Mstr clear()
      {
	 MstrC_clear(m_hndl);
	 return this;
      }
      public Mstr copy(Mstr m)
      {
	 MstrC_copy(m_hndl,m.m_hndl);
	 return this;
      }
      public Mstr swap(Mstr m)
      {
	 MstrC_swap(m_hndl,m.m_hndl);
	 return this;
      }
      public Mstr swap_elm(uint pos1, uint pos2)
      {
	 // A negative native status means a position is out of range, and both positions are reported
	 // in the exception.
	 if (MstrC_swap_elm(m_hndl,pos1,pos2)<0)
	    throw new IndexError(String.Format("pos1={0}, pos2={1}",pos1,pos2));
	 return this;
      }
      public bool equal(Mstr m)
      {
	 return (MstrC_equal(m_hndl,m.m_hndl)!=0);
      }
      public Mstr resize(uint size)
      {
	 // A negative status is reported as MemoryError carrying the requested size.
	 if (MstrC_resize(m_hndl,size)<0)
	    throw new MemoryError(String.Format("{0}",size));
	 return this;
      }
      public uint find(Str elm, uint start = 0)
      {
	 return MstrC_find(m_hndl,elm.m_hndl,start);
      }
      public uint find(string elm, uint start = 0)
      {
	 Str b = new Str(elm);
	 return MstrC_find(m_hndl,b.m_hndl,start);
      }
      public uint iselm(Str elm)
      {
	 return MstrC_iselm(m_hndl,elm.m_hndl);
      }
      public uint iselm(string elm)
      {
	 Str b = new Str(elm);
	 return MstrC_iselm(m_hndl,b.m_hndl);
      }
      public Mstr extend(Mstr m)
      {
	 // The native extend returns nothing, so success is checked by comparing sizes. Extending 3
	 // elements by 2 must give 5, and any other size throws MemoryError.
	 uint newsize = size() + m.size();
	 MstrC_extend(m_hndl,m.m_hndl);
	 if (size()!=newsize) throw new MemoryError();
	 return this;
      }
      public Mstr append(Str elm)
      {
	 // As with extend, a size that has not grown by exactly one signals a failed append.
	 uint newsize = size()+1;
	 MstrC_append(m_hndl,elm.m_hndl);
	 if (size()!=newsize) throw new MemoryError();
	 return this;
      }
      public Mstr append(string elm)
      {
	 Str b = new Str(elm);
	 return append(b);
      }
      public Mstr concat(Mstr m)
      {
	 // The native result is a new list, and wrapping it through the IntPtr constructor makes the
	 // new Mstr its owner.
	 return new Mstr(MstrC_concat(m_hndl,m.m_hndl));
      }
      public Mstr concat_elm(Str elm)
      {
	 return new Mstr(MstrC_concat_elm(m_hndl,elm.m_hndl));
      }
      public Mstr concat_elm(string elm)
      {
	 Str b = new Str(elm);
	 return new Mstr(MstrC_concat_elm(m_hndl,b.m_hndl));
      }
      public Mstr intersect(Mstr m)
      {
	 return new Mstr(MstrC_intersect(m_hndl,m.m_hndl));
      }
      public Mstr union(Mstr m)
      {
	 return new Mstr(MstrC_union(m_hndl,m.m_hndl));
      }
      public Mstr diff(Mstr m)
      {
	 return new Mstr(MstrC_diff(m_hndl,m.m_hndl));
      }
      public int get(uint ind, ref Str buf)
      {
         // Returns the native status directly, without throwing.
         return MstrC_get(m_hndl,ind,buf.m_hndl);
      }
      public int get(uint ind, ref string buf)
      {
	 Str b = new Str();
         // On failure this returns -1 and leaves buf unchanged; on success it fills buf and
         // returns 0.
         if (MstrC_get(m_hndl,ind,b.m_hndl)<0)
            return -1;
	 buf = b.ToString();
	 return 0;
      }
      public string get(uint ind)
      {
	 string buf = "";
	 // Throws IndexError for a bad index, where the ref overload only reports it.
	 if (get(ind,ref buf)<0)
	    throw new IndexError(String.Format("{0}",ind));
	 return buf;
      }
      public int set(uint ind, Str val)
      {
	 // The native status is returned as is; a failed set does not throw.
	 return MstrC_set(m_hndl,ind,val.m_hndl);
      }
      public int set(uint ind, string val)
      {
	 Str b = new Str(val);
	 return MstrC_set(m_hndl,ind,b.m_hndl);
      }

      public override bool Equals(object obj)
      {
         // Anything that is not an Mstr, including null, compares unequal.
         return (obj is Mstr ? equal((Mstr)obj) : false);
      }
      public override int GetHashCode()
      {
         // The hash is just the element count, so all lists of the same length share a hash.
         return (int)size();
      }
      public static bool operator==(Mstr m1, Mstr m2)
      {
         // The reference check handles both operands being null. Casting to object in the next
         // test avoids calling this overloaded operator again.
         if (Object.ReferenceEquals(m1, m2))
            return true;
         if ((object)m1 == null || (object)m2 == null)
            return false;
         return m1.Equals(m2);
      }
      public static bool operator!=(Mstr m1, Mstr m2)
      {
	 return !(m1==m2);
      }
      public override string ToString()
      {
	 // The native string pointer is wrapped in a Str and converted to a managed string.
	 Str s = new Str(MstrC_tostr(m_hndl));
         return s.ToString();
      }
      public static Mstr operator+(Mstr m1, Mstr m2)
      {
	 return m1.concat(m2);
      }
      public static Mstr operator+(Mstr m, Str s)
      {
         // Adding a Str or string appends a single element to a new list, whereas Mstr + Mstr
         // concatenates two lists.
         return m.concat_elm(s);
      }
      public static Mstr operator+(Mstr m, string s)
      {
         return m.concat_elm(s);
      }
      /// <summary>
      /// -, &amp; and | map to diff, intersect and union, and each returns a new list.
      /// </summary>
      public static Mstr operator-(Mstr m1, Mstr m2)
      {
	 return m1.diff(m2);
      }
      public static Mstr operator&(Mstr m1, Mstr m2)
      {
	 return m1.intersect(m2);
      }
      public static Mstr operator|(Mstr m1, Mstr m2)
      {
	 return m1.union(m2);
      }
   }
}
