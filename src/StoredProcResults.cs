/*
 * Maps each string key to rows of column-name-to-value dictionaries.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.DataLayer
{
    public class StoredProcResults : Dictionary<string, List<Dictionary<string, Object?>>>
    {

    }
}
