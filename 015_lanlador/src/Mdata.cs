/*
 * Wraps a typed container of elements whose operations go through MdataC_ routines on the handle
 * m_hndl inherited from MdataC. Every typed accessor (find, iselm, append, concat_elm, get, set)
 * first runs a matching private check that throws TypeError when the container's element type
 * differs. It then passes either the address of a local copy of a primitive value or the handle of
 * a wrapper object. Mutators such as clear, copy, redef, resize, extend and append return this for
 * chaining. concat, intersect, union, diff and concat_elm instead wrap a newly returned handle in
 * a new Mdata, and the static d* factories build the Dtype values that constructors and redef
 * take.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

  public class Mdata : MdataC {
//
    internal unsafe Mdata(void *p) : this() {
      // Chains to the parameterless constructor so m_hndl is first created with the dVoid type,
      // then MdataC_copy fills it from p. The copy runs from p into the handle, the opposite
      // direction to save.
      MdataC_copy(m_hndl, p);
    }
//
    internal Mdata(IntPtr p) : base(p) {
    }
//--------------------------------
// Memory Management Methods
//--------------------------------
    internal unsafe void save(void *p) {
      // Copies this container's contents out to p, with the destination first as in every
      // MdataC_copy call here.
      MdataC_copy(p, m_hndl);
    }
//--------------------------------
// Constructor and Destructor
//--------------------------------
    public Mdata() : this(dVoid()) {
    }
    public Mdata(Dtype t) : base(t) {
    }
    public Mdata(Mdata o) : this() {
      // Copies o's contents through copy into the handle made by this(), rather than reusing
      // o.m_hndl, so the two objects keep separate handles.
      copy(o);
    }
    public Mdata(Dtype t, uint size) : this(t) {
      // resize throws MemoryError when MdataC_resize returns a negative value, so a failed sizing
      // surfaces from the constructor itself. For example, new Mdata(Mdata.dInt32(), 10) requests
      // 10 elements of the Int32 type.
      resize(size);
    }
//--------------------------------
// Methods
//--------------------------------
    public uint size() {
      return MdataC_size(m_hndl);
    }
//
    public bool empty() {
      // MdataC_empty answers with an integer, and any nonzero value maps to true.
      return MdataC_empty(m_hndl) != 0;
    }
//
    public Mdata clear() {
      MdataC_clear(m_hndl);
      return this;
    }
//
    public Mdata copy(Mdata m) {
      // Argument order is destination then source, so this object receives m's contents and m is
      // passed only by handle.
      MdataC_copy(m_hndl, m.m_hndl);
      return this;
    }
    public Mdata swap(Mdata m) {
      // Exchanges contents between the two handles; neither object's m_hndl field is reassigned,
      // and this is returned for chaining.
      MdataC_swap(m_hndl, m.m_hndl);
      return this;
    }
    public Mdata swap_elm(uint pos1, uint pos2) {
      // A negative result becomes an IndexError whose message carries both positions. For example,
      // swap_elm(3, 7) failing reports "pos1=3, pos2=7".
      if(MdataC_swap_elm(m_hndl, pos1, pos2) < 0)
        throw new IndexError(String.Format("pos1={0}, pos2={1}", pos1, pos2));
      return this;
    }
//
    public bool equal(Mdata m) {
      // equal is the basis for Equals and therefore for the == operator; a nonzero MdataC_equal
      // result means equal.
      return MdataC_equal(m_hndl, m.m_hndl) != 0;
    }
//
    public Mdata redef(Dtype t) {
      // Redefines the element type on the existing handle in place instead of building a new
      // Mdata, and returns this.
      MdataC_redef(m_hndl, t.m_hndl);
      return this;
    }
//
    public Mdata resize(uint size) {
      // The MemoryError message is just the requested size; for example, a failed resize(10)
      // reports "10".
      if(MdataC_resize(m_hndl, size) < 0)
        throw new MemoryError(String.Format("{0}", size));
      return this;
    }
    public Mdata extend(Mdata m) {
      // The expected size is recorded before the call because the result of MdataC_extend is not
      // used. For example, 4 elements extended by 3 must give 7, or MemoryError is thrown.
      // m.size() is read first, so extending an object by itself expects double the old size.
      uint s = size()+m.size();
      MdataC_extend(m_hndl, m.m_hndl);
      if(size() != s)
        throw new MemoryError();
      return this;
    }
    public Mdata concat(Mdata m) {
      // Unlike extend, this returns a separate Mdata built from the handle MdataC_concat returns.
      // intersect, union and diff follow the same pattern.
      return new Mdata(MdataC_concat(m_hndl, m.m_hndl));
    }
    public Mdata intersect(Mdata m) {
      return new Mdata(MdataC_intersect(m_hndl, m.m_hndl));
    }
    public Mdata union(Mdata m) {
      return new Mdata(MdataC_union(m_hndl, m.m_hndl));
    }
    public Mdata diff(Mdata m) {
      return new Mdata(MdataC_diff(m_hndl, m.m_hndl));
    }
//--------------------------------
// .NET Standard Methods
//--------------------------------
    public override bool Equals(Object obj) {
      // Any object that is not an Mdata, null included, compares unequal; otherwise the result
      // comes from MdataC_equal through equal.
      return obj is Mdata ? equal((Mdata)obj) : false;
    }
//
    public override int GetHashCode() {
      // Uses the element count as the hash, so all containers of equal size collide; for example,
      // every three-element container hashes to 3. In an unchecked context, counts above
      // int.MaxValue wrap negative, so 4294967295 gives -1.
      return (int)size();
    }

//--------------------------------
// Operators
//--------------------------------
    public static bool operator==(Mdata m1, Mdata m2) {
      // The reference test comes first so that two nulls compare equal. The casts to Object on the
      // next line keep the null checks from re-entering this operator, which would recurse without
      // end.
      if(Object.ReferenceEquals(m1, m2)) return true;
      if((Object)m1 == null || (Object)m2 == null) return false;
      return m1.Equals(m2);
    }
//
    public static bool operator!=(Mdata m1, Mdata m2) {
      // Defined as the negation of == so the two operators cannot disagree, including on null
      // operands.
      return !(m1 == m2);
    }
//
    public static Mdata operator+(Mdata m1, Mdata m2) {
      // When m1's element type is Mdata, m2 is treated as a single nested element and passed to
      // concat_elm. For any other element type, the two are combined by concat. This is why the
      // single-element operator+ overloads below have no Mdata version.
      if(MdataC_checkMdata(m1.m_hndl) != 0) return m1.concat_elm(m2);
      return m1.concat(m2);
    }
    public static Mdata operator-(Mdata m1, Mdata m2) {
      // The operators -, & and | map to diff, intersect and union. Like those methods, each
      // returns a new Mdata wrapping the handle the call returns.
      return m1.diff(m2);
    }
    public static Mdata operator&(Mdata m1, Mdata m2) {
      return m1.intersect(m2);
    }
    public static Mdata operator|(Mdata m1, Mdata m2) {
      return m1.union(m2);
    }
//--------------------------------
// Methods for Array
//--------------------------------
    public uint find(sbyte elm, uint start) {
      // The type check runs before the call, so a wrong overload throws TypeError instead of
      // handing MdataC_find a value of the wrong width. The address taken is of a by-value
      // parameter on the stack, so no fixed statement is needed. Overloads bind by C# rules:
      // find(5, 0) picks the int overload, so an Int8 container needs (sbyte)5.
      checkInt8();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(byte elm, uint start) {
      checkUint8();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(short elm, uint start) {
      checkInt16();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(ushort elm, uint start) {
      checkUint16();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(int elm, uint start) {
      checkInt32();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(uint elm, uint start) {
      checkUint32();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(long elm, uint start) {
      checkInt64();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(ulong elm, uint start) {
      checkUint64();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(double elm, uint start) {
      checkDouble();
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm, start);
      }
    }

    public uint find(bool elm, uint start) {
      checkBool();
      // A bool crosses as a uint holding 1 or 0 rather than as a .NET bool. iselm, append,
      // concat_elm, set and get use the same four-byte encoding, so keep them in step.
      uint elm_ = elm ? (uint)1 : (uint)0;
      unsafe {
        return MdataC_find(m_hndl, (void *)&elm_, start);
      }
    }

    public uint find(string elm, uint start) {
      checkString();
      // The string is wrapped in a temporary Str only to obtain a handle to pass; the Str is not
      // kept after the call.
      Str str = new Str(elm);
      return MdataC_find(m_hndl, str.m_hndl, start);
    }

    public uint find(Strpair elm, uint start) {
      checkStrpair();
      // Wrapper types already carry a handle, so elm.m_hndl is passed directly. A null elm throws
      // NullReferenceException before any MdataC_ call.
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Lpnt elm, uint start) {
      checkLpnt();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Lrect elm, uint start) {
      checkLrect();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Dpnt elm, uint start) {
      checkDpnt();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Drect elm, uint start) {
      checkDrect();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Spair elm, uint start) {
      checkSpair();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Lpair elm, uint start) {
      checkLpair();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Dpair elm, uint start) {
      checkDpair();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Rgb24 elm, uint start) {
      checkRgb24();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Ymddate elm, uint start) {
      checkYmddate();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Hmstime elm, uint start) {
      checkHmstime();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Mstr elm, uint start) {
      checkMstr();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Mstrpair elm, uint start) {
      checkMstrpair();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Rcrddscr elm, uint start) {
      checkRcrddscr();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Mrcrd elm, uint start) {
      checkMrcrd();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Mdata elm, uint start) {
      // This overload is accepted only when this container's element type is Mdata; the searched
      // value is another container, passed by its handle.
      checkMdata();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }

    public uint find(Image elm, uint start){
      checkImage();
      return MdataC_find(m_hndl, elm.m_hndl, start);
    }
//
    public uint iselm(sbyte elm) {
      // iselm follows the same check-then-pass pattern as find but takes no start position, and
      // its uint result is returned unchanged.
      checkInt8();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(byte elm) {
      checkUint8();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(short elm) {
      checkInt16();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(ushort elm) {
      checkUint16();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(int elm) {
      checkInt32();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(uint elm) {
      checkUint32();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(long elm) {
      checkInt64();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(ulong elm) {
      checkUint64();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(double elm) {
      checkDouble();
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm);
      }
    }

    public uint iselm(bool elm) {
      checkBool();
      uint elm_ = elm ? (uint)1 : (uint)0;
      unsafe {
        return MdataC_iselm(m_hndl, (void *)&elm_);
      }
    }

    public uint iselm(string elm) {
      checkString();
      // Uses the same temporary-Str wrapping as find(string), so only a handle crosses into
      // MdataC_iselm.
      Str str = new Str(elm);
      return MdataC_iselm(m_hndl, str.m_hndl);
    }

    public uint iselm(Strpair elm) {
      checkStrpair();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Lpnt elm) {
      checkLpnt();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Lrect elm) {
      checkLrect();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Dpnt elm) {
      checkDpnt();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Drect elm) {
      checkDrect();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Spair elm) {
      checkSpair();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Lpair elm) {
      checkLpair();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Dpair elm) {
      checkDpair();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Rgb24 elm) {
      checkRgb24();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Ymddate elm) {
      checkYmddate();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Hmstime elm) {
      checkHmstime();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Mstr elm) {
      checkMstr();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Mstrpair elm) {
      checkMstrpair();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Rcrddscr elm) {
      checkRcrddscr();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Mrcrd elm) {
      checkMrcrd();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Mdata elm) {
      checkMdata();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }

    public uint iselm(Image elm) {
      checkImage();
      return MdataC_iselm(m_hndl, elm.m_hndl);
    }
//
    public Mdata append(sbyte elm) {
      // append mutates this object. After the type check, _append adds the element and throws
      // MemoryError unless the size grew by exactly one. Returning this allows chains such as
      // m.append(1).append(2) on an Int32 container.
      checkInt8();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(byte elm) {
      checkUint8();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(short elm) {
      checkInt16();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(ushort elm) {
      checkUint16();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(int elm) {
      checkInt32();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(uint elm) {
      checkUint32();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(long elm) {
      checkInt64();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(ulong elm) {
      checkUint64();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(double elm) {
      checkDouble();
      unsafe {
        return _append((void *)&elm);
      }
    }

    public Mdata append(bool elm) {
      checkBool();
      uint elm_ = elm ? (uint)1 : (uint)0;
      unsafe {
        return _append((void *)&elm_);
      }
    }

    public Mdata append(string elm) {
      checkString();
      Str str = new Str(elm);
      return _append(str.m_hndl);
    }

    public Mdata append(Strpair elm) {
      checkStrpair();
      return _append(elm.m_hndl);
    }

    public Mdata append(Lpnt elm) {
      checkLpnt();
      return _append(elm.m_hndl);
    }

    public Mdata append(Lrect elm) {
      checkLrect();
      return _append(elm.m_hndl);
    }

    public Mdata append(Dpnt elm) {
      checkDpnt();
      return _append(elm.m_hndl);
    }

    public Mdata append(Drect elm) {
      checkDrect();
      return _append(elm.m_hndl);
    }

    public Mdata append(Spair elm) {
      checkSpair();
      return _append(elm.m_hndl);
    }

    public Mdata append(Lpair elm) {
      checkLpair();
      return _append(elm.m_hndl);
    }

    public Mdata append(Dpair elm) {
      checkDpair();
      return _append(elm.m_hndl);
    }

    public Mdata append(Rgb24 elm) {
      checkRgb24();
      return _append(elm.m_hndl);
    }

    public Mdata append(Ymddate elm) {
      checkYmddate();
      return _append(elm.m_hndl);
    }

    public Mdata append(Hmstime elm) {
      checkHmstime();
      return _append(elm.m_hndl);
    }

    public Mdata append(Mstr elm) {
      checkMstr();
      return _append(elm.m_hndl);
    }

    public Mdata append(Mstrpair elm) {
      checkMstrpair();
      return _append(elm.m_hndl);
    }

    public Mdata append(Rcrddscr elm) {
      checkRcrddscr();
      return _append(elm.m_hndl);
    }

    public Mdata append(Mrcrd elm) {
      checkMrcrd();
      return _append(elm.m_hndl);
    }

    public Mdata append(Mdata elm) {
      checkMdata();
      // Adds elm as one nested element and works only when this container's type is Mdata. extend,
      // by contrast, adds elm's elements one by one.
      return _append(elm.m_hndl);
    }

    public Mdata append(Image elm) {
      checkImage();
      return _append(elm.m_hndl);
    }
//
    public Mdata concat_elm(sbyte elm) {
      // Unlike append, concat_elm returns a new Mdata built by _concat_elm from the returned
      // handle, so callers must use the result. The type check still runs against this object.
      checkInt8();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(byte elm) {
      checkUint8();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(short elm) {
      checkInt16();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(ushort elm) {
      checkUint16();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(int elm) {
      checkInt32();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(uint elm) {
      checkUint32();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(long elm) {
      checkInt64();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(ulong elm) {
      checkUint64();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(double elm) {
      checkDouble();
      unsafe {
        return _concat_elm((void *)&elm);
      }
    }

    public Mdata concat_elm(bool elm) {
      checkBool();
      uint elm_ = elm ? (uint)1 : (uint)0;
      unsafe {
        return _concat_elm((void *)&elm_);
      }
    }

    public Mdata concat_elm(string elm) {
      checkString();
      Str str = new Str(elm);
      return _concat_elm(str.m_hndl);
    }

    public Mdata concat_elm(Strpair elm) {
      checkStrpair();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Lpnt elm) {
      checkLpnt();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Lrect elm) {
      checkLrect();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Dpnt elm) {
      checkDpnt();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Drect elm) {
      checkDrect();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Spair elm) {
      checkSpair();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Lpair elm) {
      checkLpair();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Dpair elm) {
      checkDpair();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Rgb24 elm) {
      checkRgb24();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Ymddate elm) {
      checkYmddate();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Hmstime elm) {
      checkHmstime();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Mstr elm) {
      checkMstr();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Mstrpair elm) {
      checkMstrpair();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Rcrddscr elm) {
      checkRcrddscr();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Mrcrd elm) {
      checkMrcrd();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Mdata elm) {
      checkMdata();
      return _concat_elm(elm.m_hndl);
    }

    public Mdata concat_elm(Image elm) {
      checkImage();
      return _concat_elm(elm.m_hndl);
    }
//
    public int get(uint ind, ref sbyte buf) {
      // The value is read into a zero-initialized local and then copied, because taking the
      // address of a ref parameter would need fixed. buf is overwritten whatever result is, so
      // callers should consult result before trusting buf.
      checkInt8();
      sbyte var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref byte buf) {
      checkUint8();
      byte var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref short buf) {
      checkInt16();
      short var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref ushort buf) {
      checkUint16();
      ushort var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref int buf) {
      checkInt32();
      int var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref uint buf) {
      checkUint32();
      uint var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref long buf) {
      checkInt64();
      long var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref ulong buf) {
      checkUint64();
      ulong var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref double buf) {
      checkDouble();
      double var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        buf = var;
        return result;
      }
    }

    public int get(uint ind, ref bool buf) {
      checkBool();
      uint var = 0;
      unsafe {
        int result = MdataC_get(m_hndl, ind, (void *)&var);
        // Reads the four-byte 1/0 encoding into a uint and maps any nonzero value to true.
        buf = var != 0;
        return result;
      }
    }

    public int get(uint ind, ref string buf) {
      checkString();
      // A fresh Str receives the element, and the explicit string conversion then replaces buf's
      // previous reference.
      Str str = new Str();
      int result = MdataC_get(m_hndl, ind, str.m_hndl);
      buf = (string)str;
      return result;
    }

    public int get(uint ind, ref Strpair buf) {
      checkStrpair();
      // For wrapper types the element is written into the object buf already refers to, through
      // its handle. buf is never reassigned, so it must be a constructed instance; a null buf
      // throws NullReferenceException.
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Lpnt buf) {
      checkLpnt();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Lrect buf) {
      checkLrect();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Dpnt buf) {
      checkDpnt();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Drect buf) {
      checkDrect();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Spair buf) {
      checkSpair();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Lpair buf) {
      checkLpair();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Dpair buf) {
      checkDpair();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Rgb24 buf) {
      checkRgb24();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Ymddate buf) {
      checkYmddate();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Hmstime buf) {
      checkHmstime();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Mstr buf) {
      checkMstr();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Mstrpair buf) {
      checkMstrpair();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Rcrddscr buf) {
      checkRcrddscr();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Mrcrd buf) {
      checkMrcrd();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Mdata buf) {
      checkMdata();
      // Fills the existing container that buf refers to, and is accepted only when this
      // container's element type is Mdata.
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }

    public int get(uint ind, ref Image buf) {
      checkImage();
      return MdataC_get(m_hndl, ind, buf.m_hndl);
    }
//
    public int set(uint ind, sbyte val) {
      // set reports its outcome only through the int result and, unlike swap_elm and resize, does
      // not turn a failure into an exception. A wrong value type still throws TypeError from the
      // check.
      checkInt8();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, byte val) {
      checkUint8();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, short val) {
      checkInt16();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, ushort val) {
      checkUint16();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    /// <summary>
    /// For example, set(2, 7) passes index 2 and the address of the local val. On a container whose
    /// type fails checkInt32, the same call throws TypeError because 7 binds to this int overload.
    /// </summary>
    public int set(uint ind, int val) {
      checkInt32();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, uint val) {
      checkUint32();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, long val) {
      checkInt64();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, ulong val) {
      checkUint64();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, double val) {
      checkDouble();
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val);
      }
    }

    public int set(uint ind, bool val) {
      checkBool();
      uint val_ = val ? (uint)1 : (uint)0;
      unsafe {
        return MdataC_set(m_hndl, ind, (void *)&val_);
      }
    }

    public int set(uint ind, string val) {
      checkString();
      // The value is wrapped in a temporary Str whose handle is passed; the Str is not kept
      // afterwards.
      Str str = new Str(val);
      return MdataC_set(m_hndl, ind, str.m_hndl);
    }

    public int set(uint ind, Strpair val) {
      checkStrpair();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Lpnt val) {
      checkLpnt();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Lrect val) {
      checkLrect();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Dpnt val) {
      checkDpnt();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Drect val) {
      checkDrect();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Spair val) {
      checkSpair();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Lpair val) {
      checkLpair();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Dpair val) {
      checkDpair();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Rgb24 val) {
      checkRgb24();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Ymddate val) {
      checkYmddate();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Hmstime val) {
      checkHmstime();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Mstr val) {
      checkMstr();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Mstrpair val) {
      checkMstrpair();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Rcrddscr val) {
      checkRcrddscr();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Mrcrd val) {
      checkMrcrd();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Mdata val) {
      checkMdata();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }

    public int set(uint ind, Image val) {
      checkImage();
      return MdataC_set(m_hndl, ind, val.m_hndl);
    }
//
    public static Mdata operator+(Mdata m, sbyte elm) {
      // Each single-element operator+ delegates to concat_elm, so m + x returns a new Mdata and
      // m's own handle is not reassigned. Literal types decide the overload: m + 5 is checked as
      // Int32, while m + (sbyte)5 is checked as Int8.
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, byte elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, short elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, ushort elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, int elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, uint elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, long elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, ulong elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, double elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, bool elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, string elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Strpair elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Lpnt elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Lrect elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Dpnt elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Drect elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Spair elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Lpair elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Dpair elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Rgb24 elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Ymddate elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Hmstime elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Mstr elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Mstrpair elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Rcrddscr elm) {
      return m.concat_elm(elm);
    }
    public static Mdata operator+(Mdata m, Mrcrd elm) {
      return m.concat_elm(elm);
    }
    /// <summary>
    /// There is no Mdata element overload in this group. m + otherMdata resolves to the Mdata–Mdata
    /// operator above, which chooses between nesting and concatenation.
    /// </summary>
    public static Mdata operator+(Mdata m, Image elm) {
      return m.concat_elm(elm);
    }
//--------------------------------
// Methods for Dtype
//--------------------------------
    public static Dtype dVoid() { return new Dtype(MdataC_dVoid()); }
    /// <summary>
    /// Each factory wraps a freshly returned type handle in a new Dtype, so every call yields a
    /// distinct Dtype object. dVoid is the type the parameterless constructor uses.
    /// </summary>
    public static Dtype dInt8() { return new Dtype(MdataC_dInt8()); }
    public static Dtype dUint8() { return new Dtype(MdataC_dUint8()); }
    public static Dtype dInt16() { return new Dtype(MdataC_dInt16()); }
    public static Dtype dUint16() { return new Dtype(MdataC_dUint16()); }
    public static Dtype dInt32() { return new Dtype(MdataC_dInt32()); }
    public static Dtype dUint32() { return new Dtype(MdataC_dUint32()); }
    public static Dtype dInt64() { return new Dtype(MdataC_dInt64()); }
    public static Dtype dUint64() { return new Dtype(MdataC_dUint64()); }
    public static Dtype dDouble() { return new Dtype(MdataC_dDouble()); }
    public static Dtype dBool() { return new Dtype(MdataC_dBool()); }
    public static Dtype dString() { return new Dtype(MdataC_dString()); }
    public static Dtype dStrpair() { return new Dtype(MdataC_dStrpair()); }
    public static Dtype dPtr() { return new Dtype(MdataC_dPtr()); }
    public static Dtype dLpnt() { return new Dtype(MdataC_dLpnt()); }
    public static Dtype dLrect() { return new Dtype(MdataC_dLrect()); }
    public static Dtype dDpnt() { return new Dtype(MdataC_dDpnt()); }
    public static Dtype dDrect() { return new Dtype(MdataC_dDrect()); }
    public static Dtype dSpair() { return new Dtype(MdataC_dSpair()); }
    public static Dtype dLpair() { return new Dtype(MdataC_dLpair()); }
    public static Dtype dDpair() { return new Dtype(MdataC_dDpair()); }
    public static Dtype dRgb24() { return new Dtype(MdataC_dRgb24()); }
    public static Dtype dYmddate() { return new Dtype(MdataC_dYmddate()); }
    public static Dtype dHmstime() { return new Dtype(MdataC_dHmstime()); }
    public static Dtype dMstr() { return new Dtype(MdataC_dMstr()); }
    public static Dtype dMstrpair() { return new Dtype(MdataC_dMstrpair()); }
    public static Dtype dRcrddscr() { return new Dtype(MdataC_dRcrddscr()); }
    public static Dtype dMrcrd() { return new Dtype(MdataC_dMrcrd()); }
    public static Dtype dMdata() { return new Dtype(MdataC_dMdata()); }
    public static Dtype dImage() { return new Dtype(MdataC_dImage()); }
//--------------------------------
// Private Instance Methods
//--------------------------------
    private void checkInt8() {
      // Each check treats a zero result as a mismatch between this container's element type and
      // the overload's type, and throws TypeError with no message. Any nonzero result passes.
      if(MdataC_checkInt8(m_hndl) == 0) throw new TypeError();
    }
    private void checkUint8() {
      if(MdataC_checkUint8(m_hndl) == 0) throw new TypeError();
    }
    private void checkInt16() {
      if(MdataC_checkInt16(m_hndl) == 0) throw new TypeError();
    }
    private void checkUint16() {
      if(MdataC_checkUint16(m_hndl) == 0) throw new TypeError();
    }
    private void checkInt32() {
      if(MdataC_checkInt32(m_hndl) == 0) throw new TypeError();
    }
    private void checkUint32() {
      if(MdataC_checkUint32(m_hndl) == 0) throw new TypeError();
    }
    private void checkInt64() {
      if(MdataC_checkInt64(m_hndl) == 0) throw new TypeError();
    }
    private void checkUint64() {
      if(MdataC_checkUint64(m_hndl) == 0) throw new TypeError();
    }
    private void checkDouble() {
      if(MdataC_checkDouble(m_hndl) == 0) throw new TypeError();
    }
    private void checkBool() {
      if(MdataC_checkBool(m_hndl) == 0) throw new TypeError();
    }
    private void checkString() {
      if(MdataC_checkString(m_hndl) == 0) throw new TypeError();
    }
    private void checkStrpair() {
      if(MdataC_checkStrpair(m_hndl) == 0) throw new TypeError();
    }
    private void checkPtr() {
      if(MdataC_checkPtr(m_hndl) == 0) throw new TypeError();
    }
    private void checkLpnt() {
      if(MdataC_checkLpnt(m_hndl) == 0) throw new TypeError();
    }
    private void checkLrect() {
      if(MdataC_checkLrect(m_hndl) == 0) throw new TypeError();
    }
    private void checkDpnt() {
      if(MdataC_checkDpnt(m_hndl) == 0) throw new TypeError();
    }
    private void checkDrect() {
      if(MdataC_checkDrect(m_hndl) == 0) throw new TypeError();
    }
    private void checkSpair() {
      if(MdataC_checkSpair(m_hndl) == 0) throw new TypeError();
    }
    private void checkLpair() {
      if(MdataC_checkLpair(m_hndl) == 0) throw new TypeError();
    }
    private void checkDpair() {
      if(MdataC_checkDpair(m_hndl) == 0) throw new TypeError();
    }
    private void checkRgb24() {
      if(MdataC_checkRgb24(m_hndl) == 0) throw new TypeError();
    }
    private void checkYmddate() {
      if(MdataC_checkYmddate(m_hndl) == 0) throw new TypeError();
    }
    private void checkHmstime() {
      if(MdataC_checkHmstime(m_hndl) == 0) throw new TypeError();
    }
    private void checkMstr() {
      if(MdataC_checkMstr(m_hndl) == 0) throw new TypeError();
    }
    private void checkMstrpair() {
      if(MdataC_checkMstrpair(m_hndl) == 0) throw new TypeError();
    }
    private void checkRcrddscr() {
      if(MdataC_checkRcrddscr(m_hndl) == 0) throw new TypeError();
    }
    private void checkMrcrd() {
      if(MdataC_checkMrcrd(m_hndl) == 0) throw new TypeError();
    }
    private void checkMdata() {
      // The Mdata–Mdata operator+ calls MdataC_checkMdata directly and branches on the result
      // instead of throwing.
      if(MdataC_checkMdata(m_hndl) == 0) throw new TypeError();
    }
    private void checkImage() {
      if(MdataC_checkImage(m_hndl) == 0) throw new TypeError();
    }
//
    private Mdata _append(HandleRef hndl) {
      // The expected size is computed before appending and compared after, because MdataC_append's
      // result is not used. For example, size 4 must become 5 or MemoryError is thrown. At
      // uint.MaxValue the sum wraps to 0 in an unchecked context.
      uint s = size()+1;
      MdataC_append(m_hndl, hndl);
      if(size() != s)
        throw new MemoryError();
      return this;
    }
    private unsafe Mdata _append(void *p) {
      // This is the pointer variant of the same size check, used for primitive values. p points at
      // the public overload's stack copy and is valid only during that call.
      uint s = size()+1;
      MdataC_append(m_hndl, p);
      if(size() != s)
        throw new MemoryError();
      return this;
    }
//
    private Mdata _concat_elm(HandleRef hndl) {
        // Builds the result from the handle MdataC_concat_elm returns and, unlike _append, checks
        // no size.
        return new Mdata(MdataC_concat_elm(m_hndl, hndl));
    }
    private unsafe Mdata _concat_elm(void *p) {
        // This pointer twin likewise wraps the returned handle without a size check; p points at
        // the caller's stack copy of the value.
        return new Mdata(MdataC_concat_elm(m_hndl, p));
    }
  }

}
