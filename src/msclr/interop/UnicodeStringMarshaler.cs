/*
 * Copies a managed string into unmanaged UTF-16 memory, writes a char pointer to it through the
 * caller's argument, and frees that memory on Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
        {
            // The caller's pointer points into this buffer and stays valid only until Dispose; a
            // null string yields a zero pointer, which DeleteHandle skips.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip;
        }

        private void ReleaseHandle()
        {
            DeleteHandle();
        }

        private void DeleteHandle()
        {
            if (_ip != System.IntPtr.Zero)
                Marshal.FreeHGlobal(_ip);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DeleteHandle();
            else
                DeleteHandle();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private IntPtr _ip;
    }
}
