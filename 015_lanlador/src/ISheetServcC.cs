/*
 * Bundles fourteen public Servc slots in one value type, so assigning or passing it by value
 * copies every slot together. Being a struct, a change made to a copy does not reach the instance
 * it came from; write to the original or pass it by ref.
 */
namespace lanlador { 
        public struct ISheetServcC
        {
                public Servc m_attachreq;
                public Servc m_attachackn;
                public Servc m_detach;
                public Servc m_abort;
                public Servc m_getValuedef;
                public Servc m_join;
                public Servc m_leave;
                public Servc m_release;
                public Servc m_suppress;
                public Servc m_select;
                public Servc m_selectall;
                public Servc m_update_value;
                public Servc m_query_state;
                public Servc m_query_value;
        }
}
