using System;
using System.Runtime.InteropServices;

namespace lanlador {
public class StrC {
  internal HandleRef m_hndl;
  protected StrC(IntPtr p) { m_hndl = new HandleRef(this, p); }

  protected StrC(string s) { 
    // A null argument is treated as an empty string, so the native side never receives a null
    // string.
    if(s == null) s = "";
    //Conversion of C# string to byte[] is a hassle!
    int bufSize = System.Text.Encoding.UTF8.GetByteCount(s);
    // One extra byte is left as zero so that the native side gets a terminated UTF-8 string; for
    // "ab" the buffer is 3 bytes, the last one 0.
    byte[] utf8ByteArray = new byte[bufSize+1];
    System.Text.Encoding.UTF8.GetBytes(s, 0, s.Length, utf8ByteArray, 0);

    m_hndl = new HandleRef(this, StrC_new(utf8ByteArray));
  }

  /// <summary>
  /// Every path of construction sets m_hndl, so the finalizer always has a handle to release.
  /// </summary>
  ~StrC() { StrC_delete(m_hndl); }

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr StrC_new(byte[] utf8ByteArray);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void StrC_delete(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 StrC_size(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 StrC_empty(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern Int32 StrC_compare(HandleRef self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void StrC_clear(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void StrC_swap(HandleRef self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void StrC_copy(HandleRef self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern unsafe void StrC_copy(HandleRef self, void* s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern unsafe void StrC_copy(void* self, HandleRef s);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr StrC_cstr(HandleRef self);
}



///**Interface.**
/// 
///A string held in native memory as UTF-8. The native string is released in the finalizer.
///This class is used by the `Mstrpair` class.

public class Str : StrC {
  /// <summary>
  /// Starts from an empty native string and then copies the contents found at p into it; p stays
  /// owned by the caller.
  /// </summary>
  internal unsafe Str(void* p) : this() { StrC_copy(m_hndl, p); }
  
  /// <summary>
  /// Takes ownership of a native string that was already allocated, so the finalizer frees it.
  /// </summary>
  internal Str(IntPtr p) : base(p) {}
  
  /// <summary>
  /// Copies this string's contents into the native string at p, which must already exist.
  /// </summary>
  internal unsafe void save(void* p) { StrC_copy(p, m_hndl); }

///Creates an empty string.
   
  public Str() : this("") {}

///Creates a native copy of the C# string `s` in UTF-8 encoding. A `null` string gives an empty string. 
  
  public Str(string s) : base(s) {}

///Copy constructor. 
  public Str(Str s) : this() { copy(s); }


  ///The function returns size of the string in bytes. 
public UInt32 size() { return StrC_size(m_hndl); }


  ///Return true if this string has zero length
  public bool empty() { return StrC_empty(m_hndl) != (UInt32)0; }

  ///The function compares this #Str with string `s` using the meaning of `int strcmp(const char*, const char*)` function. The function returns 0 if the
  ///strings are equal. 
  public int compare(Str s) { return StrC_compare(m_hndl, s.m_hndl); }
  
  /// <summary>
  /// A temporary native string is built for each call and released only when its finalizer runs.
  /// </summary>
  public int compare(string s) { Str t = new Str(s); return StrC_compare(m_hndl, t.m_hndl); }

///Makes this string empty. 
  public void clear() { StrC_clear(m_hndl); }

  ///The function copies string from #Str `s` to this object. 
  public void copy(Str s) { StrC_copy(m_hndl, s.m_hndl); }

  ///The function swaps all internal members between this object and object `s`.
  public void swap(Str s) { StrC_swap(m_hndl, s.m_hndl); }

  /// <summary>
  /// The copy length comes from size() in bytes, not characters, so multi-byte UTF-8 text is read
  /// whole and the terminating byte is left out.
  /// </summary>
  public override string ToString() {
    uint sz = this.size();
    byte[] buffer = new byte[sz];
    Marshal.Copy(StrC_cstr(m_hndl), buffer, 0, buffer.Length);
    string s = System.Text.Encoding.UTF8.GetString(buffer);
    return s;
  }

  /// <summary>
  /// A null Str throws here instead of converting to a null string.
  /// </summary>
  public static implicit operator string(Str s) { return s.ToString(); }
}

}; //namespace lanlador
