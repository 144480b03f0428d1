/*
 * Internal to this assembly; holds three untyped pointers: cctxt, items, fields.
 */
namespace lanlador { 
        internal struct query_state_Args
        {
                public unsafe void* cctxt;
                public unsafe void* items;
                public unsafe void* fields;
        }
}
