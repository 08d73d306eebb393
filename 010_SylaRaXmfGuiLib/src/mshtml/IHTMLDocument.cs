using System;

namespace mshtml
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The base interface of the HTML document object; IHTMLDocument2 derives from it. Its one
	/// member (the script object) is not used here, so it is not declared.
	/// </summary>
	[ComImport, System.Runtime.InteropServices.Guid("626FC520-A41E-11CF-A731-00A0C9082637"), TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IHTMLDocument
	{
	}
}
