using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using mshtml;

namespace mshtml
{
    //
    // Summary:
    //     Exposes a document object that provides new properties not included on the IHTMLDocument2
    //     interface.
    [DefaultMember("item")]
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [TypeIdentifier]
    public interface IHTMLElementCollection : IEnumerable
    {
        void _VtblGap1_4();
        //
        // Summary:
        //     Retrieves a specific member of a collection or all members of a collection.
        //
        // Parameters:
        //   name:
        //     Optional. Index or name of the object to retrieve.
        //
        //   index:
        //     Optional. If the collection referenced by the pvarIndex contains more than one
        //     object, index is a zero-based number that specifies the instance number of the
        //     object in the collection.
        //
        // Returns:
        //     The retrieved object.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0)]
        object item([Optional] [In] [MarshalAs(UnmanagedType.Struct)] object name, [Optional] [In] [MarshalAs(UnmanagedType.Struct)] object index);
    }

    /// <summary>
    /// The Guid must match the native COM interface, or casting the browser's document object to
    /// this type fails. ComImport with TypeIdentifier lets this local declaration stand in as the
    /// equivalent of the interop type. Declaration order sets the vtable slots used for early-bound
    /// calls, so members must not be reordered; a _VtblGap member holds the slots of the native
    /// members not declared here.
    /// </summary>
    [Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [TypeIdentifier]
    public interface IHTMLDocument3
    {
        void _VtblGap1_39();
        //
        // Summary:
        //     Retrieves the element object that has a specified ID.
        //
        // Parameters:
        //   v:
        //     Contains the name of the element. This string must have a length greater than
        //     0 and contain no white space, must be valid begin the first character, must not
        //     begin with two hyphens, and must use only letters, digits, hyphens, underscores,
        //     colons, and periods. Characters that are not valid in XML names must not be represented
        //     by any means
        //
        // Returns:
        //     Retrieves the element object that has the specified id.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1088)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElement getElementById([In] [MarshalAs(UnmanagedType.BStr)] string v);
        //
        // Summary:
        //     Retrieves a collection of objects based on the specified element name.
        //
        // Parameters:
        //   v:
        //     Contains the tag name of the desired element.
        //
        // Returns:
        //     Retrieves an array of elements of the given tag.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1087)]
        IHTMLElementCollection getElementsByTagName([In] [MarshalAs(UnmanagedType.BStr)] string v);
    }

    /// <summary>
    /// Only getAttribute is declared, so this interface exposes no other element members. The same
    /// Guid and ordering rules as IHTMLDocument3 apply. The DispId values must stay as declared for
    /// late-bound dispatch to reach the right member.
    /// </summary>
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [ComImport]
    [TypeIdentifier]
    public interface IHTMLElement
    {
        void _VtblGap1_1();
        //
        // Summary:
        //     Retrieves the value of a given attribute.
        // Parameters:
        //   strAttributeName:
        //     Contains the name of the property or attribute.
        //
        //   lFlags:
        //     Specifies whether the search should be case-sensitive.
        //
        // Returns:
        //     Receives the value of the specified attribute.
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(-2147417610)]
        object getAttribute([In] [MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
    }
}
