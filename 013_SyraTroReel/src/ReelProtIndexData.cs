/*
 * Stores a serializable index range, a first index, a last index and a turn flag, fixed by the
 * internal constructor and exposed through read-only properties.
 */
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class ReelProtIndexData
    {
        [DataMember]
        bool turn;
        [DataMember]
        int firstIndex;
        [DataMember]
        int lastIndex;
        
        internal ReelProtIndexData(int start, int end, bool isTurn)
        {
            this.firstIndex = start;
            this.lastIndex = end;
            this.turn = isTurn;
        }


        [DataMember]
        internal bool Turn {
            get
            {
                return turn;
            }
            // The empty setter discards any incoming value, so on deserialization the turn field
            // keeps what its own data member supplied.
            private set
            { }
        }
        [DataMember]
        internal int FirstIndex
        {
            get
            {
                return firstIndex;
            }
            private set
            { }
        }
        [DataMember]
        internal int LastIndex
        {
            get
            {
                return lastIndex;
            }
            private set
            { }
        }
    }
}
