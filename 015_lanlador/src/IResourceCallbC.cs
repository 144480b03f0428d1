/*
 * Bundles seven public Callb slots in one value type, so assigning or passing it copies the whole
 * set at once.
 */
namespace lanlador { 
        public struct IResourceCallbC
        {
                public Callb m_cbConnect;
                public Callb m_cbDisconn;
                public Callb m_cbAbort;
                public Callb m_cbOpen;
                public Callb m_cbClose;
                public Callb m_cbRespond;
                public Callb m_cbNotify;
        }
}
