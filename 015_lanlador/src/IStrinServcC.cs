/*
 * Bundles five public Servc slots in one value type, copied as a whole set on assignment.
 */
namespace lanlador { 
        public struct IStrinServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_getValue;
        }
}
