namespace msclr.interop
{
    class context_node_base
    {
        public context_node_base()
        {

        }

        // Does any of the native code use "context", does this system need us to create a "context" first and use it when marshalling.
        public static bool _Needs_Context = true;
    }
}
