/*
 * Value type for an 8-bit color with each channel clamped to 0..255 in the constructor and every
 * setter, so ColorConvert results outside that range end at the nearest bound; equality compares
 * the three channels.
 */
namespace SyraTro.HMI.DefectDetailView
{
	public struct RGB
	{
		public static readonly RGB Empty;
		private int red;
		private int green;
		private int blue;

		public RGB(int R, int G, int B)
		{
			// For example, new RGB(300, -5, 128) stores 255, 0, 128.
			red = (R > 255) ? 255 : (R < 0) ? 0 : R;
			green = (G > 255) ? 255 : (G < 0) ? 0 : G;
			blue = (B > 255) ? 255 : (B < 0) ? 0 : B;
		}
		static RGB()
		{
			Empty = new RGB();
		}
		public static bool operator ==(RGB item1, RGB item2)
		{
			return (item1.Red == item2.Red && item1.Green == item2.Green && item1.Blue == item2.Blue);
		}

		public static bool operator !=(RGB item1, RGB item2)
		{
			return (item1.Red != item2.Red || item1.Green != item2.Green || item1.Blue != item2.Blue);
		}

		public int Red
		{
			get { return red; }
			set { red = (value > 255) ? 255 : (value < 0) ? 0 : value; }
		}
		public int Green
		{
			get { return green; }
			set { green = (value > 255) ? 255 : (value < 0) ? 0 : value; }
		}
		public int Blue
		{
			get { return blue; }
			set { blue = (value > 255) ? 255 : (value < 0) ? 0 : value; }
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			return this ==(RGB)obj;
		}

		public override int GetHashCode()
		{
			// XOR of channel hashes: equal colors hash equal, but permutations such as (1,2,3) and
			// (3,2,1) collide.
			return Red.GetHashCode() ^ Green.GetHashCode() ^ Blue.GetHashCode();
		}
	}
}
