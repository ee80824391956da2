using System;

namespace msclr.interop
{
    class NativeBufferOwner : context_node_base, IDisposable
    {
        unsafe sbyte* _ptr;

        private unsafe void ReleaseHandle()
        {
            Module1.FreeNativeMemory(_ptr);
        }

        private unsafe void Release()
        {
            Module1.FreeNativeMemory(_ptr);
        }

        /// <summary>
        /// Both branches free the same pointer through Module1.FreeNativeMemory, so disposing and finalizer-style
        /// paths behave alike.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                Module1.FreeNativeMemory(_ptr);
            }
            else
            {
                Release();
            }
        }

        /// <summary>
        /// Calling Dispose twice passes the same pointer to Module1.FreeNativeMemory again, because _ptr is never
        /// reset.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
