/*
 * Internal to this assembly; holds three untyped pointers: cctxt, rsc, qpara.
 */
namespace lanlador { 
        internal struct query_Args
        {
                public unsafe void* cctxt;
                public unsafe void* rsc;
                public unsafe void* qpara;
        }
}
