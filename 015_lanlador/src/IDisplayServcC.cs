/*
 * Bundles eight public Servc slots in one value type, so assigning or passing it by value copies
 * every slot together and a default instance leaves each unset.
 */
namespace lanlador { 
        public struct IDisplayServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_join;
                public Servc m_leave;
                public Servc m_release;
                public Servc m_suppress;
        }
}
