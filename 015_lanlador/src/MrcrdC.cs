using System;
using System.Runtime.InteropServices;

namespace lanlador {

  /// <summary>
  /// Managed wrapper over one native record container. Every operation is a protected native
  /// routine that takes this object's handle. The boolean results and boolean field values cross
  /// the boundary as uint rather than bool. Field accessors address a field by record index and by
  /// a field name passed as a native string handle, and they return an int status. Composite field
  /// values (points, rectangles, pairs, dates, times, member strings, records, data and images) are
  /// passed through handles to native objects that the caller supplies.
  /// </summary>
  public class MrcrdC
  {
    /// <summary>
    /// Handle to the native container passed as self to every routine below. It is internal so that
    /// other wrappers in the assembly can pass it into their own native calls, the same way
    /// rd.m_hndl is passed here.
    /// </summary>
    internal HandleRef m_hndl;

    // MrcrdC(Rcrddscr rd);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern IntPtr MrcrdC_new(HandleRef rd);

    // ~MrcrdC();
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void MrcrdC_delete(HandleRef self);

    // uint_4 size() const ;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern uint MrcrdC_size(HandleRef self);

    // bool empty() const ;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern uint MrcrdC_empty(HandleRef self);

    // void clear() ;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void MrcrdC_clear(HandleRef self);

    // void copy(const MrcrdContainer & m);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void MrcrdC_copy(HandleRef self, HandleRef m);
    /// <summary>
    /// These overloads take a raw native pointer on one side of the copy instead of a wrapper
    /// handle. This lets a container be copied to or from memory that no MrcrdC owns. They need an
    /// unsafe context, and the pointer must address a live native container for the whole call.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    unsafe protected static extern void MrcrdC_copy(HandleRef self, void *m);
    /// <summary>
    /// Here self is the raw pointer, so the copy writes into native memory that is not tracked by
    /// any wrapper. m supplies the source through its handle.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    unsafe protected static extern void MrcrdC_copy(void *self, HandleRef m);
    
    // void swap(MrcrdContainer & m);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void MrcrdC_swap(HandleRef self, HandleRef m);

    // int swap_elm(uint_4 pos1, uint_4 pos2);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_swap_elm(HandleRef self, uint pos1, uint pos2);

    // uint_4 equal(const MrcrdContainer & m) const ;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern uint MrcrdC_equal(HandleRef self, HandleRef m);

    // int redef(Rcrddscr d);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_redef(HandleRef self, HandleRef d);

    // int resize(uint_4 size);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_resize(HandleRef self, uint size);

    // Rcrddscr get dscr();
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern IntPtr MrcrdC_getdscr(HandleRef self);

    // int getInt8(uint_4 ind, const Pchar name, int_1 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getInt8(HandleRef self, uint ind, HandleRef name, ref sbyte buf);

    /// <summary>
    /// The attribute applies to the setInt8 declaration below, not to the signature comment that
    /// sits between them.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    // int setInt8(uint_4 ind, const Pchar name, int_1 buf);
    protected static extern int MrcrdC_setInt8(HandleRef self, uint ind, HandleRef name, sbyte buf);

    // int getUint8(uint_4 ind, const Pchar name, uint_1 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getUint8(HandleRef self, uint ind, HandleRef name, ref byte buf);

    // int setUint8(uint_4 ind, const Pchar name, uint_1 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setUint8(HandleRef self, uint ind, HandleRef name, byte buf);

    // int getInt16(uint_4 ind, const Pchar name, int_2 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getInt16(HandleRef self, uint ind, HandleRef name, ref short buf);

    // int setInt16(uint_4 ind, const Pchar name, int_2 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setInt16(HandleRef self, uint ind, HandleRef name, short buf);

    // int getUint16(uint_4 ind, const Pchar name, uint_2 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getUint16(HandleRef self, uint ind, HandleRef name, ref ushort buf);

    // int setUint16(uint_4 ind, const Pchar name, uint_2 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setUint16(HandleRef self, uint ind, HandleRef name, ushort buf);

    // int getInt32(uint_4 ind, const Pchar name, int_4 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getInt32(HandleRef self, uint ind, HandleRef name, ref Int32 buf);

    // int setInt32(uint_4 ind, const Pchar name, int_4 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setInt32(HandleRef self, uint ind, HandleRef name, Int32 buf);

    // int getUint32(uint_4 ind, const Pchar name, uint_4 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getUint32(HandleRef self, uint ind, HandleRef name, ref uint buf);

    // int setUint32(uint_4 ind, const Pchar name, uint_4 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setUint32(HandleRef self, uint ind, HandleRef name, uint buf);

    // int getInt64(uint_4 ind, const Pchar name, int_8 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getInt64(HandleRef self, uint ind, HandleRef name, ref Int64 buf);

    // int setInt64(uint_4 ind, const Pchar name, int_8 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setInt64(HandleRef self, uint ind, HandleRef name, Int64 buf);

    // int getUint64(uint_4 ind, const Pchar name, uint_8 & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getUint64(HandleRef self, uint ind, HandleRef name, ref UInt64 buf);

    // int setUint64(uint_4 ind, const Pchar name, uint_8 buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setUint64(HandleRef self, uint ind, HandleRef name, UInt64 buf);

    // int getDouble(uint_4 ind, const Pchar name, double & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getDouble(HandleRef self, uint ind, HandleRef name, ref double buf);

    // int setDouble(uint_4 ind, const Pchar name, double buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setDouble(HandleRef self, uint ind, HandleRef name, double buf);

