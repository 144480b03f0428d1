/*
 * Callb and Servc each pair a native function pointer, made from a delegate, with a context
 * pointer that starts as null. GetFunctionPointerForDelegate does not keep the delegate alive, so
 * whoever builds one of these must hold the delegate elsewhere, as IActivatorServc does in its
 * fields. The four exception types add no members. They differ only by type, so callers can catch
 * each kind on its own, and each has the usual constructors, including the protected serialization
 * one.
 */
using System.Runtime.InteropServices ;
using System ;

namespace lanlador {
public struct Callb {
public System.IntPtr m_func ;
/// <summary>
/// Left null by the constructor; nothing in these structs sets it.
/// </summary>
public unsafe void* m_ctxt ;
public unsafe Callb (callb_f func) {
m_func = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(func) ;
m_ctxt = null ;
}
/// <summary>
/// Replaces only the function pointer and leaves m_ctxt as it was.
/// </summary>
public void set (callb_f func) {
m_func = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(func) ;
}
}
public struct Servc {
public System.IntPtr m_func ;
public unsafe void* m_ctxt ;
public unsafe Servc (servc_f func) {
m_func = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(func) ;
m_ctxt = null ;
}
}
/// <summary>
/// With [Serializable], the protected constructor lets a formatter rebuild the exception from
/// SerializationInfo.
/// </summary>
[Serializable]
public class MemoryError : Exception {
public MemoryError () { }
public MemoryError (string message) : base(message) { }
public MemoryError (string message, Exception inner) : base(message, inner) { }
protected MemoryError (
System.Runtime.Serialization.SerializationInfo info,
System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
[Serializable]
public class IndexError : Exception {
public IndexError () { }
public IndexError (string message) : base(message) { }
public IndexError (string message, Exception inner) : base(message, inner) { }
protected IndexError (
System.Runtime.Serialization.SerializationInfo info,
System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
[Serializable]
public class ValueError : Exception {
public ValueError () { }
public ValueError (string message) : base(message) { }
public ValueError (string message, Exception inner) : base(message, inner) { }
protected ValueError (
System.Runtime.Serialization.SerializationInfo info,
System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
[Serializable]
public class TypeError : Exception {
public TypeError () { }
public TypeError (string message) : base(message) { }
public TypeError (string message, Exception inner) : base(message, inner) { }
protected TypeError (
System.Runtime.Serialization.SerializationInfo info,
System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
} ;
