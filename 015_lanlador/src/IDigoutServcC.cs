/*
 * Bundles six public Servc slots in one value type; default(IDigoutServcC) leaves each slot at its
 * type's default.
 */
namespace lanlador { 
        public struct IDigoutServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_getState;
                public Servc m_setState;
        }
}
