/*
 * Bundles eleven public Callb slots in one value type, so assigning or passing it by value copies
 * every slot together. A default instance leaves each slot at its type's default until it is set.
 */
namespace lanlador { 
        public struct IListbrowserCallbC
        {
                public Callb m_cbConnect;
                public Callb m_cbDisconn;
                public Callb m_cbAbort;
                public Callb m_cbOpen;
                public Callb m_cbClose;
                public Callb m_cbRespond;
                public Callb m_cbLock;
                public Callb m_cbList;
                public Callb m_cbState;
                public Callb m_cbValue;
                public Callb m_cbCursor;
        }
}
