/*
 * Wraps a native integer rectangle held through LrectC's handle, exposing its edges, size, center,
 * containment tests and transforms. Methods that return this, such as shift, inflate, mul, clip,
 * extend and normalize, change the native rectangle in place. By contrast, scale, intersect and
 * union wrap a fresh native result in a new Lrect. The operators build on these methods, and + and
 * - shift a copy, so the left operand keeps its value.
 */
using System;

namespace lanlador
{
    public class Lrect : LrectC
    {
        /// <summary>
        /// Starts from a zero rectangle and copies the value at p into it; p is only read, never
        /// adopted.
        /// </summary>
        unsafe internal Lrect(void* p)
            : this()
        {
            LrectC_copy(m_hndl, p);
        }
        /// <summary>
        /// Takes over p, which the LrectC finalizer later deletes; scale, intersect and union use
        /// this to hand their native results to a wrapper.
        /// </summary>
        internal Lrect(IntPtr p)
            : base(p)
        {
        }

        /// <summary>
        /// Writes this rectangle out to the raw memory at p.
        /// </summary>
        unsafe internal void save(void* p)
        {
            LrectC_copy(p, m_hndl);
        }
        public Lrect()
            : this(0, 0, 0, 0)
        {
        }

        public Lrect(Int32 l, Int32 t, Int32 r, Int32 b)
            : base(l, t, r, b)
        {
        }

        public Lrect(Lrect p)
            : this()
        {
            // A null p throws NullReferenceException when copy reads r.m_hndl.
            this.copy(p);
        }

        public Lrect copy(Lrect r)
        {
            LrectC_copy(m_hndl, r.m_hndl); return this;
        }

        public bool equal(Lrect r)
        {
            return LrectC_equal(m_hndl, r.m_hndl) != 0;
        }

        public bool empty()
        {
            return LrectC_empty(m_hndl) != 0;
        }

        public Int32 left()
        {
            return LrectC_left(m_hndl);
        }

        public Int32 top()
        {
            return LrectC_top(m_hndl);
        }

        public Int32 right()
        {
            return LrectC_right(m_hndl);
        }

        public Int32 bottom()
        {
            return LrectC_bottom(m_hndl);
        }

        public Int32 width()
        {
            return LrectC_width(m_hndl);
        }

        public Int32 height()
        {
            return LrectC_height(m_hndl);
        }

        public Lpnt size()
        {
            // Wraps the pointer returned by the native call in a new Lpnt each time, so repeated
            // calls give separate objects.
            return new Lpnt(LrectC_size(m_hndl));
        }

        public Lpnt center()
        {
            return new Lpnt(LrectC_center(m_hndl));
        }

        public bool inside(Lpnt p)
        {
            return LrectC_inside(m_hndl, p.m_hndl) != 0;
        }
        public bool inside(Int32 x, Int32 y)
        {
            // Short-circuits: when x is outside, inside_y is never called.
            return inside_x(x) && inside_y(y);
        }

        public bool inside_x(Int32 x)
        {
            return LrectC_inside_x(m_hndl, x) != 0;
        }

        public bool inside_y(Int32 y)
        {
            return LrectC_inside_y(m_hndl, y) != 0;
        }

        public bool subrect(Lrect r)
        {
            return LrectC_subrect(m_hndl, r.m_hndl) != 0;
        }

        public Lrect normalize()
        {
            // Changes this rectangle in place and returns it, so the result can be chained into
            // another call.
            LrectC_normalize(m_hndl); return this;
        }


        public Lrect shift(Lpnt p)
        {
            LrectC_shift(m_hndl, p.m_hndl); return this;
        }

        public Lrect shift(Int32 x, Int32 y)
        {
            LrectC_shift_xy(m_hndl, x, y); return this;
        }

        public Lrect inflate(Lpnt p)
        {
            LrectC_inflate(m_hndl, p.m_hndl); return this;
        }

        public Lrect inflate(Int32 x, Int32 y)
        {
            LrectC_inflate_xy(m_hndl, x, y); return this;
        }

        /// <summary>
        /// Changes this rectangle in place; scale takes the same factor but leaves its result in a
        /// new Lrect.
        /// </summary>
        public Lrect mul(Int32 c)
        {
            LrectC_mul(m_hndl, c); return this;
        }

        public Lrect clip(Lrect p)
        {
            LrectC_clip(m_hndl, p.m_hndl); return this;
        }

        public Lrect extend(Lrect p)
        {
            LrectC_extend(m_hndl, p.m_hndl); return this;
        }

        /// <summary>
        /// Returns a new wrapper that owns the native rectangle produced by LrectC_scale.
        /// </summary>
        public Lrect scale(Int32 c)
        {
            return new Lrect(LrectC_scale(m_hndl, c));
        }

        public Lrect intersect(Lrect p)
        {
            // Returns a new wrapper around the native result; operator & is built on this call.
            return new Lrect(LrectC_intersect(m_hndl, p.m_hndl));
        }

        public Lrect union(Lrect p)
        {
            return new Lrect(LrectC_union(m_hndl, p.m_hndl));
        }
        public override bool Equals(object obj)
        {
            if (!(obj is Lrect))
                return false;
            return equal((Lrect)obj);
        }

        public override int GetHashCode()
        {
            // XORs width and height, so a 4 by 6 rectangle gives 4 ^ 6 = 2; position is ignored,
            // so same-sized rectangles anywhere share a hash.
            Int32 w = LrectC_width(this.m_hndl);
            Int32 h = LrectC_height(this.m_hndl);
            return w ^ h;
        }

        public static bool operator ==(Lrect r1, Lrect r2)
        {
            // Catches both operands being null; the object casts below keep the null checks from
            // calling this overloaded operator again.
            if (Object.ReferenceEquals(r1, r2))
                return true;
            if ((object)r1 == null || (object)r2 == null)
                return false;

            return r1.Equals(r2);
        }

        public static bool operator !=(Lrect r1, Lrect r2)
        {
            return !(r1 == r2);
        }
        public override string ToString()
        {
            // Prints the edges in the order left:top:right:bottom, for example 0:0:10:20.
            return string.Format("{0}:{1}:{2}:{3}", left(), top(), right(), bottom());
        }

        public static Lrect operator +(Lrect r, Lpnt p)
        {
            // Copies first so that shift changes the copy rather than r.
            Lrect temp = new Lrect(r);
            return temp.shift(p);
        }

        public static Lrect operator -(Lrect r, Lpnt p)
        {
            Lrect temp = new Lrect(r);
            // Shifts the copy by the point negated with Lpnt's unary minus.
            return temp.shift(-p);
        }

        public static Lrect operator *(Lrect r, Int32 c)
        {
            // Same as r.scale(c), which returns a new Lrect; mul is the in-place form.
            return r.scale(c);
        }

        public static Lrect operator &(Lrect r1, Lrect r2)
        {
            return r1.intersect(r2);
        }

        public static Lrect operator |(Lrect r1, Lrect r2)
        {
            return r1.union(r2);
        }
    }
}
