/*
 * Gives the nested DataHolder1 class an explicit public parameterless constructor that does
 * nothing.
 */
using System.Collections.Generic;

namespace System.Net.ApiService.Compression.Brotli
{
    internal sealed partial class Dictionary
    {
        private partial class DataHolder1
        {
            public DataHolder1()
            {
            }
        }
    }
}
