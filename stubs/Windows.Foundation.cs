// Stand-in for the Windows Runtime's Windows.Foundation namespaces, which exist only on Windows.
// Plain: values are stored and handed back.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }

    public sealed class PropertySet : Dictionary<string, object>, IPropertySet
    {
    }
}
