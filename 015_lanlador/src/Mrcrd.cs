/*
 * Wraps a native record, whose fields are addressed by element index and field name, in a managed
 * class working through the handle m_hndl from MrcrdC. Whole-record operations such as copy, swap,
 * resize and compare pass straight to native calls. Negative results from swap_elm and resize
 * become exceptions. Each field type has a get/set pair that wraps the field name in a temporary
 * Str and returns the native status, plus named getX/setX helpers. Scalars travel by value or ref,
 * while object types are filled or read through their own native handles.
 */
using System;

namespace lanlador {
public class Mrcrd : MrcrdC {
	/// <summary>
	/// Builds a default record first, then copies the contents found at native pointer p into it.
	/// </summary>
	internal unsafe Mrcrd (void *p) : this() { MrcrdC_copy(m_hndl, p); }
	/// <summary>
	/// Passes p to the base constructor with no copy step here, unlike the void* overload above.
	/// </summary>
	internal Mrcrd (nint p) : base(p) {}
	/// <summary>
	/// Reverse of the void* constructor: copies this record's contents out into the native record
	/// at p.
	/// </summary>
	internal unsafe void save (void *p) { MrcrdC_copy(p, m_hndl); }

	/// <summary>
	/// d describes the fields and size is the initial element count given to the native
	/// constructor; it defaults to 0.
	/// </summary>
	public Mrcrd (Rcrddscr d, uint size = 0) : base(d, size) {}
	/// <summary>
	/// An empty descriptor with zero elements; the void* and copy constructors start from this
	/// before copying.
	/// </summary>
	public Mrcrd () : this(new Rcrddscr(), 0) {}
	/// <summary>
	/// Starts from a default record and copies o's contents in through the native copy call.
	/// </summary>
	public Mrcrd (Mrcrd o) : this() { copy(o); }

	public uint size () { return MrcrdC_size(m_hndl); }
	public bool empty () { return MrcrdC_empty(m_hndl)!=0; }
	/// <summary>
	/// clear, copy, swap, swap_elm and resize return this so calls can be chained, e.g.
	/// r.clear().resize(4).
	/// </summary>
	public Mrcrd clear () { MrcrdC_clear(m_hndl); return this; }
	public Mrcrd copy (Mrcrd r) { MrcrdC_copy(m_hndl, r.m_hndl); return this; }
	public Mrcrd swap (Mrcrd r) { MrcrdC_swap(m_hndl, r.m_hndl); return this; }
	public Mrcrd swap_elm (uint pos1, uint pos2) {
		// A negative native result is raised as IndexError with both positions in the message,
		// e.g. "pos1=0, pos2=7".
		if (MrcrdC_swap_elm(m_hndl, pos1, pos2)<0) throw new IndexError($"pos1={pos1}, pos2={pos2}");
		return this;
	}
	public bool equal (Mrcrd r) { return MrcrdC_equal(m_hndl, r.m_hndl)!=0; }
	/// <summary>
	/// Returns the native status as is, without throwing, unlike swap_elm and resize.
	/// </summary>
	public int redef (Rcrddscr d) { return MrcrdC_redef(m_hndl, d.m_hndl); }
	public Mrcrd resize (uint size) {
		// A negative result is raised as MemoryError whose message is just the requested size,
		// e.g. "4096".
		if (MrcrdC_resize(m_hndl, size)<0) throw new MemoryError($"{size}");
		return this;
	}
	/// <summary>
	/// Each call wraps the handle from the native getter in a new Rcrddscr object.
	/// </summary>
	public Rcrddscr getdscr () { return new Rcrddscr(MrcrdC_getdscr(m_hndl)); }

	/// <summary>
	/// Any argument that is not an Mrcrd, null included, compares unequal; otherwise the native
	/// equal call decides.
	/// </summary>
	public override bool Equals (object obj) { return (obj is Mrcrd) ? equal((Mrcrd)obj) : false; }
	/// <summary>
	/// The element count serves as the hash, so all records of the same size share a hash and
	/// Equals settles the rest.
	/// </summary>
	public override int GetHashCode () { return (int)size(); }
	public static bool operator== (Mrcrd m1, Mrcrd m2) {
		// The identity check also covers both operands being null, so null == null is true without
		// calling Equals.
		if (Object.ReferenceEquals(m1, m2)) return true;
		// With exactly one null operand the result is false, which keeps Equals from being called
		// on a null receiver.
		if (m1 is null || m2 is null) return false;
		return m1.Equals(m2);
	}
	public static bool operator!= (Mrcrd m1, Mrcrd m2) { return !(m1==m2); }

