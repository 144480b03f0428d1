using System;
using System.Runtime.InteropServices;


namespace lanlador {

/** 
 * Mstrpair: map from string to string, held in native memory.
*/
public class MstrpairC {
  internal HandleRef m_hndl;
  protected MstrpairC(IntPtr p) { m_hndl = new HandleRef(this, p); }

  protected MstrpairC(Str s) {
     m_hndl = new HandleRef(this, MstrpairC_new(s.m_hndl));
  }

  /// <summary>
  /// Each wrapper owns exactly one native map and frees it only when collected.
  /// </summary>
  ~MstrpairC() { MstrpairC_delete(m_hndl); }

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_new(HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_delete(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 MstrpairC_size(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 MstrpairC_empty(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_clear(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_copy(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern unsafe void MstrpairC_copy(HandleRef self, void* m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern unsafe void MstrpairC_copy(void* self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_swap(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern Int32 MstrpairC_swap_elm(HandleRef self, UInt32 pos1, UInt32 pos2);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 MstrpairC_equal(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern Int32 MstrpairC_resize(HandleRef self, UInt32 size);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern unsafe UInt32 MstrpairC_find(HandleRef self, void* f, void* s, UInt32 start);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 MstrpairC_iselm(HandleRef self, HandleRef elm);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_extend(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void MstrpairC_append(HandleRef self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_concat(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_concat_elm(HandleRef self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_intersect(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_union(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_diff(HandleRef self, HandleRef m);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern Int32 MstrpairC_get(HandleRef self, UInt32 ind, HandleRef buf);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern Int32 MstrpairC_set(HandleRef self, UInt32 ind, HandleRef val);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr MstrpairC_tostr(HandleRef self);
}


/**
 *  `Mstrpair`: map from string to string
 *  ======================================
 * 
 * Each element is a `Strpair` of `{key,value}` strings.
 */
public class Mstrpair: MstrpairC {
/// **Construction/destruction/assignment.** 
 
  internal unsafe Mstrpair(void* p) : this() { MstrpairC_copy(m_hndl, p); }
  
  /// <summary>
  /// Wraps and takes ownership of a map returned by a native call, so the set operations below
  /// return maps this object will free.
  /// </summary>
  internal Mstrpair(IntPtr p) : base(p) {}

  internal unsafe void save(void* p) { MstrpairC_copy(p, m_hndl); }
  
  public Mstrpair() : this(new Str()) { }
  
  public Mstrpair(Str s) : base(s) {}
  
  public Mstrpair(string s) : this(new Str(s)) {}
  
  public Mstrpair(Mstrpair o) : this() { copy(o); }
  
  public Mstrpair(UInt32 size) : this() { resize(size); }

/// **Methods.** 
 
  ///Returns the number of items in the set
  public UInt32 size() { return MstrpairC_size(m_hndl); }

  ///Returns true if the set has no items
  public bool empty() { return MstrpairC_empty(m_hndl) != (UInt32)0; }

  ///Makes this set empty
  public Mstrpair clear() { MstrpairC_clear(m_hndl); return this; }

  ///Copy the state of m to this set
  public Mstrpair copy(Mstrpair m) { MstrpairC_copy(m_hndl, m.m_hndl); return this; }

  ///Swaps values of this set and set `m`
  public Mstrpair swap(Mstrpair m) { MstrpairC_swap(m_hndl, m.m_hndl); return this; }
  
  ///Swap elements with given indices in the set. `pos1` and `pos2` are the indices
  public Mstrpair swap_elm(UInt32 pos1, UInt32 pos2) { if(MstrpairC_swap_elm(m_hndl, pos1, pos2) < 0) throw new IndexError($"pos1={pos1}, pos2={pos2}"); return this; }
  
  ///Compare this set with the set `m`. Return ~true~ if sets are exactly the same
  public bool equal(Mstrpair m) { return MstrpairC_equal(m_hndl, m.m_hndl) != (UInt32)0; }
  
  ///Change the number of elements that the set can hold
  public Mstrpair resize(UInt32 size) { if(MstrpairC_resize(m_hndl, size) < 0) throw new MemoryError($"{size}"); return this; }
  
  ///Find the index of element with key `fst` and/or value `sec` inside the set; a `null` argument is not searched for. The search starts from the index given by `start`. 
  public unsafe UInt32 find(string fst, string sec, UInt32 start = 0) { 
     // Locals keep the temporary native strings alive until the native find call has returned.
     Str first = new Str(); Str second = new Str(); 
     // A null pointer tells the native search to ignore that half of the pair.
     void * f = null; void * s = null; 
     if(fst != null) { first = new Str(fst); f = (void*)(IntPtr)first.m_hndl; } 
     if(sec != null) { second = new Str(sec); s = (void*)(IntPtr)second.m_hndl; } 
     UInt32 r = MstrpairC_find(m_hndl, f, s, start);
     GC.KeepAlive(first); GC.KeepAlive(second);
     return r;
  }
  
  ///Return non-zero if `elm` is inside the set
  public UInt32 iselm(Strpair elm) { return MstrpairC_iselm(m_hndl, elm.m_hndl); }

  ///Extend this set with the items in the set `m`
  public Mstrpair extend(Mstrpair m) { UInt32 sz = size() + m.size(); MstrpairC_extend(m_hndl, m.m_hndl); if(size() != sz) throw new MemoryError(); return this; }
  
  ///Append element `elm` to this set
  public Mstrpair append(Strpair elm) { UInt32 sz = size()+1; MstrpairC_append(m_hndl, elm.m_hndl); if(size() != sz) throw new MemoryError(); return this; }

  ///Return new set which is a concatenation of this set with the set `m`
  public Mstrpair concat(Mstrpair m) { return new Mstrpair(MstrpairC_concat(m_hndl, m.m_hndl)); }

  ///Return new set which is a concatenation of this set with element `elm`
  public Mstrpair concat_elm(Strpair elm) { return new Mstrpair(MstrpairC_concat_elm(m_hndl, elm.m_hndl)); }
 
  ///Return new set which is an intersection of this set with the set `m` 
  public Mstrpair intersect(Mstrpair m) { return new Mstrpair(MstrpairC_intersect(m_hndl, m.m_hndl)); }

  ///Return new set which is a union of this set with the set `m`
  public Mstrpair union(Mstrpair m) { return new Mstrpair(MstrpairC_union(m_hndl, m.m_hndl)); }

  ///Return new set which is an (assymetric) difference between this set and set `m`
  public Mstrpair diff(Mstrpair m) { return new Mstrpair(MstrpairC_diff(m_hndl, m.m_hndl)); }

  /// <summary>
  /// The native status is returned as it is; a negative value means the index is out of range.
  /// </summary>
  public int get(UInt32 ind, ref Strpair buf) { return MstrpairC_get(m_hndl, ind, buf.m_hndl); }
  
  /// <summary>
  /// The pair is read into a fresh buffer, and a negative status becomes an IndexError.
  /// </summary>
  public Strpair get(UInt32 ind) { Strpair buf = new Strpair(); if(get(ind, ref buf) < 0) throw new IndexError($"{ind}"); return buf; }

  /// <summary>
  /// Unlike get(UInt32), a negative status is returned to the caller instead of thrown.
  /// </summary>
  public int set(UInt32 ind, Strpair val) { return MstrpairC_set(m_hndl, ind, val.m_hndl); }

/// **Operators.** 

  public override bool Equals(object obj) { return obj is Mstrpair ? equal((Mstrpair)obj) : false; }
  
  /// <summary>
  /// Equal maps always have the same size, so the size is a valid hash, though all maps of one size
  /// collide.
  /// </summary>
  public override int GetHashCode() { return (int)size(); }

  public static bool operator ==(Mstrpair m1, Mstrpair m2) {
    // This comparison also returns true when both operands are null.
    if (object.ReferenceEquals(m1, m2)) return true; //or both nulls!
    // The casts to object keep this check from calling the overloaded operator again.
    if (((object)m1 == null) || ((object)m2 == null)) return false;
    return m1.Equals(m2);
  }

  public static bool operator !=(Mstrpair m1, Mstrpair m2) { return !(m1 == m2); }

  /// <summary>
  /// The native string returned is owned by the temporary Str and freed by its finalizer.
  /// </summary>
  public override string ToString() { Str s = new Str(MstrpairC_tostr(m_hndl)); return s.ToString(); }


  ///Return new set which is a concatenation of sets `m1` and `m2`
  public static Mstrpair operator + (Mstrpair m1, Mstrpair m2) { return m1.concat(m2); }
  
  ///Return new set which is the set `m` with element `s` appended
  public static Mstrpair operator + (Mstrpair m, Strpair s) { return m.concat_elm(s);  }
  
  ///Return new set which is an assymetric difference between sets `m1` and `m2`
  public static Mstrpair operator - (Mstrpair m1, Mstrpair m2) { return m1.diff(m2); }
  
  ///Return new set which is an intersection of sets `m1` and `m2`
  public static Mstrpair operator & (Mstrpair m1, Mstrpair m2) { return m1.intersect(m2); }

  ///Return new set which is a union of sets `m1` and `m2`
  public static Mstrpair operator | (Mstrpair m1, Mstrpair m2) { return m1.union(m2); } 

};

};//namespace lanlador
