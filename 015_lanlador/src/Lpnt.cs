/*
 * A two-dimensional integer point backed by a native object. LpntC declares the entry points, owns
 * the handle and deletes the native object in its finalizer. Lpnt gives two kinds of arithmetic.
 * add, sub and mul change this point and return it for chaining. sum, diff, scale, inv and abs
 * return a new Lpnt that takes over the pointer native code returns, and the operators use these,
 * so p1 + p2 leaves both operands unchanged. Equality goes to native code, and the hash is the XOR
 * of the two coordinates.
 */
using System.Runtime.InteropServices ;
using System ;

namespace lanlador {
public class LpntC {
internal HandleRef m_hndl ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_new (int x,int y) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void LpntC_delete (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void LpntC_copy (HandleRef self,HandleRef p) ;
/// <summary>
/// These three overloads all use the same native copy. The void* ones let the internal constructor
/// and save copy from or into raw native memory.
/// </summary>
[DllImport ("lanlador.dll", EntryPoint = "LpntC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern unsafe void LpntC_copy (HandleRef self,void* p) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern unsafe void LpntC_copy (void* self,HandleRef p) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_equal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint LpntC_equal (HandleRef self,HandleRef p) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_isnull", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint LpntC_isnull (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_x", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern int LpntC_x (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_y", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern int LpntC_y (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_add", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void LpntC_add (HandleRef self,HandleRef p) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_sub", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void LpntC_sub (HandleRef self,HandleRef p) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_mul", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void LpntC_mul (HandleRef self,int c) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_sum", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_sum (HandleRef self,HandleRef m) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_diff", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_diff (HandleRef self,HandleRef m) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_scale", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_scale (HandleRef self,int c) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_inv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_inv (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "LpntC_abs", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr LpntC_abs (HandleRef self) ;
/// <summary>
/// Takes over p: the finalizer later passes it to LpntC_delete, so whoever calls this gives up
/// ownership of the pointer.
/// </summary>
protected LpntC (System.IntPtr p) {
m_hndl = new HandleRef(this,p) ;
}
protected LpntC (int x,int y) {
m_hndl = new HandleRef(this,LpntC_new(x,y)) ;
}
~LpntC () {
LpntC_delete(m_hndl) ;
}
}
public class Lpnt : LpntC {
/// <summary>
/// this() first makes a new (0,0) point, which is then overwritten with the value at p.
/// </summary>
internal unsafe Lpnt (void* p) : this() {
LpntC_copy(m_hndl,p) ;
}
internal Lpnt (System.IntPtr p) : base(p) {
}
/// <summary>
/// The reverse of the void* constructor, copying this point's value into the memory at p.
/// </summary>
internal unsafe void save (void* p) {
LpntC_copy(p,m_hndl) ;
}
public Lpnt () : this(0,0) {
}
public Lpnt (int x,int y) : base(x,y) {
}
/// <summary>
/// Copies the value, so later changes to p do not affect this point.
/// </summary>
public Lpnt (Lpnt p) : this() {
copy(p) ;
}
public Lpnt copy (Lpnt p) {
LpntC_copy(m_hndl,p.m_hndl) ;
return this ;
}
public bool equal (Lpnt p) {
return !(LpntC_equal(m_hndl,p.m_hndl)==0) ;
}
public bool isnull () {
return !(LpntC_isnull(m_hndl)==0) ;
}
public int x () {
return LpntC_x(m_hndl) ;
}
public int y () {
return LpntC_y(m_hndl) ;
}
/// <summary>
/// Changes this point and returns it, so a.add(b).mul(2) updates a twice.
/// </summary>
public Lpnt add (Lpnt p) {
LpntC_add(m_hndl,p.m_hndl) ;
return this ;
}
public Lpnt sub (Lpnt p) {
LpntC_sub(m_hndl,p.m_hndl) ;
return this ;
}
public Lpnt mul (int c) {
LpntC_mul(m_hndl,c) ;
return this ;
}
public Lpnt sum (Lpnt p) {
// The returned pointer is taken over by the new Lpnt, so its finalizer will delete it.
return new Lpnt(LpntC_sum(m_hndl,p.m_hndl)) ;
}
public Lpnt diff (Lpnt p) {
return new Lpnt(LpntC_diff(m_hndl,p.m_hndl)) ;
}
public Lpnt scale (int c) {
return new Lpnt(LpntC_scale(m_hndl,c)) ;
}
public Lpnt inv () {
return new Lpnt(LpntC_inv(m_hndl)) ;
}
public Lpnt abs () {
return new Lpnt(LpntC_abs(m_hndl)) ;
}
public override bool Equals (object obj) {
// null or any object that is not an Lpnt gives false, without calling native code.
return obj is Lpnt ? equal((Lpnt)obj) : false ;
}
public override int GetHashCode () {
int xCoord = LpntC_x(m_hndl) ;
int yCoord = LpntC_y(m_hndl) ;
// For example, (3,5) gives 3^5 = 6, and so does (5,3).
return xCoord^yCoord ;
}
public static bool operator == (Lpnt p1,Lpnt p2) {
// Also handles the case where both are null, which gives true; the object casts below avoid
// calling this operator again.
if (object.ReferenceEquals(p1,p2)) return true ;
if (((object)p1==null)||((object)p2==null)) return false ;
return p1.Equals(p2) ;
}
public static bool operator != (Lpnt p1,Lpnt p2) {
return !(p1==p2) ;
}
public override string ToString () {
// For example, the point (3,-4) prints as "3:-4".
return String.Format("{0}:{1}",x(),y()) ;
}
public static Lpnt operator + (Lpnt p1,Lpnt p2) {
// p1 must not be null; the result is a new point.
return p1.sum(p2) ;
}
public static Lpnt operator - (Lpnt p1,Lpnt p2) {
return p1.diff(p2) ;
}
public static Lpnt operator - (Lpnt p) {
return p.inv() ;
}
/// <summary>
/// Only point times int is defined, so 2 * p does not compile.
/// </summary>
public static Lpnt operator * (Lpnt p,int c) {
return p.scale(c) ;
}
}
} ;
