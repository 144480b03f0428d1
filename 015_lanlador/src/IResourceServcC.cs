/*
 * Bundles seven public Servc slots in one value type; default(IResourceServcC) leaves every slot
 * at its type's default.
 */
namespace lanlador { 
        public struct IResourceServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_query;
                public Servc m_watch;
                public Servc m_remove;
        }
}
