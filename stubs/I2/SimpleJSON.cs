// Stand-in for the SimpleJSON copy shipped with I2 Localization (namespace I2.Loc.SimpleJSON): a JSON node
// tree with indexers by key and index, string value and typed readers (AsInt, AsFloat, AsBool, …). A missing
// key or index reads as an empty node ("" / 0 / false), which compares equal to null, as in SimpleJSON.
// Text is parsed by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace I2.Loc.SimpleJSON
{
    public static class JSON
    {
    }
}
