/*
 * Bundles six public Servc slots in one value type; default(IAnaoutServcC) leaves each slot at its
 * type's default.
 */
namespace lanlador { 
        public struct IAnaoutServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_getValue;
                public Servc m_setValue;
        }
}
