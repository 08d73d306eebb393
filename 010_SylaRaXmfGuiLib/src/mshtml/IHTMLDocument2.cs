using System;

namespace mshtml
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The HTMLDocument interface provides an abstraction to the HTML object, which can be accessed
	/// through the document property. It also provides methods to write text and HTML strings
	/// to an HTML stream, as well as methods to open and close the stream.
	/// </summary>
	[ComImport, System.Runtime.InteropServices.Guid("332C4425-26CB-11D0-B483-00C04FD90119"), TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IHTMLDocument2 : IHTMLDocument
	{
		/// <summary>
		/// Executes the specified task
		/// </summary>
		/// <param name="cmdID">The identifier for the command to be executed</param>
		/// <param name="showUI">Display HTML UI? (MSHTML ignores this parameter)</param>
		/// <param name="value">The string, number, or variant containing any input parameters for the command</param>
		[DispId(1065)]
		bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] Object value);
	}
}
