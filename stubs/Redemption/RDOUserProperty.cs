// Stand-in for Outlook Redemption: a contact's user (custom) properties.
using System.Collections.Generic;

namespace Redemption
{
    public interface IRDOUserProperties
    {
        RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolderFields, object DisplayFormat);
    }

    public class RDOUserProperty
    {
        public string Name { get; internal set; }

        public object Value { get; set; }
    }

    internal class RDOUserProperties : List<RDOUserProperty>, IRDOUserProperties
    {
        /// <summary>
        /// Type, AddToFolderFields and DisplayFormat are ignored here. Redemption uses Type for the
        /// property.
        /// </summary>
        public RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            RDOUserProperty property = new RDOUserProperty { Name = Name };
            Add(property);
            return property;
        }
    }
}
