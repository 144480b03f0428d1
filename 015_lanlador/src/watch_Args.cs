/*
 * Internal to this assembly; holds three untyped pointers: cctxt, rlst, alst.
 */
namespace lanlador { 
        internal struct watch_Args
        {
                public unsafe void* cctxt;
                public unsafe void* rlst;
                public unsafe void* alst;
        }
}
