/*
 * Wraps a native image. ImageC holds the lanlador.dll entry points and a HandleRef. Its
 * constructors either allocate a new native image or adopt a given pointer, and its finalizer
 * deletes whichever one the handle holds. Image adds copying in and out of raw native memory, size
 * and type queries, in-place redefinition and loading from BMP bytes. Equality compares image
 * contents through the native equal call rather than references.
 */
using System.Runtime.InteropServices;

namespace lanlador {
	public class ImageC {
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern System.IntPtr ImageC_new();
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void ImageC_delete(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint ImageC_empty(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void ImageC_clear(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void ImageC_copy(HandleRef self, HandleRef m);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected unsafe static extern void ImageC_copy(HandleRef self, void* m);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected unsafe static extern void ImageC_copy(void* self, HandleRef m);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void ImageC_swap(HandleRef self, HandleRef m);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint ImageC_equal(HandleRef self, HandleRef m);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint ImageC_imgtype(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint ImageC_width(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint ImageC_height(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern int ImageC_redef(HandleRef self, uint type, uint width, uint height);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern System.IntPtr ImageC_fromBmp(byte[] data, uint size);
		internal HandleRef m_hndl;
		/// <summary>
		/// Adopts p as the owned handle, so the finalizer deletes p.
		/// </summary>
		protected ImageC(System.IntPtr p) {m_hndl=new HandleRef(this,p);}
		protected ImageC() {m_hndl=new HandleRef(this,ImageC_new());}
		~ImageC() {ImageC_delete(m_hndl);}
	}

	public class Image : ImageC {
		/// <summary>
		/// Allocates a new native image, then copies the data at p into it, leaving p owned by the
		/// caller.
		/// </summary>
		internal unsafe Image(void* p) : this() {ImageC.ImageC_copy(m_hndl,p);}
		internal Image(System.IntPtr p) : base(p) {}
		/// <summary>
		/// Copies this image into the memory at p; this image keeps its own handle.
		/// </summary>
		internal unsafe void save(void* p) {ImageC.ImageC_copy(p,m_hndl);}
		public Image() : base() {}
		public Image(Image o) : this() {copy(o);}
		public bool empty() {return ImageC.ImageC_empty(m_hndl)!=0;}
		/// <summary>
		/// Returning this lets calls be chained, for example img.clear().redef(t,w,h).
		/// </summary>
		public Image clear() {ImageC.ImageC_clear(m_hndl); return this;}
		public Image copy(Image o) {ImageC.ImageC_copy(m_hndl,o.m_hndl); return this;}
		public Image swap(Image o) {ImageC.ImageC_swap(m_hndl,o.m_hndl); return this;}
		public bool equal(Image o) {return ImageC.ImageC_equal(m_hndl,o.m_hndl)!=0;}
		public uint imgtype() {return ImageC.ImageC_imgtype(m_hndl);}
		public uint width() {return ImageC.ImageC_width(m_hndl);}
		public uint height() {return ImageC.ImageC_height(m_hndl);}
		public Image redef(uint type, uint width, uint height) {
			// A negative native result means the type and size were rejected. The exception
			// message lists all three values.
			if (ImageC.ImageC_redef(m_hndl,type,width,height)<0) throw new ValueError(string.Format("type {0}, width {1}, height {2}",type,width,height));
			return this;
		}
		public override bool Equals(object obj) {return obj is Image ? equal((Image)obj) : false;}
		/// <summary>
		/// Images that compare equal have the same width and height, so they get the same hash. For
		/// example, 640 by 480 gives 1120.
		/// </summary>
		public override int GetHashCode() {return (int)(width()+height());}
		/// <summary>
		/// Two references to the same object, including two nulls, are equal. A single null is
		/// unequal to anything, and otherwise contents are compared natively.
		/// </summary>
		public static bool operator==(Image o1, Image o2) {return object.ReferenceEquals(o1,o2) ? true : (object)o1 == null || (object)o2 == null ? false : o1.Equals(o2);}
		public static bool operator!=(Image o1, Image o2) {return !(o1==o2);}
		/// <summary>
		/// The native side parses the bytes and returns a new image that this wrapper then owns. A
		/// null array throws at data.Length before any native call.
		/// </summary>
		public static Image fromBmp(byte[] data) {return new Image(ImageC.ImageC_fromBmp(data,(uint)data.Length));}
	}
}
