/*
 * Bundles nine public Callb slots in one value type, so assigning or passing it by value copies
 * every slot together; default(IDisplayCallbC) leaves each at its type's default.
 */
namespace lanlador { 
        public struct IDisplayCallbC
        {
                public Callb m_cbConnect;
                public Callb m_cbDisconn;
                public Callb m_cbAbort;
                public Callb m_cbOpen;
                public Callb m_cbClose;
                public Callb m_cbRespond;
                public Callb m_cbLock;
                public Callb m_cbInfo;
                public Callb m_cbValue;
        }
}
