/*
 * Stand-in for the Independentsoft.Exchange client library (Exchange Web Services) and the Exchange
 * server behind it; the "server" keeps each mailbox's items in memory (see ExchangeServer in
 * Service.cs). This file holds the property paths that name item properties, and the Property /
 * ExtendedProperty values sent with UpdateItem or stored on items.
 *
 * A property path is identified by an internal key: "item:Subject", "calendar:Start" and so on for
 * the built-in properties, "name:{property set}:{name}" for a named extended property and
 * "tag:0x...." for a MAPI property tag. Two paths with the same key name the same property, so a
 * PropertyName built twice with the same set and name finds the same extended property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Independentsoft.Exchange
{
    public enum StandardPropertySet
    {
        Internet,
        PublicStrings
    }

    public enum MapiPropertyType
    {
        Integer,
        String
    }

    /// <summary>
    /// Names one property of an item.
    /// </summary>
    public class PropertyPath
    {
        internal PropertyPath(string key)
        {
            Key = key;
        }

        internal string Key { get; private set; }
    }

    /// <summary>
    /// Names a property that is not one of the built-in item properties.
    /// </summary>
    public abstract class ExtendedPropertyPath : PropertyPath
    {
        internal ExtendedPropertyPath(string key)
            : base(key)
        {
        }
    }

    /// <summary>
    /// A named extended property: a name inside a property set, holding values of one MAPI type.
    /// </summary>
    public class PropertyName : ExtendedPropertyPath
    {
        public PropertyName(string name, StandardPropertySet propertySet, MapiPropertyType type)
            : base("name:" + propertySet + ":" + name)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        internal MapiPropertyType Type { get; private set; }
    }

    /// <summary>
    /// An extended property addressed by its MAPI property id.
    /// </summary>
    internal class PropertyTag : ExtendedPropertyPath
    {
        internal PropertyTag(int id)
            : base("tag:0x" + id.ToString("X4", CultureInfo.InvariantCulture))
        {
        }
    }

    public static class MapiPropertyTag
    {
        public static readonly ExtendedPropertyPath PR_STORE_ENTRYID = new PropertyTag(0x0FFB);
    }

    public static class ItemPropertyPath
    {
        public static readonly PropertyPath Subject = new PropertyPath("item:Subject");
        public static readonly PropertyPath Body = new PropertyPath("item:Body");
        public static readonly PropertyPath DisplayName = new PropertyPath("item:DisplayName");
        public static readonly PropertyPath CreatedTime = new PropertyPath("item:DateTimeCreated");
        public static readonly PropertyPath LastModifiedTime = new PropertyPath("item:LastModifiedTime");
        public static readonly PropertyPath LastModifierName = new PropertyPath("item:LastModifiedName");
    }

    public static class AppointmentPropertyPath
    {
        public static readonly PropertyPath StartTime = new PropertyPath("calendar:Start");
        public static readonly PropertyPath EndTime = new PropertyPath("calendar:End");

        /// <summary>
        /// The properties of an appointment that this server knows.
        /// </summary>
        public static PropertyPathCollection AllPropertyPaths
        {
            get
            {
                PropertyPathCollection paths = new PropertyPathCollection();
                paths.Add(ItemPropertyPath.Subject);
                paths.Add(ItemPropertyPath.Body);
                paths.Add(ItemPropertyPath.LastModifiedTime);
                paths.Add(StartTime);
                paths.Add(EndTime);
                return paths;
            }
        }
    }

    public static class ContactPropertyPath
    {
        public static readonly PropertyPath GivenName = new PropertyPath("contacts:GivenName");
        public static readonly PropertyPath JobTitle = new PropertyPath("contacts:JobTitle");
        public static readonly PropertyPath CompanyName = new PropertyPath("contacts:CompanyName");
        public static readonly PropertyPath Email1Address = new PropertyPath("contacts:Email1Address");
        public static readonly PropertyPath Email1DisplayName = new PropertyPath("contacts:Email1DisplayName");
        public static readonly PropertyPath HomePhone = new PropertyPath("contacts:HomePhone");
        public static readonly PropertyPath HomePhone2 = new PropertyPath("contacts:HomePhone2");
        public static readonly PropertyPath MobilePhone = new PropertyPath("contacts:MobilePhone");
        public static readonly PropertyPath BusinessPhone = new PropertyPath("contacts:BusinessPhone");
        public static readonly PropertyPath BusinessAddressStreet = new PropertyPath("contacts:BusinessAddressStreet");
        public static readonly PropertyPath BusinessAddressPostalCode = new PropertyPath("contacts:BusinessAddressPostalCode");
        public static readonly PropertyPath BusinessAddressCountry = new PropertyPath("contacts:BusinessAddressCountry");
        public static readonly PropertyPath BusinessHomePage = new PropertyPath("contacts:BusinessHomePage");
    }

    public class PropertyPathCollection : List<PropertyPath>
    {
    }

    /// <summary>
    /// A property and its new value, as sent with UpdateItem. The value travels as text, the way it
    /// goes over the wire: dates in round-trip ("o") format, a body as its text.
    /// </summary>
    public class Property
    {
        internal Property()
        {
        }

        public Property(PropertyPath propertyPath, string value)
        {
            PropertyPath = propertyPath;
            Value = value;
        }

        public Property(PropertyPath propertyPath, DateTime value)
            : this(propertyPath, value.ToString("o", CultureInfo.InvariantCulture))
        {
        }

        public Property(PropertyPath propertyPath, Body value)
            : this(propertyPath, value == null ? null : value.Text)
        {
        }

        public PropertyPath PropertyPath { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The value of an extended property; stored on items and sent with UpdateItem.
    /// </summary>
    public class ExtendedProperty : Property
    {
        public ExtendedProperty()
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, string value)
            : base(propertyPath, value)
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, long value)
            : base(propertyPath, value.ToString(CultureInfo.InvariantCulture))
        {
        }
    }

    public class PropertyCollection : List<Property>
    {
    }

    public class ExtendedPropertyCollection : List<ExtendedProperty>
    {
        /// <summary>
        /// The extended property with the given path, or null when the item does not have it.
        /// </summary>
        public ExtendedProperty this[ExtendedPropertyPath propertyPath]
        {
            get
            {
                foreach (ExtendedProperty property in this)
                {
                    if (property != null && property.PropertyPath != null && property.PropertyPath.Key == propertyPath.Key)
                    {
                        return property;
                    }
                }
                return null;
            }
        }
    }
}
