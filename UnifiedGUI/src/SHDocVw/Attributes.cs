/*
 * Declares the delegate for a COM web browser's navigate-error event, with the marshalling of each
 * argument given explicitly.
 */
using System.Runtime.InteropServices;

#region Event Handlers

// ----------
// Event handlers
#pragma warning disable 108
#pragma warning disable 1591
namespace SHDocVw
{
    /// <summary>
    /// TypeIdentifier makes this local declaration equivalent to the COM type with the given GUID
    /// and name.
    /// </summary>
    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler")]
    public delegate void DWebBrowserEvents2_NavigateErrorEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref object URL, [In, MarshalAs(UnmanagedType.Struct)] ref object Frame, [In, MarshalAs(UnmanagedType.Struct)] ref object StatusCode, [In, Out] ref bool Cancel);
}
#pragma warning restore 108
#pragma warning restore 1591
#endregion
