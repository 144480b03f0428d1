/*
 * Value type for a CIE XYZ color triple; the constructor and every setter clamp each component to
 * 0..100, and equality compares all three components exactly.
 */
namespace SyraTro.HMI.DefectDetailView
{
	public struct CIEXYZ
	{
		public static readonly CIEXYZ Empty = new CIEXYZ();
		/// <summary>
		/// D65 reference white with Y normalised to 1; LabtoXYZ scales by these components, so its
		/// results use the Y = 1 scale rather than 0..100.
		/// </summary>
		public static readonly CIEXYZ D65 = new CIEXYZ(0.950456,1, 1.088754);
		private double x;
		private double y;
		private double z;
		public CIEXYZ(double x, double y, double z)
		{
			this.x = (x > 100) ? 100 : (x < 0) ? 0 : x;
			this.y = (y > 100) ? 100 : (y < 0) ? 0 : y;
			this.z = (z > 100) ? 100 : (z < 0) ? 0 : z;
		}
		public static bool operator ==(CIEXYZ item1, CIEXYZ item2)
		{
			return (item1.X == item2.X && item1.Y == item2.Y && item1.Z == item2.Z);
		}

		public static bool operator !=(CIEXYZ item1, CIEXYZ item2)
		{
			return (item1.X != item2.X || item1.Y != item2.Y || item1.Z != item2.Z);
		}
		public double X
		{
			get { return x; }
			set { x = (value > 100) ? 100 : (value < 0) ? 0 : value; }
		}
		public double Y
		{
			get { return y; }
			set { y = (value > 100) ? 100 : (value < 0) ? 0 : value; }
		}
		public double Z
		{
			get { return z; }
			set { z = (value > 100) ? 100 : (value < 0) ? 0 : value; }
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			return this == (CIEXYZ)obj;
		}

		public override int GetHashCode()
		{
			// XOR of component hashes: equal triples hash equal, but triples with swapped
			// components collide.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}
	}
}
