/*
 * Caches result lists with a DateTime under two-string keys; equal string pairs match as the same
 * key.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class DTO_CacheKey : Tuple<string, string>
    {
        public DTO_CacheKey(string s, string t) : base(s, t)
        {
        }
    }
    public class DTO_Cache<T> : Dictionary<DTO_CacheKey, Tuple<List<T>, DateTime>>
    {

    }
}
