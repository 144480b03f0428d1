/*
 * Wraps a native year-month-day value held through YmddateC's handle, so every read, write, copy
 * and comparison is a call into lanlador.dll. Setters change the native object in place and return
 * the same wrapper for chaining. The copy and void* constructors first build a zeroed native
 * object and then copy into it. Equality uses the native equal call, and the == operator settles
 * null and same-reference cases before calling it.
 */
using System;


namespace lanlador
{
    public class Ymddate : YmddateC
    {
        /// <summary>
        /// Builds a zeroed native date and copies the value at p into it; p is only read, never
        /// adopted.
        /// </summary>
        unsafe internal Ymddate(void* p)
            : this()
        {
            YmddateC_copy(m_hndl, p);
        }
        /// <summary>
        /// Adopts p as its own handle, so the YmddateC finalizer later deletes it.
        /// </summary>
        internal Ymddate(IntPtr p)
            : base(p)
        {
        }

        /// <summary>
        /// Writes this value out to the raw memory at p, the reverse of the void* constructor.
        /// </summary>
        unsafe internal void save(void* p)
        {
            YmddateC_copy(p, m_hndl);
        }
        public Ymddate(UInt16 y, byte m, byte d)
            : base(y, m, d)
        {
        }

        public Ymddate()
            : this((UInt16)0, (byte)0, (byte)0)
        {
        }

        public Ymddate(Ymddate d)
            : this()
        {
            // A null d throws NullReferenceException when copy reads d.m_hndl.
            this.copy(d);
        }

        public UInt16 getyear()
        {
            return YmddateC_getyear(m_hndl);
        }

        public byte getmonth()
        {
            return YmddateC_getmonth(m_hndl);
        }

        public byte getday()
        {
            return YmddateC_getday(m_hndl);
        }

        public Ymddate setyear(UInt16 y)
        {
            YmddateC_setyear(m_hndl, y);
            return this;
        }

        public Ymddate setmonth(byte m)
        {
            YmddateC_setmonth(m_hndl, m);
            return this;
        }

        public Ymddate setday(byte d)
        {
            YmddateC_setday(m_hndl, d);
            return this;
        }

        public Ymddate copy(Ymddate d)
        {
            YmddateC_copy(m_hndl, d.m_hndl);
            return this;
        }

        public bool equal(Ymddate d)
        {
            return YmddateC_equal(m_hndl, d.m_hndl) != 0;
        }


        public override bool Equals(object obj)
        {
            // A null obj fails the is test, so Equals(null) returns false instead of throwing.
            if (!(obj is Ymddate))
                return false;
            return equal((Ymddate)obj);
        }

        public override int GetHashCode()
        {
            // Sums the fields in int arithmetic, at most 65535 + 255 + 255 = 66045, so it cannot
            // overflow; 10-1-2 and 10-2-1 both give 13.
            return getyear() + getmonth() + getday();
        }

        public static bool operator ==(Ymddate d1, Ymddate d2)
        {
            // Catches both operands being null; the object casts below keep the null checks from
            // calling this overloaded operator again.
            if (Object.ReferenceEquals(d1, d2))
                return true;
            if ((object)d1 == null || (object)d2 == null)
                return false;

            return d1.Equals(d2);
        }

        public static bool operator !=(Ymddate d1, Ymddate d2)
        {
            return !(d1 == d2);
        }
        public override string ToString()
        {
            // Fields are printed unpadded in year:month:day order, for example 10:1:2.
            return string.Format("{0}:{1}:{2}", getyear(), getmonth(), getday());
        }
    }
}
