/*
 * Declares a private nested partial class inside Dictionary, with an empty public parameterless
 * constructor.
 */
namespace System.Net.ApiService.Compression.Brotli
{
    internal sealed partial class Dictionary
    {
        private partial class DataHolder0
        {
            public DataHolder0()
            {
            }
        }
    }
}
