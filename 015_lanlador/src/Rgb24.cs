/*
 * Wraps a 24-bit colour object that lives in lanlador.dll. Rgb24C owns the native pointer through
 * a HandleRef, frees it in its finalizer, and declares the protected Cdecl imports that read,
 * write, copy and compare the channels. Rgb24 builds the public API on them: per-channel getters,
 * setters that return the object for chaining, copies to and from raw native memory, and value
 * equality that defers to the native compare. Each instance holds its own native object, and all
 * channel access goes through the native calls.
 */
namespace lanlador
{
    using System;

    //---------------------------------------------------------------------------
    // class Rgb24C

    public class Rgb24C
    {
        /// <summary>
        /// Adopts an existing native pointer without allocating; the finalizer will still pass it
        /// to Rgb24C_delete, so this instance ends up deleting it.
        /// </summary>
        protected Rgb24C (IntPtr p)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, p);
        }

        /// <summary>
        /// Allocates a new native colour with the three channel values.
        /// </summary>
        protected Rgb24C(byte r, byte g, byte b)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, Rgb24C_new(r, g, b));
        }

        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern IntPtr Rgb24C_new(byte r, byte g, byte b);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern void Rgb24C_delete(System.Runtime.InteropServices.HandleRef self);

        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern byte Rgb24C_getred(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern byte Rgb24C_getgreen(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern byte Rgb24C_getblue(System.Runtime.InteropServices.HandleRef self);

        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern void Rgb24C_setred(System.Runtime.InteropServices.HandleRef self, byte r);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern void Rgb24C_setgreen(System.Runtime.InteropServices.HandleRef self, byte g);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern void Rgb24C_setblue(System.Runtime.InteropServices.HandleRef self, byte b);

        /// <summary>
        /// In each Rgb24C_copy overload the first argument is the destination and the second the
        /// source, as copy() and save() use them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern void Rgb24C_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern unsafe void Rgb24C_copy(System.Runtime.InteropServices.HandleRef self, void* c);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern unsafe void Rgb24C_copy(void* self, System.Runtime.InteropServices.HandleRef c);

        /// <summary>
        /// Returns nonzero for equal colours; equal() turns that into a bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        protected static extern uint Rgb24C_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);

        /// <summary>
        /// Frees the native object once the managed wrapper is collected; the HandleRef keeps this
        /// object alive for the length of the call.
        /// </summary>
        ~Rgb24C()
        {
            Rgb24C_delete(m_hndl);
        }

        internal System.Runtime.InteropServices.HandleRef m_hndl;
    }

    //---------------------------------------------------------------------------
    // class Rgb24

    public class Rgb24 : Rgb24C
    {
        /// <summary>
        /// Allocates a black colour through this() and then overwrites it with the colour found at
        /// p.
        /// </summary>
        internal unsafe Rgb24 (void* p) : this()
        {
            Rgb24C_copy(m_hndl, p);
        }

        internal Rgb24 (IntPtr p) : base(p)
        {
        }

        /// <summary>
        /// Writes this colour into the native memory at p, the reverse direction of the void*
        /// constructor.
        /// </summary>
        internal unsafe void save(void* p)
        {
            Rgb24C_copy(p, m_hndl);
        }

        public Rgb24(byte r, byte g, byte b) : base(r, g, b)
        {
        }

        /// <summary>
        /// Default colour is black, 0:0:0.
        /// </summary>
        public Rgb24() : this (0,0,0)
        {
        }

        /// <summary>
        /// Allocates its own native object before copying, so later changes to c or to the new
        /// colour do not affect the other.
        /// </summary>
        public Rgb24(Rgb24 c) : this()
        {
            copy(c);
        }

        public byte getred()
        {
            return Rgb24C_getred(m_hndl);
        }
        
        public byte getgreen()
        {
            return Rgb24C_getgreen(m_hndl);
        }
        
        public byte getblue()
        {
            return Rgb24C_getblue(m_hndl);
        }
    

        /// <summary>
        /// Setters return this, so calls chain: new Rgb24().setred(255).setblue(16) gives 255:0:16.
        /// </summary>
        public Rgb24 setred(byte r)
        {
            Rgb24C_setred(m_hndl, r);

            return this;
        }
        
        public Rgb24 setgreen(byte g)
        {
            Rgb24C_setgreen(m_hndl, g);

            return this;
        }
        
        public Rgb24 setblue(byte b)
        {
            Rgb24C_setblue(m_hndl, b);

            return this;
        }
        
        /// <summary>
        /// c must not be null, since its handle is read directly; the returned this allows
        /// chaining.
        /// </summary>
        public Rgb24 copy(Rgb24 c)
        {
            Rgb24C_copy(m_hndl, c.m_hndl);

            return this;
        }

        public bool equal(Rgb24 c)
        {
            return Rgb24C_equal(m_hndl, c.m_hndl) != 0;
        }

        /// <summary>
        /// Any argument that is not an Rgb24, null included, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if( obj is Rgb24)
                return equal((Rgb24)obj);

            return false;
        }

        /// <summary>
        /// Sums the channels, giving 0 to 765; different colours can collide, e.g. 10:20:30 and
        /// 30:20:10 both hash to 60.
        /// </summary>
        public override int GetHashCode()
        {
            return getred()+getgreen()+getblue();
        }

        /// <summary>
        /// Two nulls or the same reference give true, exactly one null gives false; the casts to
        /// object keep the null test from calling this operator again.
        /// </summary>
        public static bool operator==(Rgb24 c1, Rgb24 c2)
        {
            if( ReferenceEquals(c1,c2))
                return true;

            if( ((object)c1) == null || ((object)c2) == null)
                return false;

            return c1.Equals(c2);
        }

        public static bool operator!=(Rgb24 c1, Rgb24 c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Formats the channels as decimal numbers joined by colons, e.g. "255:0:16".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", getred(), getgreen(), getblue());
        }
    }
}
