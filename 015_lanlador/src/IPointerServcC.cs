/*
 * Bundles seven public Servc slots in one value type; default(IPointerServcC) leaves every slot at
 * its type's default.
 */
namespace lanlador { 
        public struct IPointerServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_join;
                public Servc m_leave;
                public Servc m_deliver;
        }
}
