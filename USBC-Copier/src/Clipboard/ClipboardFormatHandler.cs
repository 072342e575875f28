using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace USBClipboard
{
	/// <summary>
	/// Handling components for Clipboard settings.
	/// </summary>
	abstract class ClipboardFormatHandler
	{
		/// <summary>
		/// Concrete format handlers. Will register itself upon startup of the server.
		/// </summary>
		protected static	Dictionary<string, ClipboardFormatHandler>	HandlerMap = new Dictionary<string, ClipboardFormatHandler>();

		/// <summary>
		/// Blocked formats. Cannot be handled and will not be synchronized.
		/// </summary>
		private static		List<string>	BlockedFormats		= new List<string>();

		/// <summary>
		/// Supported Formats which can be directly accessed.
		/// </summary>
		private static		List<string>	SupportedFormats	= new List<string>();

		/// <summary>
		/// Supported formats which ARE NOT directly accessed. They are "hidden" by text in UnicodeText format.
		/// </summary>
		private static		List<string>	SupportFormatDataforText	= new List<string>();

		/// <summary>
		/// Flag if there was an error in the handler.
		/// </summary>
		protected			bool			Error			= false;

		/// <summary>
		/// Blocked formats as of today.
		/// </summary>
		private string[]	FormatsToBlock		= {		"FileGroupDescriptor", 
															"FileGroupDescriptorW", 
															DataFormats.FileDrop, 
															"FileNameW",
															"FileName", 
															"Bitmap", 
															"DeviceIndependentBitmap", 
															"Format17"};

		/// <summary>
		/// Supported (and directly accessed/accessible) formats as of today.
		/// </summary>
		private string[]	FormatToSupport		= { "UnicodeText"
			// Nothing else currently supported as a direct format
		};

		/// <summary>
		/// Supported (and indirectly accessed/accessible) formats as of today.
		/// </summary>
		private string[]	FormatDataforText	= {		"HTML Format",
															"Rich Text Format"
		};

		/// <summary>
		/// 
		/// </summary>
		protected string Name = "";

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardFormatHandler()
		{
			// build sets of formats
			for( int i = 0; i < FormatsToBlock.Length; i++ )
			{
				// The lists are static and this constructor runs for every handler, so each new
				// handler appends the same names again. Contains is unaffected by the repeats.
				BlockedFormats.Add(FormatsToBlock[i]);
			}

			for( int i = 0; i < FormatToSupport.Length; i++ )
			{
				SupportedFormats.Add(FormatToSupport[i]);
			}

			for( int i = 0; i < FormatDataforText.Length; i++ )
			{
				SupportFormatDataforText.Add(FormatDataforText[i]);
			}
		}   // ClipboardFormatHandler

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool OK()
		{
			return !Error;
		}   // OK

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		protected bool AddHandlerToDictionary( string Name )
		{
			// store in map
			if( HandlerMap.ContainsKey(Name) )
			{
				// The first handler registered under a name wins. A rejected handler keeps an
				// empty Name.
				return false;
			}

			this.Name = Name;
			HandlerMap.Add(Name, this);

			return true;
		}   // AddHandlerToDictionary()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		private static bool IsBlockedType( string Name )
		{
			if( BlockedFormats.Contains(Name) )
			{
				return true;
			}

			return false;
		}   // IsBlockedType()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		public static bool IsSupportedType( string Name, bool FormatText )
		{
			// UnicodeText always passes. HTML and RTF pass only when FormatText is true.
			if( SupportedFormats.Contains(Name) )
			{
				return true;
			}

			if( FormatText == true && SupportFormatDataforText.Contains(Name) )
			{
				return true;
			}

			return false;
		}   // IsSupportedType

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Names"></param>
		/// <param name="ShareFormatText"></param>
		/// <returns></returns>
		public static bool WhitelistFormats( ref string[] Names, bool ShareFormatText )
		{
			List<string>	Formats = new List<string>();

			for( int i = 0; i < Names.Length; i++ )
			{
				if( IsSupportedType(Names[i], ShareFormatText) )
				{
					// The original order of the allowed formats is kept.
					Formats.Add(Names[i]);
				}
			}

			// just to be sure
			if( Formats.Count == 0 )
			{
				// When nothing passes, Names is left unchanged. Callers must check the result
				// before using it.
				return false;
			}

			Names = Formats.ToArray();
			return true;
		}   // WhitelistFormats

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Name"></param>
		/// <returns></returns>
		public static ClipboardFormatHandler GetHandler( string Name )
		{
			// A blocked name never reaches its concrete handler, even if one is registered. It
			// goes to "Unimplemented" if present, otherwise to "Unknown".
			if( IsBlockedType(Name) )
			{
				if( HandlerMap.ContainsKey("Unimplemented") )
				{
					// SetFormat rewrites the Name of the one shared instance, so Format() reports
					// only the most recent lookup.
					HandlerMap["Unimplemented"].SetFormat(Name);
					return HandlerMap["Unimplemented"];
				}
			}

			// find concrete handler
			else if( HandlerMap.ContainsKey(Name) )
			{
				return HandlerMap[Name];
			}

			// or use oil can (pun intended)
			ClipboardFormatHandler Handler = HandlerMap["Unknown"];
			Handler.SetFormat(Name);
			return Handler;
		}   // GetHandler()

		/// <summary>
		/// 
		/// </summary>
		public virtual string Format()
		{
			return Name;
		}   // Format()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Format"></param>
		/// <returns></returns>
		public virtual bool SetFormat( string Format )
		{
			// The base version never changes Name. It only reports whether Format is the
			// registered name.
			return Format.Equals(Name);
		}   // SetFormat()

		/// <summary>
		/// Get Byte's for this object.
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public abstract byte[] GetClipboard( ref IDataObject IData );

		/// <summary>
		/// Size of this object.
		/// </summary>
		public abstract int GetClipboardSize( ref IDataObject IData );

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Stream"></param>
		/// <param name="ClipboardData"></param>
		/// <returns></returns>
		public abstract bool SetClipboard( ref MemoryStream Stream, ref IDataObject ClipboardData );
	}   // ClipboardFormatHandler

	/// <summary>
	/// For the user's information (and show shock//horror) list blocked formats.
	/// </summary>
	class ClipboardUnimplementedHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static		ClipboardUnimplementedHandler	TheUnimplementedHandler = null;			// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardUnimplementedHandler()
			:
			base()
		{
			AddHandlerToDictionary("Unimplemented");
		}   // ClipboardUnimplementedHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Format"></param>
		/// <returns></returns>
		public override bool SetFormat(string Format)
		{
			// overwrite dummy value
			Name = Format;
			return true;
		}   // SetFormat()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			// All three operations throw, so a blocked format is never read or written.
			throw new ApplicationException(Strings.FormatNotSupported);
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			throw new ApplicationException(Strings.FormatNotSupported);
		}   // GetClipboardSize()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Stream"></param>
		/// <param name="ClipboardData"></param>
		/// <returns></returns>
		public override bool SetClipboard(ref MemoryStream Stream, ref IDataObject ClipboardData)
		{
			throw new ApplicationException(Strings.FormatNotSupported);
		}   // SetClipboard()
	}   // ClipboardUnimplementedHandler

	/// <summary>
	/// General handler for an unknown/not yet supported format type.
	/// </summary>
	class ClipboardUnknownFormatHandler : ClipboardFormatHandler
	{
		/// <summary>
		/// 
		/// </summary>
		public static ClipboardUnknownFormatHandler TheUnknownHandler = null;		// singleton!

		/// <summary>
		/// Constructor.
		/// </summary>
		public ClipboardUnknownFormatHandler()
			:
			base()
		{
			AddHandlerToDictionary("Unknown");
		}   // ClipboardUnknownFormatHandler()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Format"></param>
		/// <returns></returns>
		public override bool SetFormat(string Format)
		{
			// overwrite dummy value
			Name = Format;
			return true;
		}   // SetFormat()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override byte[] GetClipboard(ref IDataObject IData)
		{
			byte[]	TheData = new byte[0];

			try
			{
				// With autoConvert true, data offered in another convertible representation is
				// returned as well.
				object Data = IData.GetData(Name, true);
				if( Data == null )
				{
					return TheData;
				}

				// convert according to format
				string Type = IData.GetData(Name, true).GetType().ToString();

				switch( Type )
				{
					case "System.String[]":
						// Only the first element of a string array is kept, encoded as UTF-16.
						char[] TextChars = ((string[]) Data)[0].ToCharArray();
						TheData = Encoding.Unicode.GetBytes(TextChars, 0, TextChars.Length);
						break;

					case "System.IO.MemoryStream":
						if( Data == null ) break;

						MemoryStream Stream = (MemoryStream) Data;
						if( Stream == null ) break;

						TheData = Stream.ToArray();
						break;

					case "System.String":
						char[] Chars = ((string) Data).ToCharArray();
						TheData = Encoding.Unicode.GetBytes(Chars, 0, Chars.Length);
						break;
				}   // switch
			}
			catch( System.ExecutionEngineException )
			{
				// ignore caught exception
			}

			return TheData;
		}   // GetClipboard()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="IData"></param>
		/// <returns></returns>
		public override int GetClipboardSize(ref IDataObject IData)
		{
			return GetClipboard(ref IData).Length;
		}   // GetClipboardSize()

		/// <summary>
		/// 
		/// </summary>
		/// <param name="Stream"></param>
		/// <param name="ClipboardData"></param>
		/// <returns></returns>
		public override bool SetClipboard(ref MemoryStream Stream, ref IDataObject ClipboardData)
		{
			// The raw stream is stored under the remembered format name, unchanged.
			ClipboardData.SetData(Name, Stream);
			return false;
		}   // SetClipboard()
	}   // ClipboardUnknownFormatHandler
}   // namespace USBClipboard
