/*
 * Wraps a native year-free clock value of hour, minute and second, held through the handle that
 * HmstimeC owns, so every read, write, copy and comparison is a call into lanlador.dll. Setters
 * change the native object in place and return the same wrapper, so calls can be chained as
 * t.sethour(1).setminute(2). The copy constructor first builds a zeroed native object and then
 * copies into it. Equality goes through the native equal call, and the == operator settles null
 * and same-reference cases before calling it.
 */
using System;


namespace lanlador
{
    public class Hmstime : HmstimeC
    {
        /// <summary>
        /// Builds a zeroed native object first and then copies the value at p into it; p is read
        /// but never adopted, so this wrapper never deletes it.
        /// </summary>
        unsafe internal Hmstime(void* p)
            : this()
        {
            HmstimeC_copy(m_hndl, p);
        }
        /// <summary>
        /// Adopts p as its own handle without copying, so the base finalizer will later pass p to
        /// HmstimeC_delete.
        /// </summary>
        internal Hmstime(IntPtr p)
            : base(p)
        {
        }

        /// <summary>
        /// Writes this value out to the raw memory at p, the reverse of the void* constructor.
        /// </summary>
        unsafe internal void save(void* p)
        {
            HmstimeC_copy(p, m_hndl);
        }
        public Hmstime(byte h, byte m, byte s)
            : base(h, m, s)
        {
        }

        public Hmstime()
            : this((byte)0, (byte)0, (byte)0)
        {
        }
        public Hmstime(Hmstime d)
            : this()
        {
            // A null d throws NullReferenceException when copy reads d.m_hndl.
            this.copy(d);
        }

        public byte gethour()
        {
            return HmstimeC_gethour(m_hndl);
        }

        public byte getminute()
        {
            return HmstimeC_getminute(m_hndl);
        }

        public byte getsecond()
        {
            return HmstimeC_getsecond(m_hndl);
        }

        public Hmstime sethour(byte h)
        {
            HmstimeC_sethour(m_hndl, h);
            // Returning this lets setters be chained on one object.
            return this;
        }

        public Hmstime setminute(byte m)
        {
            HmstimeC_setminute(m_hndl, m);
            return this;
        }

        public Hmstime setsecond(byte s)
        {
            HmstimeC_setsecond(m_hndl, s);
            return this;
        }

        public Hmstime copy(Hmstime d)
        {
            HmstimeC_copy(m_hndl, d.m_hndl);
            return this;
        }

        public bool equal(Hmstime d)
        {
            return HmstimeC_equal(m_hndl, d.m_hndl) != 0;
        }

        public override bool Equals(object obj)
        {
            // A null obj fails the is test, so Equals(null) returns false instead of throwing.
            if (!(obj is Hmstime))
                return false;
            return equal((Hmstime)obj);
        }

        public override int GetHashCode()
        {
            // Sums the three fields, so 1:2:3 and 3:2:1 both hash to 6; a setter call changes the
            // hash of an object already stored in a hash table.
            return gethour() + getminute() + getsecond();
        }

        public static bool operator ==(Hmstime d1, Hmstime d2)
        {
            // Catches both operands being null; the object casts below keep the null checks from
            // calling this overloaded operator again.
            if (Object.ReferenceEquals(d1, d2))
                return true;
            if ((object)d1 == null || (object)d2 == null)
                return false;

            return d1.Equals(d2);
        }

        public static bool operator !=(Hmstime d1, Hmstime d2)
        {
            return !(d1 == d2);
        }
        public override string ToString()
        {
            // Fields are printed without zero padding, so 9:5:0 rather than 09:05:00.
            return string.Format("{0}:{1}:{2}", gethour(), getminute(), getsecond());
        }
    }
}