    // int getBool(uint_4 ind, const Pchar name, bool & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getBool(HandleRef self, uint ind, HandleRef name, ref uint buf);

    // int setBool(uint_4 ind, const Pchar name, bool buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setBool(HandleRef self, uint ind, HandleRef name, uint buf);

    // int getString(uint_4 ind, const Pchar name, Pchar buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getString(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int setString(uint_4 ind, const Pchar name, const Pchar val);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setString(HandleRef self, uint ind, HandleRef name, HandleRef val);

    // int getStrpair(uint_4 ind, const Pchar name, Pchar buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getStrpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setStrpair(uint_4 ind, const Pchar name, const Pchar buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setStrpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getPtr  (uint_4 ind, const Pchar name, void*      & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getPtr(HandleRef self, uint ind, HandleRef name, ref UInt64 buf);

    // int setPtr  (uint_4 ind, const Pchar name, void const*      buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setPtr(HandleRef self, uint ind, HandleRef name, UInt64 buf);

    // int getLpnt(uint_4 ind, const Pchar name, Lpoint    & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getLpnt(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setLpnt(uint_4 ind, const Pchar name, const Lpoint    & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setLpnt(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getLrect(uint_4 ind, const Pchar name, Lrect     & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getLrect(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setLrect(uint_4 ind, const Pchar name, const Lrect     & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setLrect(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getDpnt(uint_4 ind, const Pchar name, Dpoint    & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getDpnt(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setDpnt(uint_4 ind, const Pchar name, const Dpoint    & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setDpnt(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getDrect(uint_4 ind, const Pchar name, Drect     & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getDrect(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setDrect(uint_4 ind, const Pchar name, const Drect     & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setDrect(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getSpair(uint_4 ind, const Pchar name, Spair     & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getSpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setSpair(uint_4 ind, const Pchar name, const Spair     & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setSpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getLpair(uint_4 ind, const Pchar name, Lpair     & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getLpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setLpair(uint_4 ind, const Pchar name, const Lpair     & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setLpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getDpair(uint_4 ind, const Pchar name, Dpair     & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getDpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setDpair(uint_4 ind, const Pchar name, const Dpair     & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setDpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getRgb24(uint_4 ind, const Pchar name, Rgb        & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getRgb24(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setRgb24(uint_4 ind, const Pchar name, const Rgb        & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setRgb24(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getYmddate(uint_4 ind, const Pchar name, Ymddate  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getYmddate(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setYmddate(uint_4 ind, const Pchar name, const Ymddate  & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setYmddate(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getHmstime(uint_4 ind, const Pchar name, Hmstime  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getHmstime(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setHmstime(uint_4 ind, const Pchar name, const Hmstime  & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setHmstime(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getMstr (uint_4 ind, const Pchar name, MemberString  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getMstr(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setMstr (uint_4 ind, const Pchar name, const MemberString  & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setMstr(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getMstrpair(uint_4 ind, const Pchar name, MemberStringPair  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getMstrpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setMstrpair(uint_4 ind, const Pchar name, const MemberStringPair  & buf);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setMstrpair(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getMrcrd(uint_4 ind, const Pchar name, MemberRecord  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getMrcrd(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setMrcrd(uint_4 ind, const Pchar name, const MemberRecord  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setMrcrd(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getMdata(uint_4 ind, const Pchar name, MemberData  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getMdata(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setMdata(uint_4 ind, const Pchar name, const MemberData  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setMdata(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    // int getImage(uint_4 ind, const Pchar name, Image  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_getImage(HandleRef self, uint ind, HandleRef name, HandleRef buf);
    
    // int setImage(uint_4 ind, const Pchar name, const Image  & buf) const;
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern int MrcrdC_setImage(HandleRef self, uint ind, HandleRef name, HandleRef buf);

    /// <summary>
    /// Adopts an existing native container pointer without copying it. From here on, this object's
    /// finalizer owns and deletes that pointer.
    /// </summary>
    protected MrcrdC(IntPtr p) { 
      // Passing this as the HandleRef wrapper keeps the managed object reachable for the duration
      // of each native call that takes m_hndl. That stops the finalizer from deleting the
      // container while a call on it is still running.
      m_hndl = new HandleRef(this, p); 
    }
  
    /// <summary>
    /// Builds a new native container for the given description with size records. Only derived
    /// classes can call this, as with the IntPtr constructor.
    /// </summary>
    protected MrcrdC(Rcrddscr rd, uint size) { 
      // The native container is created from the record description's own handle. rd must
      // therefore still hold a live native description when this runs. The HandleRef keeps rd
      // reachable only during this call.
      m_hndl = new HandleRef(this, MrcrdC_new(rd.m_hndl));
      // The container is created first and then resized to the requested number of records. It
      // starts out holding only the description. The int status returned by resize is not checked
      // here, so the object is constructed whether or not the resize succeeded.
      MrcrdC_resize(m_hndl, size);
    }

    /// <summary>
    /// Finalizers run on the finalizer thread in no guaranteed order relative to other wrappers.
    /// The native container is released here regardless of whether the description it was built
    /// from has already been finalized.
    /// </summary>
    ~MrcrdC() {
      // The finalizer is this wrapper's only release path, so each instance must be the single
      // owner of its native container. Any pointer handed to the IntPtr constructor will be
      // deleted here when this object is collected, so wrapping a pointer that another wrapper or
      // native code also frees leads to a double delete.
      MrcrdC_delete(m_hndl);
    }
  }
} // namespace
