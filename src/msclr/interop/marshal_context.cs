/*
 * Holds objects in _clean_up_list and, when disposed explicitly, disposes each entry that
 * implements IDisposable, walking the list from first to last.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop
{
    class marshal_context : IDisposable
    {
        /// <summary>
        /// Entries that do not implement IDisposable are ignored at cleanup.
        /// </summary>
        internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();
        // Standard Ctor and Dtor
        public marshal_context()
        {

        }

        private void ReleaseHandle()
        {
            System.Collections.Generic.LinkedList<object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
            // Because MoveNext is checked before the do-while loop, an empty list does nothing.
            if (enumerator.MoveNext())
            {
                do
                {
                    IDisposable disposable = enumerator.Current as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only on an explicit Dispose; when disposing is false, nothing is
            // released.
            if (disposing)
            {
                ReleaseHandle();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
