/*
 * Declares COM interop interfaces for ADOX column and property collections, so .NET code can
 * enumerate columns and read or write property values on COM objects. Each interface is tied to
 * its COM type by its Guid, and the marshalling attributes set how arguments and results cross the
 * COM boundary.
 */
namespace ADOX
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, Guid("0000061D-0000-0010-8000-00AA006D2EA4"), DefaultMember("Item")]
    public interface Columns : _Collection, IEnumerable
    {
        /// <summary>
        /// DispId -4 is the COM enumerator slot; the custom marshaler turns the returned
        /// IEnumVARIANT into a .NET IEnumerator, so foreach works on the collection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")] [DispId(-4)]
        new IEnumerator GetEnumerator();
        [DispId(0x60020002)]
        new void Refresh();
    }

    [ComImport, Guid("00000504-0000-0010-8000-00AA006D2EA4")]
    public interface Properties : _Collection, IEnumerable
    {
        /// <summary>
        /// The key is passed as a VARIANT, so the caller may pass any boxed value that the COM side
        /// accepts as an item key.
        /// </summary>
        Property this[[In, MarshalAs(UnmanagedType.Struct)] object Item] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0)] get; }
    }

    [ComImport, DefaultMember("Value"), Guid("00000503-0000-0010-8000-00AA006D2EA4")]
    public interface Property
    {
        object Value { [return: MarshalAs(UnmanagedType.Struct)] [DispId(0)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
