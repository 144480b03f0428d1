/*
 * Pairs a position with a format number, both fixed at construction and exposed read-only.
 */
namespace SyraTro.Placement
{
    public class Localisation
    {
        private double pos;
        private uint formatNb;

        /// <summary>
        /// Stores both arguments unchanged with no range check, so any double is accepted.
        /// </summary>
        public Localisation(double setPos, uint setFormat)
        {
            this.pos = setPos;
            this.formatNb = setFormat;
        }

        public double Pos
        {
            get
            {
                return this.pos;
            }
        }

        public uint FormatNb
        {
            get
            {
                return this.formatNb;
            }
        }
    }
}