	/// <summary>
	/// Each typed get/set wraps the field name in a fresh Str and passes the element index ind
	/// through unchanged; the int result is the native status and is not checked here.
	/// </summary>
	public int get (uint ind, string name, ref sbyte buf) {
		var s = new Str(name);
		return MrcrdC_getInt8(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, sbyte val) {
		var s = new Str(name);
		return MrcrdC_setInt8(m_hndl, ind, s.m_hndl, val);
	}
	/// <summary>
	/// The getX helpers start from zero and drop the status, so a read that the native side does
	/// not fill returns that zero.
	/// </summary>
	public sbyte getInt8 (uint ind, string name) { sbyte x = 0; get(ind, name, ref x); return x; }
	public int setInt8 (uint ind, string name, sbyte val) { return set(ind, name, val); }

	/// <summary>
	/// The unsigned, wider integer and double overloads below repeat the Int8 pattern, each with
	/// its matching native function.
	/// </summary>
	public int get (uint ind, string name, ref byte buf) {
		var s = new Str(name);
		return MrcrdC_getUint8(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, byte val) {
		var s = new Str(name);
		return MrcrdC_setUint8(m_hndl, ind, s.m_hndl, val);
	}
	public byte getUint8 (uint ind, string name) { byte x = 0; get(ind, name, ref x); return x; }
	public int setUint8 (uint ind, string name, byte val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref short buf) {
		var s = new Str(name);
		return MrcrdC_getInt16(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, short val) {
		var s = new Str(name);
		return MrcrdC_setInt16(m_hndl, ind, s.m_hndl, val);
	}
	public short getInt16 (uint ind, string name) { short x = 0; get(ind, name, ref x); return x; }
	public int setInt16 (uint ind, string name, short val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref ushort buf) {
		var s = new Str(name);
		return MrcrdC_getUint16(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, ushort val) {
		var s = new Str(name);
		return MrcrdC_setUint16(m_hndl, ind, s.m_hndl, val);
	}
	public ushort getUint16 (uint ind, string name) { ushort x = 0; get(ind, name, ref x); return x; }
	public int setUint16 (uint ind, string name, ushort val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref int buf) {
		var s = new Str(name);
		return MrcrdC_getInt32(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, int val) {
		var s = new Str(name);
		return MrcrdC_setInt32(m_hndl, ind, s.m_hndl, val);
	}
	public int getInt32 (uint ind, string name) { int x = 0; get(ind, name, ref x); return x; }
	public int setInt32 (uint ind, string name, int val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref uint buf) {
		var s = new Str(name);
		return MrcrdC_getUint32(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, uint val) {
		var s = new Str(name);
		return MrcrdC_setUint32(m_hndl, ind, s.m_hndl, val);
	}
	public uint getUint32 (uint ind, string name) { uint x = 0; get(ind, name, ref x); return x; }
	public int setUint32 (uint ind, string name, uint val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref long buf) {
		var s = new Str(name);
		return MrcrdC_getInt64(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, long val) {
		var s = new Str(name);
		return MrcrdC_setInt64(m_hndl, ind, s.m_hndl, val);
	}
	public long getInt64 (uint ind, string name) { long x = 0; get(ind, name, ref x); return x; }
	public int setInt64 (uint ind, string name, long val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref ulong buf) {
		var s = new Str(name);
		return MrcrdC_getUint64(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, ulong val) {
		var s = new Str(name);
		return MrcrdC_setUint64(m_hndl, ind, s.m_hndl, val);
	}
	public ulong getUint64 (uint ind, string name) { ulong x = 0; get(ind, name, ref x); return x; }
	public int setUint64 (uint ind, string name, ulong val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref double buf) {
		var s = new Str(name);
		return MrcrdC_getDouble(m_hndl, ind, s.m_hndl, ref buf);
	}
	public int set (uint ind, string name, double val) {
		var s = new Str(name);
		return MrcrdC_setDouble(m_hndl, ind, s.m_hndl, val);
	}
	public double getDouble (uint ind, string name) { double x = 0; get(ind, name, ref x); return x; }
	public int setDouble (uint ind, string name, double val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref bool buf) {
		var s = new Str(name);
		// Native bools travel as uint: the read lands in tmp, and any non-zero value becomes true.
		uint tmp = 0;
		var retval = MrcrdC_getBool(m_hndl, ind, s.m_hndl, ref tmp);
		buf = (tmp!=0);
		return retval;
	}
	public int set (uint ind, string name, bool val) {
		var s = new Str(name);
		// true is sent as 1 and false as 0.
		return MrcrdC_setBool(m_hndl, ind, s.m_hndl, (uint)(val ? 1 : 0));
	}
	public bool getBool (uint ind, string name) { bool x = false; get(ind, name, ref x); return x; }
	public int setBool (uint ind, string name, bool val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref string buf) {
		var s = new Str(name);
		// The value is read into a temporary native string and then converted; buf is overwritten
		// whatever status the native call returns.
		var tmp = new Str();
		var retval = MrcrdC_getString(m_hndl, ind, s.m_hndl, tmp.m_hndl);
		buf = tmp.ToString();
		return retval;
	}
	public int set (uint ind, string name, string val) {
		var s = new Str(name);
		// The value is wrapped in its own Str so the native setter receives a native string
		// handle.
		var tmp = new Str(val);
		return MrcrdC_setString(m_hndl, ind, s.m_hndl, tmp.m_hndl);
	}
	public string getString (uint ind, string name) { string x = ""; get(ind, name, ref x); return x; }
	public int setString (uint ind, string name, string val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Strpair buf) {
		var s = new Str(name);
		// Object-typed overloads pass buf's own handle, so the native call fills the caller's
		// existing object in place; the ref is never reassigned, and a null buf throws on the
		// m_hndl access.
		return MrcrdC_getStrpair(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Strpair val) {
		var s = new Str(name);
		return MrcrdC_setStrpair(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	/// <summary>
	/// new() creates the Strpair the native getter writes into, so each call returns a fresh
	/// object.
	/// </summary>
	public Strpair getStrpair (uint ind, string name) { Strpair x = new(); get(ind, name, ref x); return x; }
	public int setStrpair (uint ind, string name, Strpair val) { return set(ind, name, val); }

	public ulong getPtr (uint ind, string name) {
		var s = new Str(name);
		ulong ptr = 0;
		// Pointer fields are exchanged as ulong; the status is discarded, and ptr stays 0 if the
		// native call writes nothing.
		MrcrdC_getPtr(m_hndl, ind, s.m_hndl, ref ptr);
		return ptr;
	}
	/// <summary>
	/// Unlike getPtr, setPtr returns the native status.
	/// </summary>
	public int setPtr (uint ind, string name, ulong val) {
		var s = new Str(name);
		return MrcrdC_setPtr(m_hndl, ind, s.m_hndl, val);
	}

	/// <summary>
	/// Lpnt and the rectangle, pair, color, date and time types below follow the same in-place
	/// handle pattern as Strpair.
	/// </summary>
	public int get (uint ind, string name, ref Lpnt buf) {
		var s = new Str(name);
		return MrcrdC_getLpnt(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Lpnt val) {
		var s = new Str(name);
		return MrcrdC_setLpnt(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Lpnt getLpnt (uint ind, string name) { Lpnt x = new(); get(ind, name, ref x); return x; }
	public int setLpnt (uint ind, string name, Lpnt val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Lrect buf) {
		var s = new Str(name);
		return MrcrdC_getLrect(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Lrect val) {
		var s = new Str(name);
		return MrcrdC_setLrect(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Lrect getLrect (uint ind, string name) { Lrect x = new(); get(ind, name, ref x); return x; }
	public int setLrect (uint ind, string name, Lrect val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Dpnt buf) {
		var s = new Str(name);
		return MrcrdC_getDpnt(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Dpnt val) {
		var s = new Str(name);
		return MrcrdC_setDpnt(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Dpnt getDpnt (uint ind, string name) { Dpnt x = new(); get(ind, name, ref x); return x; }
	public int setDpnt (uint ind, string name, Dpnt val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Drect buf) {
		var s = new Str(name);
		return MrcrdC_getDrect(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Drect val) {
		var s = new Str(name);
		return MrcrdC_setDrect(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Drect getDrect (uint ind, string name) { Drect x = new(); get(ind, name, ref x); return x; }
	public int setDrect (uint ind, string name, Drect val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Spair buf) {
		var s = new Str(name);
		return MrcrdC_getSpair(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Spair val) {
		var s = new Str(name);
		return MrcrdC_setSpair(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Spair getSpair (uint ind, string name) { Spair x = new(); get(ind, name, ref x); return x; }
	public int setSpair (uint ind, string name, Spair val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Lpair buf) {
		var s = new Str(name);
		return MrcrdC_getLpair(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Lpair val) {
		var s = new Str(name);
		return MrcrdC_setLpair(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Lpair getLpair (uint ind, string name) { Lpair x = new(); get(ind, name, ref x); return x; }
	public int setLpair (uint ind, string name, Lpair val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Dpair buf) {
		var s = new Str(name);
		return MrcrdC_getDpair(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Dpair val) {
		var s = new Str(name);
		return MrcrdC_setDpair(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Dpair getDpair (uint ind, string name) { Dpair x = new(); get(ind, name, ref x); return x; }
	public int setDpair (uint ind, string name, Dpair val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Rgb24 buf) {
		var s = new Str(name);
		return MrcrdC_getRgb24(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Rgb24 val) {
		var s = new Str(name);
		return MrcrdC_setRgb24(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Rgb24 getRgb24 (uint ind, string name) { Rgb24 x = new(); get(ind, name, ref x); return x; }
	public int setRgb24 (uint ind, string name, Rgb24 val) { return set(ind, name, val); }

	/// <summary>
	/// Ymddate values are filled in place through their handle, like the types above.
	/// </summary>
	public int get (uint ind, string name, ref Ymddate buf) {
		var s = new Str(name);
		return MrcrdC_getYmddate(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Ymddate val) {
		var s = new Str(name);
		return MrcrdC_setYmddate(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Ymddate getYmddate (uint ind, string name) { Ymddate x = new(); get(ind, name, ref x); return x; }
	public int setYmddate (uint ind, string name, Ymddate val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Hmstime buf) {
		var s = new Str(name);
		return MrcrdC_getHmstime(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Hmstime val) {
		var s = new Str(name);
		return MrcrdC_setHmstime(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Hmstime getHmstime (uint ind, string name) { Hmstime x = new(); get(ind, name, ref x); return x; }
	public int setHmstime (uint ind, string name, Hmstime val) { return set(ind, name, val); }

	/// <summary>
	/// Mstr is passed by handle both ways; getMstr returns a new Mstr filled by the native getter.
	/// </summary>
	public int get (uint ind, string name, ref Mstr buf) {
		var s = new Str(name);
		return MrcrdC_getMstr(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Mstr val) {
		var s = new Str(name);
		return MrcrdC_setMstr(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Mstr getMstr (uint ind, string name) { Mstr x = new(); get(ind, name, ref x); return x; }
	public int setMstr (uint ind, string name, Mstr val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Mstrpair buf) {
		var s = new Str(name);
		return MrcrdC_getMstrpair(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Mstrpair val) {
		var s = new Str(name);
		return MrcrdC_setMstrpair(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Mstrpair getMstrpair (uint ind, string name) { Mstrpair x = new(); get(ind, name, ref x); return x; }
	public int setMstrpair (uint ind, string name, Mstrpair val) { return set(ind, name, val); }

	/// <summary>
	/// Nested record: buf must already be an Mrcrd, whose native storage the getter fills.
	/// </summary>
	public int get (uint ind, string name, ref Mrcrd buf) {
		var s = new Str(name);
		return MrcrdC_getMrcrd(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Mrcrd val) {
		var s = new Str(name);
		return MrcrdC_setMrcrd(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	/// <summary>
	/// Starts from a default record with an empty descriptor and size 0, then lets the native
	/// getter fill it.
	/// </summary>
	public Mrcrd getMrcrd (uint ind, string name) { Mrcrd x = new(); get(ind, name, ref x); return x; }
	public int setMrcrd (uint ind, string name, Mrcrd val) { return set(ind, name, val); }

	/// <summary>
	/// Mdata follows the same in-place handle pattern.
	/// </summary>
	public int get (uint ind, string name, ref Mdata buf) {
		var s = new Str(name);
		return MrcrdC_getMdata(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Mdata val) {
		var s = new Str(name);
		return MrcrdC_setMdata(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	public Mdata getMdata (uint ind, string name) { Mdata x = new(); get(ind, name, ref x); return x; }
	public int setMdata (uint ind, string name, Mdata val) { return set(ind, name, val); }

	public int get (uint ind, string name, ref Image buf) {
		var s = new Str(name);
		return MrcrdC_getImage(m_hndl, ind, s.m_hndl, buf.m_hndl);
	}
	public int set (uint ind, string name, Image val) {
		var s = new Str(name);
		return MrcrdC_setImage(m_hndl, ind, s.m_hndl, val.m_hndl);
	}
	/// <summary>
	/// getImage returns a new Image filled through its handle; the status from get is dropped, as
	/// in the other helpers.
	/// </summary>
	public Image getImage (uint ind, string name) { Image x = new(); get(ind, name, ref x); return x; }
	public int setImage (uint ind, string name, Image val) { return set(ind, name, val); }
}

}
