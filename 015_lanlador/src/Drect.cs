/*
 * Wraps a rectangle held in native memory behind a managed object with left, top, right and bottom
 * coordinates as doubles. Each call goes straight through to a DrectC_ function in lanlador.dll on
 * the handle from the base class. Methods that change the rect in place return this, so calls can
 * be chained. Methods and operators that build a result hand back a new Drect that owns a fresh
 * native object. Equality and hashing are defined in managed code on top of the native
 * comparisons.
 */
using System;
using System.Text;

namespace lanlador {
//------------------------------------------------------------------------------

public class Drect : DrectC
{
    // internals
    internal unsafe Drect(void* p) : this() { DrectC_copy(m_hndl, p); }
    /// <summary>
    /// Wraps a handle that a native call has just created, as scale, intersect and union do. The
    /// base finalizer later deletes it, so the same pointer must not be wrapped by a second Drect.
    /// </summary>
    internal Drect(IntPtr p) : base(p) { }
    /// <summary>
    /// Writes this rect's value into raw memory at p. The unsafe constructor above is the reverse:
    /// it first builds a 0,0,0,0 rect and then copies from p into it.
    /// </summary>
    internal unsafe void save(void* p) { DrectC_copy(p, m_hndl); }

    // ctors/dtor
    public Drect() : this(0,0,0,0) { }
    public Drect(double l, double t, double r, double b) : base(l, t, r, b) { }
    /// <summary>
    /// Creates a separate native rect and copies p into it, so later in-place changes to either
    /// object do not reach the other.
    /// </summary>
    public Drect(Drect p) : this() { copy(p); }

    // public -- equal/compare
    public Drect copy(Drect r)              { DrectC_copy(m_hndl, r.m_hndl); return this; }
    public bool equal(Drect r)              { return DrectC_equal(m_hndl, r.m_hndl) == 0 ? false : true; }
    public bool empty()                     { return DrectC_empty(m_hndl) == 0 ? false : true; }

    // public -- points
    public double left()                    { return DrectC_left(m_hndl); }
    public double top()                     { return DrectC_top(m_hndl); }
    public double right()                   { return DrectC_right(m_hndl); }
    public double bottom()                  { return DrectC_bottom(m_hndl); }

    // public -- dimensions
    public double width()                   { return DrectC_width(m_hndl); }
    public double height()                  { return DrectC_height(m_hndl); }

    // public -- points/dimensions
    public Dpnt size()                      { return new Dpnt(DrectC_size(m_hndl)); }
    public Dpnt center()                    { return new Dpnt(DrectC_center(m_hndl)); }

    // public -- hit
    public bool inside(Dpnt p)              { return DrectC_inside(m_hndl, p.m_hndl) == 0 ? false : true; }
    /// <summary>
    /// Checks each axis separately in managed code. Because of short-circuiting, inside_y is not
    /// called once x falls outside.
    /// </summary>
    public bool inside(double x, double y)  { return inside_x(x) && inside_y(y); }
    public bool inside_x(double x)          { return DrectC_inside_x(m_hndl, x) == 0 ? false : true; }
    public bool inside_y(double y)          { return DrectC_inside_y(m_hndl, y) == 0 ? false : true; }

    // public -- area
    public bool subrect(Drect r)            { return DrectC_subrect(m_hndl, r.m_hndl) == 0 ? false : true; }

    // public -- manipulate
    public Drect normalize()                { DrectC_normalize(m_hndl); return this; }
    /// <summary>
    /// The methods from normalize through extend change this native rect in place and return this.
    /// The scale, intersect and union methods below leave this unchanged and return a new Drect.
    /// </summary>
    public Drect shift(Dpnt p)              { DrectC_shift(m_hndl, p.m_hndl); return this; }
    public Drect shift(double x, double y)  { DrectC_shift_xy(m_hndl, x, y); return this; }
    public Drect inflate(Dpnt p)            { DrectC_inflate(m_hndl, p.m_hndl); return this; }
    public Drect inflate(double x, double y) { DrectC_inflate_xy(m_hndl, x, y); return this; }
    public Drect mul(double c)              { DrectC_mul(m_hndl, c); return this; }
    public Drect clip(Drect p)              { DrectC_clip(m_hndl, p.m_hndl); return this; }
    public Drect extend(Drect p)            { DrectC_extend(m_hndl, p.m_hndl); return this; }

    public Drect scale(double c)            { return new Drect(DrectC_scale(m_hndl, c)); }
    public Drect intersect(Drect p)         { return new Drect(DrectC_intersect(m_hndl, p.m_hndl)); }
    public Drect union(Drect p)             { return new Drect(DrectC_union(m_hndl, p.m_hndl)); }

    // operations

    public override bool Equals(object obj)
    {
        if (obj is Drect == false) return false;
        return equal((Drect)obj);
    }

    public override int GetHashCode()
    {
        // The hash uses only the width and height, so rects that differ only in position hash
        // alike. Width 4 and height 3 give d = 1.0, whose bits are 0x3FF0000000000000. The two
        // halves are 0 and 0x3FF00000, so the hash is 0x3FF00000. XOR gives the same result in
        // either byte order. Any square gives d = 0 and therefore hash 0.
        double d = Math.Abs(width()) - Math.Abs(height());
        byte[] bytes = BitConverter.GetBytes(d);
        int i1 = BitConverter.ToInt32(bytes, 0);
        int i2 = BitConverter.ToInt32(bytes, 4);
        return i1 ^ i2;
    }

    public static bool operator==(Drect r1, Drect r2)
    {
        // The reference check also covers the case where both are null. The casts to object keep
        // the null test from calling this operator again.
        if (Object.ReferenceEquals(r1, r2)) return true;
        if ((object)r1 == null || (object)r2 == null) return false;
        return r1.Equals(r2);
    }

    public static bool operator!=(Drect r1, Drect r2)
    {
        return !(r1 == r2);
    }
        
    public override string ToString()
    {
        return String.Format("{0}:{1}:{2}:{3}", left(), top(), right(), bottom());
    }

    /// <summary>
    /// Copies r before shifting, so the operands stay unchanged. The minus operator does the same
    /// with the negated point.
    /// </summary>
    public static Drect operator+(Drect r, Dpnt p) { Drect r2 = new Drect(r); return r2.shift(p); }
    public static Drect operator-(Drect r, Dpnt p) { Drect r2 = new Drect(r); return r2.shift(-p); }
    public static Drect operator*(Drect r, double c) { return r.scale(c); }
    /// <summary>
    /// Division is turned into scaling by the reciprocal: dividing by 4 calls scale(0.25). Because
    /// c is a double, c = 0 gives an infinite factor rather than an exception.
    /// </summary>
    public static Drect operator/(Drect r, double c) { return r.scale(1 / c); }
    public static Drect operator&(Drect r1, Drect r2) { return r1.intersect(r2); }
    public static Drect operator|(Drect r1, Drect r2) { return r1.union(r2); }
}

//------------------------------------------------------------------------------

}
